public partial class gameSystem
{
	/// <summary>
	/// Holds three KATAMUKI instances alongside int and short fields; every numeric field starts at
	/// zero until code writes it.
	/// </summary>
	public class KATAMUKI_KEY
	{
		public gameSystem.KATAMUKI _katamuki_key_pos;
		public gameSystem.KATAMUKI _katamuki_key_pos_old;
		public gameSystem.KATAMUKI _katamuki_key_move_spd;
		public long _katamuki_key;
		public int _key_asobix;
		public int _key_asobiy;
		public short base_degx;
		public short base_degy;
		public short base_degz;
		public short nor_degx;
		public short nor_degy;
		public short nor_degz;
		public short now_degx;
		public short now_degy;
		public short now_degz;
		public short mv_degx;
		public short mv_degy;
		public short mv_degz;
		public short spd_degx;
		public short spd_degy;
		public short spd_degz;
		public short _katamuki_power_right_left;
		public short _katamuki_power_up_down;
		/// <summary>
		/// Allocates a separate KATAMUKI for each field, so the three are non-null once the
		/// constructor returns and writing one does not change the others.
		/// </summary>
		public KATAMUKI_KEY()
		{
			this._katamuki_key_pos = new gameSystem.KATAMUKI();
			this._katamuki_key_pos_old = new gameSystem.KATAMUKI();
			this._katamuki_key_move_spd = new gameSystem.KATAMUKI();
		}
	}
	/// <summary>
	/// Pairs a count with exactly two pattern values; the constructor narrows int arguments to
	/// short, so values outside -32768..32767 wrap, e.g. 40000 becomes -25536.
	/// </summary>
	private class PTN_DRAW
	{
		public short cnt;
		public short[] ptn = new short[2];
		public PTN_DRAW(int _cnt, int ptn1, int ptn2)
		{
			this.cnt = (short)_cnt;
			this.ptn[0] = (short)ptn1;
			this.ptn[1] = (short)ptn2;
		}
	}
	/// <summary>
	/// tbl and cut are not initialized here and stay null until assigned, so they must be set
	/// before indexing.
	/// </summary>
	private class GCHR_PTN_CTRL
	{
		public gameSystem.PTN_DRAW[] tbl;
		public short[] cut;
		public short num;
		public short img;
		public short ptn_idx;
		public short ptn_cnt;
	}
	private class COBWEB_DAT
	{
		public sbyte typ;
		public sbyte ini;
		public short posX;
		public short posY;
		public short sizX;
		public short sizY;
		public short ptntyp;
		/// <summary>
		/// The sbyte casts wrap outside -128..127, e.g. 200 becomes -56; the short casts wrap like
		/// those in PTN_DRAW.
		/// </summary>
		public COBWEB_DAT(int _typ, int _ini, int _posX, int _posY, int _sizX, int _sizY, int _ptntyp)
		{
			this.typ = (sbyte)_typ;
			this.ini = (sbyte)_ini;
			this.posX = (short)_posX;
			this.posY = (short)_posY;
			this.sizX = (short)_sizX;
			this.sizY = (short)_sizY;
			this.ptntyp = (short)_ptntyp;
		}
	}
	private class COBWEB_TBL
	{
		public gameSystem.COBWEB_DAT[] adr;
		public short mapNum;
		/// <summary>
		/// Keeps the array reference it is given rather than a copy, so later changes to that array
		/// show through adr.
		/// </summary>
		public COBWEB_TBL(gameSystem.COBWEB_DAT[] _adr, int _mapNum)
		{
			this.adr = _adr;
			this.mapNum = (short)_mapNum;
		}
	}
	private class COBWEB_TCB
	{
		public sbyte act;
		public sbyte ptn;
		public sbyte ptn_mem;
		public sbyte par;
		public short timer;
	}
	/// <summary>
	/// tcb stays null until an array is assigned.
	/// </summary>
	private class COBWEB_CTRL
	{
		public gameSystem.COBWEB_TCB[] tcb;
		public sbyte typ;
		public sbyte ini;
		public short ptntyp;
		public short posX;
		public short posY;
		public short sizX;
		public short sizY;
		public short mapX;
		public short mapY;
		public short cntX;
		public short cntY;
	}
	/// <summary>
	/// Callbacks of this type receive a GameLib instance and return nothing.
	/// </summary>
	private delegate void Delegate(gameSystem.GameLib app);
}
