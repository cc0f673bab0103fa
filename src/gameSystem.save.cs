using System;

// Save and load: the record store the game keeps under mem_path.
// Record idx is the file mem_path + "savedata" + idx (quick_save_chk, gameSystem.map_top_save.cs):
//   0      sys_save, the 256 option bytes
//   2..4   the three save slots, 5 the quick save: 2000 flag bytes, then 3000 shorts (8000 bytes)
//   6      kakin_hensu, the paid points (its shorts)
// Shorts are stored as byte pairs, low byte first, as bdat_set writes them.
public partial class gameSystem
{
	// title: -1 not checked yet, 0 no quick save, 1 a quick save (savedata5) to continue from
	int game_q_save_data;

	//-------------------------------------------------
	//	record store
	//-------------------------------------------------
	// Boot (gamMod 20) opens the record store: the same as initRecordStore (gameSystem.game_data.cs),
	// which looks for record 0. The files need no opening here.
	private int _initRecordStore(GameLib app)
	{
		return initRecordStore(app);
	}

	// Writes src[src_ofs .. src_ofs+len) as record idx. Returns the bytes written, -1 on failure.
	private int data_idx_save(GameLib app, sbyte[] src, int idx, int src_ofs, int len)
	{
		System.IO.FileStream fs = null;
		byte[] data = new byte[len];
		int z, err;

		string f_name = "savedata" + idx;

		System.Buffer.BlockCopy(src, src_ofs, data, 0, len);

		// Up to five attempts, as game_center_data_save does.
		for (z = 0; z < 5; z++)
		{
			err = 0;
			try
			{
				fs = new System.IO.FileStream(mem_path + f_name, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				fs.Write(data, 0, len);
			}
			catch (System.Exception)
			{
				err = 1;
			}
			finally
			{
				try
				{
					if (fs != null)
					{
						fs.Close();
						fs.Dispose();
						fs = null;
					}
				}
				catch (System.Exception)
				{
					err = 1;
				}
			}
			if (err == 0) break;
		}

		if (z >= 5) return -1;

		return len;
	}

	// Reads record idx into dst[0 ..], at most len bytes. Returns the bytes read, -1 when the
	// record is missing or unreadable (dst is then left as it was).
	private int data_idx_load(GameLib app, sbyte[] dst, int idx, int len)
	{
		System.IO.FileStream fs = null;
		byte[] data = null;
		int length, read, i, err;

		string f_name = "savedata" + idx;

		for (i = 0; i < 5; i++)
		{
			err = 0;
			try
			{
				fs = new System.IO.FileStream(mem_path + f_name, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				length = (int)fs.Length;

				data = new byte[length];

				read = 0;
				while (length > 0)
				{
					int n = fs.Read(data, read, length);
					read += n;
					length -= n;
				}
			}
			catch (System.Exception)
			{
				err = 1;
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs.Dispose();
					fs = null;
				}
			}
			if (err == 0) break;
		}

		if (i >= 5) return -1;

		if (len > data.Length) len = data.Length;
		System.Buffer.BlockCopy(data, 0, dst, 0, len);
		return len;
	}

	// Writes cnt shorts of src from src_ofs as record idx (2 bytes each).
	private void data_idx_save_short(GameLib app, short[] src, int idx, int src_ofs, int cnt)
	{
		sbyte[] buf = new sbyte[cnt * 2];

		data_move_short2byte(buf, src, 0, src_ofs, cnt);
		data_idx_save(app, buf, idx, 0, cnt * 2);
	}

	// Reads record idx into the shorts of dst; len is in bytes (dst.Length*2 in the callers).
	private void data_idx_load_short(GameLib app, short[] dst, int idx, int len)
	{
		sbyte[] buf = new sbyte[len];
		int size;

		size = data_idx_load(app, buf, idx, len);
		if (size > 0)
		{
			data_move_byte2short(dst, buf, 0, 0, size / 2);
		}
	}

	//-------------------------------------------------
	//	buffer moves (dst, src, dst offset, src offset, count)
	//-------------------------------------------------
	private void data_move_byte2byte(sbyte[] dst, sbyte[] src, int dst_ofs, int src_ofs, int cnt)
	{
		System.Buffer.BlockCopy(src, src_ofs, dst, dst_ofs, cnt);
	}

	// cnt shorts of src from src_ofs into bytes of dst from byte dst_ofs, low byte first.
	private void data_move_short2byte(sbyte[] dst, short[] src, int dst_ofs, int src_ofs, int cnt)
	{
		int i;

		for (i = 0; i < cnt; i++)
		{
			dst[dst_ofs + i * 2] = (sbyte)(src[src_ofs + i] & 0xff);
			dst[dst_ofs + i * 2 + 1] = (sbyte)((src[src_ofs + i] >> 8) & 0xff);
		}
	}

	// cnt byte pairs of src from byte src_ofs into the shorts of dst from dst_ofs.
	private void data_move_byte2short(short[] dst, sbyte[] src, int dst_ofs, int src_ofs, int cnt)
	{
		int i;

		for (i = 0; i < cnt; i++)
		{
			dst[dst_ofs + i] = (short)((src[src_ofs + i * 2] & 0xff) | ((src[src_ofs + i * 2 + 1] & 0xff) << 8));
		}
	}
}
