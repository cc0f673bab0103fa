// Pnt.Point2D: a map point (x,y) in pixels, as the route search hands them back.
namespace Pnt
{
	public class Point2D
	{
		public int x;
		public int y;

		public Point2D(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
