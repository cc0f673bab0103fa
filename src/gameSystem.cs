/*
 * Supplies fixed-point math, a 100-slot effect buffer and thin drawing and sound wrappers. fix_div
 * and fix_mul feed _atan, _atan2 and search_deg4096, while sin_get and cos_get feed the sprite
 * rotations. effect_request fills slots through efe_req, or through ani_link_req for linked
 * sequences. draw_req_effect counts each slot's wait down and emits it once via
 * efe_particle_set_sub, and efe_control frees every occupied slot once req_efe_idx is no longer
 * positive. Most 2D calls double coordinates when draw_pos_bai_flg is set, then add the
 * shared_data 2D offset.
 */
using System;
using UnityEngine;
using Slb;
using SLIB_String;
using Object = UnityEngine.Object;
using Font = UnityEngine.Font;

public partial class gameSystem
{
	/// <summary>
	/// Returns the quotient scaled by _KEY_DIR_0, with the product formed in long so it cannot
	/// overflow first; a y of 0 throws DivideByZeroException.
	/// </summary>
	public int fix_div(int x, int y)
	{
		return (int)((long)x * ((long)_KEY_DIR_0) / y);

	}

	/// <summary>
	/// Multiplies x and y in long, then divides by BFIXED so the result keeps a single scale
	/// factor.
	/// </summary>
	public int fix_mul(int x, int y)
	{
		return (int)((long)x * ((long)y) / BFIXED);

	}

	/// <summary>
	/// Evaluates a three-level continued fraction of arctangent form, with the local one (4096)
	/// standing for 1. Inputs beyond ±one are swapped for their reciprocal and reflected at the
	/// end, so the fraction only sees magnitudes up to one. For example, _atan(0) traces to 0.
	/// </summary>
	public int _atan(int x)
	{
		int r;
		int flg;
		int r2;
		int _pi = 12867;
		int one = 4096;
		if (x > one)
		{
			flg = 1;
			x = fix_div(one, x);
		}
		else
		{
			if (x < (-one))
			{
				flg = -1;
				x = fix_div(one, x);
			}
			else
			{
				flg = 0;
			}
		}
		r2 = 0;
		// The fraction is built from the deepest level outward. Each pass divides r²·x² by 2r + 1
		// plus the previous term, reading 8192 and 4096 as 2 and 1. So the denominators are 7,
		// then 5 + term, then 3 + term.
		for (r = 3; r >= 1; r--)
		{
			int t;
			t = fix_mul(r << KEY_DIR_0, r << KEY_DIR_0);
			t = fix_mul(t, x);
			t = fix_mul(t, x);
			int u = fix_mul(8192, r << KEY_DIR_0) + 4096 + r2;
			r2 = fix_div((t), u);
		}
		// For reflected inputs the fraction gave the reciprocal's angle, so it is subtracted from
		// fix_div(_pi, 8192), with flg supplying the sign.
		if (flg > 0)
		{
			return fix_div(_pi, 8192) - (fix_div(x, one + r2));
		}
		else
		{
			if (flg < 0)
			{
				return -fix_div(_pi, 8192) - (fix_div(x, one + r2));
			}
		}
		return fix_div(x, one + r2);
	}

	/// <summary>
	/// Returns a four-quadrant angle in _pi's units. (0,0) gives 0, x = 0 gives ±_pi/2 (6433 after
	/// truncation), and the negative x axis gives _pi. Other points shift _atan of the ratio by
	/// quadrant, and x &gt; 0 with y ≤ 0 falls to the last branch.
	/// </summary>
	public int _atan2(int y, int x)
	{
		int ret = 0;
		int _pi = 12867;
		if ((x == 0) && (y == 0))
		{
			ret = 0;
		}
		else
		{
			if (x == 0)
			{
				if (y > 0)
				{
					ret = _pi / 2;
				}
				else
				{
					ret = -_pi / 2;
				}
			}
			else
			{
				if ((y == 0) && (x < 0))
				{
					ret = _pi;
				}
				else
				{
					int ofs = fix_div(y, x);
					if ((y > 0) && (x > 0))
					{
						ret = _atan(ofs);
					}
					else
					{
						if ((y > 0) && (x < 0))
						{
							ret = _atan(ofs) + _pi;
						}
						else
						{
							// In the third quadrant ofs is positive, so −(_atan(−ofs) + _pi) lies
							// between −_pi and −_pi/2.
							if ((y < 0) && (x < 0))
							{
								ret = -(_atan(-ofs) + _pi);
							}
							else
							{
								ret = -(_atan(-ofs));
							}
						}
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Gives the direction from point 1 to point 2 on a 0..4095 scale. Negative angles wrap by two
	/// search_fixpi, the value is scaled by deg360 over kake4096in360, and a result that rounds up
	/// to 4096 is clamped.
	/// </summary>
	public int search_deg4096(int x1, int y1, int x2, int y2)
	{
		int i;
		int deg360 = 100;
		int kake4096in360 = search_fixpi * deg360 / 128 / KEY_DIR_4;
		int val;
		val = _atan2((y2 - y1) * 10, (x2 - x1) * 10);
		if (val < 0)
			val = search_fixpi * 2 + val;
		// Adding half the divisor before dividing rounds to the nearest step.
		i = (val * deg360 + kake4096in360 / 2) / kake4096in360;

		if (i >= 4096)
			i = 4095;
		return i;
	}

	public int get_distance(int x1, int y1, int x2, int y2)
	{
		return get_sqrt((long)((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2)));
	}

	/// <summary>
	/// Integer square root by Newton iteration; inputs of 1 or less skip the loop and are returned
	/// unchanged.
	/// </summary>
	public int get_sqrt(long r)
	{
		long r0 = r - 1;
		if (r0 > 0)
		{
			long t;
			long a, b;
			// Each pass averages the estimate with r0 / estimate and stops once it no longer
			// falls, returning that last estimate. For 10 the estimates are 5, 3, 3, returning 3;
			// for 16 they are 8, 4, 3, 4, returning 4.
			do
			{
				t = r;
				a = (r0 / r + r) / 2;
				b = a;
				r = b;
			}
			while (t > (a));
		}
		return (int)r;
	}

	private void btl_chr_work_init()
	{
		for (int i = 0; i < KEY_DIR_0; i++)
		{
			gameLibWork.btl_chr_pos[i] = 0;
			gameLibWork.btl_chr_down_x[i] = 0;
			gameLibWork.btl_chr_down_y[i] = 0;
			gameLibWork.btl_chr_top_y[i] = 0;
			gameLibWork.btl_chr_cen_x[i] = 0;
			gameLibWork.btl_chr_cen_y[i] = 0;
		}
	}

	private void i3d_flush()
	{
	}
	/// <summary>
	/// Only player indices whose btl_chr_pos is 1 are shifted by KEY_DIR_31; every other index
	/// returns x as given.
	/// </summary>
	private int pos_x_get(int idx, int x)
	{
		if (idx < gameLibWork.btl_ply_max)
		{
			if (gameLibWork.btl_chr_pos[idx] == 1)
				x += KEY_DIR_31;
		}

		return x;
	}

	private int pos_y_get(int idx, int y)
	{
		return y;
	}

	/// <summary>
	/// A speed of 0 is stored as 1, so the stored speed is never 0.
	/// </summary>
	private void camera_ofs_set(int ofs_x, int spd)
	{
		shared_data.btl_scr_ofs_x_sub = ofs_x;
		shared_data.btl_scr_ofs_spd=spd;
		if (shared_data.btl_scr_ofs_spd == 0)
			shared_data.btl_scr_ofs_spd = 1;
	}

	/// <summary>
	/// An efe_no of -1 marks a free slot for efe_req, efe_control and draw_req_effect, and an
	/// efe_file_no of -1 means nothing awaits emission. The wait, flag and target vectors are left
	/// for efe_req to overwrite.
	/// </summary>
	private void efe_init(int buff_no)
	{
		shared_data.efe_buff_data_efe_no[buff_no]=-1;
		shared_data.efe_buff_data_x[buff_no]=0;
		shared_data.efe_buff_data_y[buff_no]=0;
		shared_data.efe_buff_data_z[buff_no]=0;
		efe_buff_data_mode[buff_no]=0;
		efe_buff_data_efe_file_no[buff_no]=-1;
		efe_buff_data_size[buff_no]=1.0f;
	}

	private void efe_all_reset(int bmp_st, int cut_st)
	{
		for (int i = 0; i < 100; i++)
		{
			efe_init(i);
		}
		shared_data.effect_req_cnt=0;
		shared_data.efe_req_idx_start=0;
	}

	// エフェクトをリクエストする
	// 引数 efe_no:リクエストする番号
	// 引数 x,y,z:リクエスト対象の足元の位置（１００分の１単位）
	private int efe_req(int efe_file_no, int efe_no, int x, int y, int z, int mode, int wait, int pal, float size, Vector3 tag, Vector3 tag2)
	{

		int i;
		// efe_req_idx_start is a one-shot hint that is read and cleared here, so only this call
		// starts from it and lower slots are skipped. ani_link_req restores it between its own
		// requests. Returns -1 when no slot from the start index to 99 is free.
		int strt_idx=shared_data.efe_req_idx_start;
		shared_data.efe_req_idx_start = 0;
		for (i = strt_idx; i < 100; i++)
		{
			if (shared_data.efe_buff_data_efe_no[i] == -1)
			{
				efe_init(i);
				shared_data.efe_buff_data_efe_no[i] = (short)efe_no;
				shared_data.efe_buff_data_x[i] = (short)x;
				shared_data.efe_buff_data_y[i] = (short)y;
				shared_data.efe_buff_data_z[i] = (short)z;
				efe_buff_data_mode[i] = (sbyte)mode;
				efe_buff_data_efe_file_no[i] = (short)efe_file_no;
				efe_buff_data_mk_wait[i] = (short)wait;
				efe_buff_hatudou_pos[i] = tag;
				efe_buff_target_pos[i] = tag2;
				efe_buff_data_size[i] = size;
				shared_data.efe_buff_data_flg[i]=0;
				shared_data.effect_req_cnt++;
				if (efe_no < 350)
				{
					req_efe_idx++;
				}

				return i;
			}
		}
		return -1;
	}

	// リクエストしたエフェクトを削除する
	// 引数 buff_no:リクエストしたエフェクトの番号
	private void efe_kill(int buff_no)
	{
		if (buff_no != -1)
		{
			efe_init(buff_no);
			if (shared_data.effect_req_cnt > 0)
			{

				shared_data.effect_req_cnt--;
			}
		}
	}

	/// <summary>
	/// efe_req raises req_efe_idx only for effects below 350. Because the test is on that shared
	/// counter, one pass either frees every occupied slot (when it is 0 or below) or frees none and
	/// sets now_effect_draw_flg.
	/// </summary>
	private void efe_control()
	{
		int i;
		shared_data.now_effect_draw_flg = 0;
		shared_data.efe_chr_draw_flg = 0;

		for (i = 0; i < 100; i++)
		{
			if (shared_data.efe_buff_data_efe_no[i] != -1)
			{
				if (req_efe_idx <= 0)
				{
					efe_kill(i);
					req_efe_idx = 0;
				}
				else
				{
					shared_data.now_effect_draw_flg = 1;
				}
			}
		}
	}

	/// <summary>
	/// Folds rt into 0..359 and negates it. The variable named cos takes sin_get and sin takes
	/// cos_get, which gives x' = tx·cos(rt) + ty·sin(rt) and y' = −tx·sin(rt) + ty·cos(rt), the
	/// opposite turn of spr_rotate2. Each product is divided by _KEY_DIR_4 on its own.
	/// </summary>
	private void spr_rotate(int rt, int cx, int cy, int[] pos)
	{
		while (rt >= 360) rt -= 360;
		while (rt < 0) rt += 360;

		rt = -rt;

		int cos = sin_get(rt);
		int sin = cos_get(rt);
		int tx = pos[0] - cx;
		int ty = pos[1] - cy;
		pos[0] = (int)((tx * sin) / _KEY_DIR_4 - (ty * cos) / _KEY_DIR_4 + cx);
		pos[1] = (int)((tx * cos) / _KEY_DIR_4 + (ty * sin) / _KEY_DIR_4 + cy);
	}

	/// <summary>
	/// Performs a standard rotation of pos about (cx, cy). rt is not folded here, so it must stay
	/// within −360..719 to fit sin_get's single wrap.
	/// </summary>
	private static void spr_rotate2(int rt, int cx, int cy, int[] pos)
	{
		int cos;
		int sin = sin_get(rt);
		cos = cos_get(rt);

		int tx = pos[0] - cx;
		int ty = pos[1] - cy;
		pos[0] = (int)((tx * (cos)) / _KEY_DIR_4 - (ty * (sin)) / _KEY_DIR_4 + cx);
		pos[1] = (int)((tx * (sin)) / _KEY_DIR_4 + (ty * (cos)) / _KEY_DIR_4 + cy);
	}

	/// <summary>
	/// Numbers from 360 up are linked sequences handled by ani_link_req; lower numbers become one
	/// efe_req slot with file 0. The tag vectors are copies, so zeroing their y affects only what
	/// is passed on.
	/// </summary>
	private int effect_request(int efe_no, int x, int y, int z, int mode, int wait, float size, Vector3 tag, Vector3 tag2)
	{
		tag.y = 0.0f;
		tag2.y = 0.0f;
		efe_cam_idx = -1;
		efe_cam_time = 2;
		efe_cam_idx_off_flg=false;
		shared_data.effect_data_num = 0;

		if (efe_no >= 360)
		{
			return ani_link_req(efe_no, x, y, z, mode, wait, size, tag, tag2);
		}
		else
		{
			shared_data.effect_data_num = (short)(shared_data.effect_data_num + 1);
			return efe_req(0, efe_no, x, y, z, mode, wait, 0, size, tag, tag2);
		}
	}

	// リクエストしたエフェクを描画する
	private void draw_req_effect(int mode, int z_mode)
	{
		int i;
		gameLibWork.efe_req_wait_chk = false;
		for (i = 0; i < 100; i++)
		{
			// After emission file_no is -1, but the slot stays occupied until efe_kill frees it.
			if ((shared_data.efe_buff_data_efe_no[i] != -1) && (efe_buff_data_efe_file_no[i] != -1))
			{
				// A ready wait of −150, as ani_link_req stores, is passed on as a delay of 1.5.
				// Positive waits count down by one per call and set efe_req_wait_chk. A nonzero
				// btl_req_wait_time for character mode − 1 clears the mo_flg that is passed on.
				if (efe_buff_data_mk_wait[i] <= 0 )
				{
					bool effse_flg = true;
					if (efe_buff_data_mode[i] > 0)
					{
						if (gameLibWork.btl_req_wait_time[efe_buff_data_mode[i] - 1] != 0)
						{
							effse_flg = false;
						}
					}
					// mode 0 also takes this branch, since −1 is below btl_ply_max. Other slots
					// are turned 180 with z direction −1. Positions are stored in hundredths.
					if (efe_buff_data_mode[i] - 1 < gameLibWork.btl_ply_max)
					{
						efe_particle_set_sub(shared_data.efe_buff_data_efe_no[i],
						                     shared_data.efe_buff_data_x[i] / 100.0f,
						                     shared_data.efe_buff_data_y[i] / 100.0f,
						                     shared_data.efe_buff_data_z[i] / 100.0f,
						                     0.0f, 1.0f, efe_buff_data_size[i],
						                     efe_buff_data_mk_wait[i] / -100.0f,
						                     efe_buff_hatudou_pos[i],
						                     efe_buff_target_pos[i],
						                     "",
						                     efe_buff_data_mode[i],
						                     effse_flg
						                     );

					}
					else
					{
						efe_particle_set_sub(shared_data.efe_buff_data_efe_no[i],
						                     shared_data.efe_buff_data_x[i] / 100.0f,
						                     shared_data.efe_buff_data_y[i] / 100.0f,
						                     shared_data.efe_buff_data_z[i] / 100.0f,
						                     180.0f, -1.0f, efe_buff_data_size[i],
						                     efe_buff_data_mk_wait[i] / -100.0f,
						                     efe_buff_hatudou_pos[i],
						                     efe_buff_target_pos[i],
						                     "",
						                     efe_buff_data_mode[i],
						                     effse_flg
						                     );
					}
					efe_buff_data_efe_file_no[i] = -1;
				}
				else
				{
					efe_buff_data_mk_wait[i]--;
					gameLibWork.efe_req_wait_chk = true;
				}
			}
		}
		shared_data.draw_counter = 0;
	}

	private void effect_work_init()
	{
		efe_all_reset(0, 0);
	}

	/// <summary>
	/// Fills the first of five (no, wait) pairs whose number is -1; when all five are taken nothing
	/// is stored.
	/// </summary>
	private void one_draw_efe_no_set(int no, int wait)
	{
		for (int i = 0; i < 5; i++)
		{
			if (shared_data.one_draw_efe_idx[i * 2] == -1)
			{
				shared_data.one_draw_efe_idx[i * 2] = (short)no;
				shared_data.one_draw_efe_idx[i * 2 + 1] = (short)wait;

				break;
			}
		}
	}

	/// <summary>
	/// Returns 1 only when a pair matches both the number and the wait.
	/// </summary>
	private int one_draw_efe_chk(int no, int wait)
	{

		int i;
		int ret = 0;

		for (i = 0; i < 5; i++)
		{
			if ((shared_data.one_draw_efe_idx[i * 2] == no) && (shared_data.one_draw_efe_idx[i * 2 + 1] == wait))
			{
				ret = 1;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// tag is a 1-based character index, and 0 leaves epos alone. Only the first mov_efe_tbl row
	/// matching efe_idx applies, and an unlisted effect keeps its position.
	/// </summary>
	private void pos_mov_efe_chk(int efe_idx, int tag, int[] epos)
	{
		if (tag > 0)
		{
			tag--;
			int i;
			int tbl_nums = mov_efe_tbl.Length;
			for (i = 0; i < tbl_nums; i++)
			{
				if (mov_efe_tbl[i][0] == efe_idx)
				{
					if ((mov_efe_tbl[i][1]) == 0)
					{
						// Kind 0 needs bit 26 clear and an enemy target, and picks row (area − 4)
						// % 3. Kind 1 also needs bit 26 clear and picks the start of the group of
						// three, ((area − 4) / 3) × 3. Area 8 gives rows 1 and 3.
						if ((gameLibWork.btl_chr_flg2[tag] & 1 << 26) == 0)
						{
							if (tag >= gameLibWork.btl_ply_max)
							{
								// ターゲットが敵なら、場所を設定してやる
								int area = (gameLibWork.btl_chr_area[tag] - 4) % 3;
								epos[0] = (int)(btl_mon_pos_dat[area, 0] * 100.0f);
								epos[1] = (int)(btl_mon_pos_dat[area, 1] * 100.0f);
								epos[2] = (int)(btl_mon_pos_dat[area, 2] * 100.0f);
							}
						}
					}
					else if ((mov_efe_tbl[i][1]) == 1)
					{
						if ((gameLibWork.btl_chr_flg2[tag] & 1 << 26) == 0)
						{
							// ３体ごとに違うパターン
							int area = ((gameLibWork.btl_chr_area[tag] - 4) / 3) * 3;
							epos[0] = (int)(btl_mon_pos_dat[area, 0] * 100.0f);
							epos[1] = (int)(btl_mon_pos_dat[area, 1] * 100.0f);
							epos[2] = (int)(btl_mon_pos_dat[area, 2] * 100.0f);
						}
					}
					else if ((mov_efe_tbl[i][1]) == 2)
					{// 横振りを後に視点が敵側にある固定
						epos[0] = 0;
						epos[1] = 0;
						epos[2] = -90;
					}
					else if ((mov_efe_tbl[i][1]) == 3)
					{
						if (tag < gameLibWork.btl_ply_max)
						{
							epos[0] = 0;
							epos[1] = 0;
							epos[2] = +230;
						}
						else
						{
							epos[0] = 0;
							epos[1] = 0;
							epos[2] = -220;
						}
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Sequence rows hold (code, delay) pairs ended by code -1. Returns the last efe_req result, or
	/// -1 if no request ran.
	/// </summary>
	private int ani_link_req(int ani_no, int x, int y, int z, int mode, int wait, float size, Vector3 tag, Vector3 tag2)
	{

		int ret = -1;
		int link_cnt;
		int efect_no;
		int start_idx;
		int[] epos = new int[3];
		int rmode = mode;

		ani_no = ani_no - 360;

		// ワーク内のどの番号に影影の描画してるか取得
		start_idx = shared_data.efe_req_idx_start;

		for (link_cnt = 0; anime_link_tbl[ani_no][0 + link_cnt * 2] != -1; link_cnt++)
		{
			efect_no = anime_link_tbl[ani_no][0 + link_cnt * 2];

			// A negative code is requested once per wait via the one-draw pairs; the range tests
			// below still read the raw code.
			if (efect_no < 0)
				efect_no *= -1;

			// すでに描画してるかチェック
			if (one_draw_efe_chk(efect_no, wait) == 0)
			{
				if (anime_link_tbl[ani_no][0 + link_cnt * 2] < 0)
					one_draw_efe_no_set(efect_no, wait);

				mode = rmode;
				epos[0] = x;
				epos[1] = y;
				epos[2] = z;
				pos_mov_efe_chk(efect_no, mode, epos);

				// This is tested before SYS_KEY_BUTTON_OFF, so a code past both takes this branch
				// and is placed at tag, not epos. Both offset branches skip the request when mode
				// − 1 equals btl_act_que_tbl[0].
				if (anime_link_tbl[ani_no][0 + link_cnt * 2] >= SYS_KEY_BUTTON_MOVE_END)
				{
					efect_no = anime_link_tbl[ani_no][0 + link_cnt * 2] - SYS_KEY_BUTTON_MOVE_END;
					if (mode - 1 != gameLibWork.btl_act_que_tbl[0])
					{
						ret = efe_req(0, efect_no,
						              (int)(tag.x * 100.0f), (int)(tag.y * 100.0f), (int)(tag.z * 100.0f),
						              mode,
						              (anime_link_tbl[ani_no][1 + link_cnt * 2] + (wait * 100 / KEY_DIR_18)) * -1,
						              0, size, tag, tag2
						);
					}
				}
				else if (anime_link_tbl[ani_no][0 + link_cnt * 2] >= SYS_KEY_BUTTON_OFF)
				{
					efect_no = anime_link_tbl[ani_no][0 + link_cnt * 2] - SYS_KEY_BUTTON_OFF;
					if (mode - 1 != gameLibWork.btl_act_que_tbl[0])
					{
						ret = efe_req(0, efect_no, epos[0], epos[1], epos[2],
						              mode,
						              (anime_link_tbl[ani_no][1 + link_cnt * 2] + (wait * 100 / KEY_DIR_18)) * -1,
						              0, size, tag, tag2);
					}
				}
				
				else
				{
					// A negative delay becomes a countdown of −delay + wait; for example, delay −5
					// with wait 2 gives 7.
					if (anime_link_tbl[ani_no][1+link_cnt*2] < 0)
					{
						ret = efe_req(0, efect_no, epos[0], epos[1], epos[2],
						              mode,
						              (int)((anime_link_tbl[ani_no][1 + link_cnt * 2]) * -1 + wait), 0, size, tag, tag2);
					}
					else
					{

						// Other delays are stored negated after adding wait × 100 / KEY_DIR_18, so
						// a non-negative sum is ready on draw_req_effect's next pass.
						ret = efe_req(0, efect_no, epos[0], epos[1], epos[2],
						              mode,
						              (int)((int)(anime_link_tbl[ani_no][1 + link_cnt * 2] + (wait * 100 / KEY_DIR_18)) * -1), 0, size, tag, tag2);
					}
				}
			}
			// efe_req clears the hint, so it is restored so that each entry searches from the same
			// slot. effect_data_num counts skipped entries too.
			shared_data.efe_req_idx_start = (short)start_idx;
			
			shared_data.effect_data_num = (short)(shared_data.effect_data_num + 1);
		}
		shared_data.efe_req_idx_start = 0;
		
		return ret;
	}

	/// <summary>
	/// True only outside japan mode for numbers in the -1-ended chk_tbl; a true result switches the
	/// load path to efe/eef.
	/// </summary>
	private bool efe_eng_chk(int no)
	{
		bool get_flg=false;
		
		if(!japan){
			// 別ファイルの必要な画像一覧
			int[] chk_tbl={236
				,-1};
			
			for(int i=0;chk_tbl[i]!=-1;i++){
				if(chk_tbl[i] == no){
					get_flg=true;
					break;
				}
			}
		}
		return get_flg;
	}

	private void efe_particle_set(int no, float x, float y, float z, float rot_y, float z_vec, float size, float wait, Vector3 tag, Vector3 tag2, string par_name)
	{
		efe_particle_set_sub(no,x,y,z,rot_y,z_vec,size,wait,tag,tag2,par_name,0,true);
	}

	private void efe_particle_set_sub(int no, float x, float y, float z, float rot_y, float z_vec, float size, float wait, Vector3 tag, Vector3 tag2, string par_name, int mode, bool mo_flg)
	{
		req_efe_speed = 1.0f;
		req_efe_delay = wait;
		req_efe_size = 1.0f * size;
		// A mode above 0 attaches to character mode − 1. now_tag_pos comes from efe_pos in
		// hundredths, and now_tag_obj comes from cobj_data_obj via scr_hensu from 269 for players,
		// or from index 8 on for enemies. Bit 26 then sets mode to 0 but leaves those two fields
		// as set.
		if (mode > 0)
		{
			Glb.Wk.game_system.efe_pos_set(gameLibWork, mode - 1,  0);
			now_tag_pos = new Vector3((gameLibWork.efe_pos[0] / 100.0f), gameLibWork.efe_pos[1] / 100.0f, gameLibWork.efe_pos[2] / 100.0f);
			if (mode - 1 < gameLibWork.btl_ply_max)
			{
				now_tag_obj = (GameObject)GSYS.cobj_data_obj[0 + gameLibWork.scr_hensu[269 + (mode - 1)]];
			}
			else
			{
				now_tag_obj = (GameObject)GSYS.cobj_data_obj[8 + (mode - 1) - gameLibWork.btl_ply_max];
			}
			if ((gameLibWork.btl_chr_flg2[mode - 1] & (1 << 26)) != 0)
			{
				mode = 0;
			}
		}
		// GameObject.Find searches the scene by name on every call.
		ParticleScript2 m_ParticleScript = (ParticleScript2)GameObject.Find("Particle2").GetComponent("ParticleScript2");
		// Adds the pefe_dat_tbl offsets; y is scaled by size for tag2 and the spawn point, but not
		// for tag. D3 pads the number, so effect 7 loads efe/ef007.
		tag.x += pefe_dat_tbl[no, 0];
		tag.y += pefe_dat_tbl[no, 1];
		tag.z += pefe_dat_tbl[no, 2];

		tag2.x += pefe_dat_tbl[no, 0];
		tag2.y += (pefe_dat_tbl[no, 1] * size);
		tag2.z += pefe_dat_tbl[no, 2];

		if (efe_eng_chk(no))
		{
			m_ParticleScript.make_particle2("efe/eef" + string.Format("{0:D3}", no), x + pefe_dat_tbl[no, 0], y + pefe_dat_tbl[no, 1] * size, z + pefe_dat_tbl[no, 2], 1.0f * size, 1.0f * size, 1.0f * size, rot_y, z_vec, tag, tag2,
			                                gameLibWork.sys_save[KEY_DIR_14] / 100.0f,
			                                par_name,
							            	mode, mo_flg);
		}
		else
		{
			m_ParticleScript.make_particle2("efe/ef" + string.Format("{0:D3}", no), x + pefe_dat_tbl[no, 0], y + pefe_dat_tbl[no, 1] * size, z + pefe_dat_tbl[no, 2], 1.0f * size, 1.0f * size, 1.0f * size, rot_y, z_vec, tag, tag2,
			                                gameLibWork.sys_save[KEY_DIR_14] / 100.0f,
			                                par_name,
							            	mode, mo_flg);
		}
	}

	private void _setColor(int col)
	{
		setColor(col);
	}
	/// <summary>
	/// Doubling happens before the offset is added, so the offset is never doubled. An all_img
	/// entry of -1 draws nothing.
	/// </summary>
	private void java__drawImageNum(int idx, int x, int y)
	{
		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		if (shared_data.all_img[idx] != -1)
		{	Color dR = new Color(1.0f,1.0f,1.0f,1.0f);
			drawImage(shared_data.all_img[idx], x, y, 0.0f, 0.0f, tex_getWidth(shared_data.all_img[idx]), tex_getHeight(shared_data.all_img[idx]), 1.0f, 1.0f, 0.0f, 0, 0, dR,dR,dR,dR, 0, shared_data.sprite_hanten_flg);
		}
	}

	private void fillRoundRect(int x, int y, int sx, int sy, int aw, int ah)
	{
	}

	private void fillRect(int x1,int y1,int sx,int dankai_sz)
	{
		__fillRect(x1,y1,sx,dankai_sz);
	}

	/// <summary>
	/// Uses cos(a) = sin(90 − a); for example, 300 becomes −210, then 150, reading sin90_tbl[30].
	/// </summary>
	private static int cos_get(int ang)
	{
		ang = 90 - ang;
		if (ang < 0)
			ang += 360;
		return sin_get(ang);
	}

	/// <summary>
	/// Needs sin90_tbl entries 0..90. One wrap maps −360..719 into 0..359. Angles above 180
	/// subtract 180 and flip the sign, and angles above 90 are mirrored, so 210 gives
	/// −sin90_tbl[30] and 135 gives sin90_tbl[45].
	/// </summary>
	private static int sin_get(int ang)
	{
		int sgn = 1;
		if (ang < 0)
			ang += 360;
		else
			if (ang >= 360)
			ang -= 360;
		if (ang > 180)
		{
			ang -= 180;
			sgn = -1;
		}
		if (ang <= 90)
		{
			sgn *= sin90_tbl[ang];
		}
		else if (ang <= 180)
		{
			sgn *= sin90_tbl[180 - ang];
		}
		return sgn;
	}
	
	/// <summary>
	/// A request of exactly 0, 0, 960, 640 means full screen. On each axis with a nonzero screen
	/// offset, the rectangle widens to the screen size and shifts back by that offset, before
	/// doubling.
	/// </summary>
	private void _fillRect(int x, int y, int sx, int sy)
	{
		// 全画面の時
		if( (x==0) && (y==0) && (sx==960) && (sy==640) )
		{
			if(screen_ofx!=0)
			{
				x=-screen_ofx;
				sx=screen_width;
			}
			if(screen_ofy!=0)
			{
				y=-screen_ofy;
				sy=screen_height;
			}
		}
		
		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
			sx *= 2;
			sy *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		__fillRect(x, y, sx, sy);
	}

	private void _drawLine(int sx, int sy, int ex, int ey)
	{
		drawLine(sx, sy, ex, ey);
	}

	/// <summary>
	/// Returns the number of bytes copied, capped at the file size, or -1 when the size is 0. data
	/// needs room from sta_idx, or Buffer.BlockCopy throws.
	/// </summary>
	private int file_read(string fname, sbyte[] data, int sta_idx, int data_size)
	{
		int size;

		byte[] r_data = sysFile.fread_buff(fname, out size);
		if (size == 0)
			return -1;

		if (data_size > size)
			data_size = size;
		Buffer.BlockCopy(r_data, 0, data, sta_idx, data_size);
		r_data = null;
		return data_size;
	}

	private int _drawStringWidthCenter(string str, int x, int y)
	{
		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		_drawStringCenter(str, x, y);
		return 0;
	}

	private void _drawStringWidth(string str, int x, int y)
	{
		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		drawString(str, x, y);
	}

	/// <summary>
	/// The position doubles with draw_pos_bai_flg and the source rectangle with draw_cut_bai_flg,
	/// separately. Offsets apply only when mode is nonzero.
	/// </summary>
	private void drawAtPointMapBuff_Write(int tex_idx, int x, int y, int wx, int wy, int szx, int szy, int mode)
	{

		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
		}
		if (draw_cut_bai_flg != 0)
		{
			wx *= 2;
			wy *= 2;
			szx *= 2;
			szy *= 2;
		}
		if (mode != 0)
		{
			x += shared_data.sys_2d_ofs_x + shared_data.offwidth;
			y += shared_data.sys_2d_ofs_y + shared_data.offheight;
		}
		if (tex_idx != -1)
		{	Color dR = new Color(1.0f,1.0f,1.0f,1.0f);
			drawImage(tex_idx, x, y, wx, wy, szx, szy, 1.0f, 1.0f, 0.0f, 0, 0, dR,dR,dR,dR, 0, 0);
		}
	}

	private void drawAtPointMapBuff_WriteScale(int tex_idx, int x, int y, int wx, int wy, int szx, int szy, int dsx, int dsy, int mode)
	{
		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
		}
		if (draw_cut_bai_flg != 0)
		{
			wx *= 2;
			wy *= 2;
			szx *= 2;
			szy *= 2;
		}
		if (mode != 0)
		{
			x += shared_data.sys_2d_ofs_x + shared_data.offwidth;
			y += shared_data.sys_2d_ofs_y + shared_data.offheight;
		}
		if (tex_idx != -1)
		{
			float scale_x, scale_y;
			scale_x = scale_y = 1.0f;
			// Scale uses the source size after doubling but dsx and dsy as given; with
			// draw_cut_bai_flg set, szx 32 and dsx 64 give a scale of 1.0.
			if ((szx != dsx) || (szy != dsy))
			{
				scale_x = ((float)dsx / (float)szx);
				scale_y = ((float)dsy / (float)szy);
			}
			Color dR = new Color(1.0f,1.0f,1.0f,1.0f);
			drawImage(tex_idx, x, y, wx, wy, szx, szy, scale_x, scale_y, 0.0f, 0, 0, dR,dR,dR,dR, 0, 0);
		}
	}

	private void drawRoundRect(int x, int y, int sx, int sy, int aw, int ah)
	{
		drawRoundRectPoly(sx, sy, aw, ah, x, y, 0, shared_data.now_col, 1);
	}

	/// <summary>
	/// Rebuilds color from its bytes at shifts 0, 8 and KEY_DIR_4, plus a top byte that fillRectRGB
	/// reads as alpha. flg 1 uses 0x80. flg 2 uses 0xFF with additive blending via alpha_mode,
	/// which is reset to 0 afterwards. Other flg values draw nothing. drawPoly_col does the same
	/// with col[0].
	/// </summary>
	private void fillRectPolyAng(int x, int y, int z, int wh, int ht, int color, int flg, int ang)
	{
		if (flg == 1)
		{
			// テンプレ値では、透明になるらしいので
			fillRectRGB(x, y, wh, ht, ((color & 0xFF) & 0xFF) | (((color >> 8) & 0xFF) & 0xFF) << 8 | (((color >> KEY_DIR_4) & 0xFF) & 0xFF) << KEY_DIR_4 | unchecked((int)0x80000000), 0, 1);
		}
		else if (flg == 2)
		{
			shared_data.alpha_mode = 1;
			fillRectRGB(x, y, wh, ht, ((color & 0xFF) & 0xFF) | (((color >> 8) & 0xFF) & 0xFF) << 8 | (((color >> KEY_DIR_4) & 0xFF) & 0xFF) << KEY_DIR_4 | unchecked((int)0xff000000), 0, 1);
			shared_data.alpha_mode = 0;
		}
	}

	private void drawPoly_col(int x, int y, int szx, int szy, int deg, int[] col, int col_cnt, int blend_mode)
	{
		if (blend_mode == 1)
		{
			// テンプレ値では、透明になるらしいので
			fillRectRGB(x, y, szx, szy, ((col[0] & 0xFF) & 0xFF) | (((col[0] >> 8) & 0xFF) & 0xFF) << 8 | (((col[0] >> KEY_DIR_4) & 0xFF) & 0xFF) << KEY_DIR_4 | unchecked((int)0x80000000), 0, 1);
		}
		else if (blend_mode == 2)
		{
			shared_data.alpha_mode = 1;
			fillRectRGB(x, y, szx, szy, ((col[0] & 0xFF) & 0xFF) | (((col[0] >> 8) & 0xFF) & 0xFF) << 8 | (((col[0] >> KEY_DIR_4) & 0xFF) & 0xFF) << KEY_DIR_4 | unchecked((int)0xff000000), 0, 1);
			shared_data.alpha_mode = 0;
		}
	}

	/// <summary>
	/// blend_mode 1 sets alpha to KEY_DIR_ANA_ALL percent, and 2 selects additive blending.
	/// Doubling writes into point, changing the caller's array, and no 2D offset is added.
	/// </summary>
	private void drawTriangle_col(int[] point, int point_cnt, int deg, int[] col, int col_cnt, int blend_mode)
	{
		int i;
		int alpha=100;
		int alpha_mode=Glb.Def.SPR_BLEND_NORMAL;
		if (draw_pos_bai_flg != 0)
		{
			for (i = 0; i < point_cnt; i++)
			{
				point[i] *= 2;
			}
		}

		if (blend_mode == 1) alpha = KEY_DIR_ANA_ALL;
		else if(blend_mode == 2) alpha_mode=Glb.Def.SPR_BLEND_ADD;
		
		Color dR = new Color((float)((col[0] >> KEY_DIR_4) & 0xFF) / 255.0f, (float)((col[0] >> 8) & 0xFF) / 255.0f, (float)((col[0] >> 0) & 0xFF) / 255.0f, alpha / 100.0f);
		fillTriangle(((float)point[0]), ((float)point[1]), ((float)point[2]), ((float)point[3]), ((float)point[4]), ((float)point[5]),alpha_mode,dR,dR,dR);
	}

	private void setColor(int r, int g, int b, int a)
	{
		setColor(((r & 0xFF) << KEY_DIR_4) | ((g & 0xFF) << 8) | ((b & 0xFF) << 0));
	}

	public long currentTimeMillis()
	{
		return ((long)(Time.realtimeSinceStartup * 1000));
	}

	/// <summary>
	/// getFontSize adds back the 2 that is subtracted here outside japan mode.
	/// </summary>
	private void setFont(int fno, int size)
	{
		if(!japan){
			size-=2;
		}
		set_font_type2(size);
	}

	private int getFontSize()
	{
		int sz = font_size;
		if(!japan){
			sz+=2;
		}
		return sz;
	}

	/// <summary>
	/// Stores msg as label 0 (mode 0) or label 1. Sets c_menu_return to the first of KEY_DIR_30
	/// entries of sftKeyTbl (or e_sftKeyTbl outside japan) equal to msg; with no match it keeps its
	/// old value.
	/// </summary>
	private void _setSoftLabel(GameLib app, int mode, string msg)
	{
		int i;
		string chk_msg;

		if (mode == 0)
		{
			app.soft_label[0] = msg;
			for (i = 0; i < KEY_DIR_30; i++)
			{
				if(japan){
					chk_msg = sftKeyTbl[i];
				}
				else
				{
					chk_msg = e_sftKeyTbl[i];
				}

				if (msg == chk_msg)
				{
					app.c_menu_return[0] = (sbyte)i;
					break;
				}
			}
		}
		else
		{
			app.soft_label[1] = msg;
			for (i = 0; i < KEY_DIR_30; i++)
			{
				if(japan){
					chk_msg = sftKeyTbl[i];
				}
				else
				{
					chk_msg = e_sftKeyTbl[i];
				}

				if (msg == chk_msg)
				{
					app.c_menu_return[1] = (sbyte)i;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Plays only when sys_save[2] (for the BGM channel) or sys_save[KEY_DIR_14] (for others) is
	/// nonzero and sys_save[KEY_DIR_8] is 0.
	/// </summary>
	private void snd_req_sub(GameLib app, int no, int ch)
	{
		int tchk = 2;
		if (ch != AudioTable.CH_BGM)
			tchk = KEY_DIR_14;
		if (app.sys_save[tchk] != 0 && app.sys_save[KEY_DIR_8] == 0)
		{
			SndDrv.se_req(no, ch);
		}
	}
	/// <summary>
	/// Alpha comes from col shifted by KEY_DIR_12, and RGB from its low 24 bits. alpha_mode 1
	/// selects additive blending.
	/// </summary>
	public void fillRectRGB(int sx, int sy, int szx, int szy, int col, int pri, int buff_mode)
	{
		// 全画面の時
		if( (sx==0) && (sy==0) && (szx==960) && (szy==640) )
		{
			if(screen_ofx!=0)
			{
				sx=-screen_ofx;
				szx=screen_width;
			}
			if(screen_ofy!=0)
			{
				sy=-screen_ofy;
				szy=screen_height;
			}
		}

		if (draw_pos_bai_flg != 0)
		{
			sx *= 2;
			sy *= 2;
			szx *= 2;
			szy *= 2;
		}
		sx += shared_data.sys_2d_ofs_x;
		sy += shared_data.sys_2d_ofs_y;

		if (shared_data.alpha_mode == 1)
		{
			fillRect_halfRGB(sx, sy, szx, szy, col & 0xFFFFFF, (col >> KEY_DIR_12) & 0xFF, Glb.Def.SPR_BLEND_ADD);
		}
		else
		{
			fillRect_halfRGB(sx, sy, szx, szy, col & 0xFFFFFF, (col >> KEY_DIR_12) & 0xFF, Glb.Def.SPR_BLEND_NORMAL);
		}
	}

	private void fillRectGradationRGB(int sx, int sy, int szx, int szy, int rgb0, int rgb1, int alpha0, int alpha1, int vec)
	{
		if (draw_pos_bai_flg != 0)
		{
			sx *= 2;
			sy *= 2;
			szx *= 2;
			szy *= 2;
		}
		sx += shared_data.sys_2d_ofs_x;
		sy += shared_data.sys_2d_ofs_y;
		if (shared_data.alpha_mode == 1)
		{
			fill_gradation(sx, sy, szx, szy, rgb0, rgb1, alpha0, alpha1, Glb.Def.SPR_BLEND_ADD, vec);
		}
		else
		{
			fill_gradation(sx, sy, szx, szy, rgb0, rgb1, alpha0, alpha1, Glb.Def.SPR_BLEND_NORMAL, vec);
		}
	}

	private void java_string_field_get(String field_name, int static_flg, String data)
	{
	}

	private void snd_stop(GameLib app, int ch)
	{
		SndDrv.se_stop(ch);
	}

	/// <summary>
	/// bgm_no is recorded even when the track is not played; bgm_stop sets it back to -1.
	/// </summary>
	private void bgm_req(GameLib app, int no)
	{
		if (app.sys_save[2] != 0 && app.sys_save[KEY_DIR_8] == 0)
		{
			SndDrv.bgm_req(no);
		}
		shared_data.bgm_no=no;
	}

	private void jingle_play_chk()
	{
		if (gameLibWork.sys_save[KEY_DIR_14] != 0 && gameLibWork.sys_save[KEY_DIR_8] == 0)
		{
			SndDrv.jingle_play_chk();
		}
	}

	private void voi_stop(GameLib app)
	{
	}

	private void voice_req_trans(String name, int no)
	{
	}
	private int boss_voi_tbl_idx_get(int boss_idx)
	{
		return -1;
	}

	private void voice_req(int no)
	{
	}

	private void btl_voi_all_release()
	{
	}

	private void btl_voi_data_set(GameLib app, int btl_no)
	{
	}

	private void _drawString(string str, int x, int y)
	{
		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		drawString(str, x, y);
	}

	private void drawStringCenter(string str, int x, int y)
	{
		if (draw_pos_bai_flg != 0)
		{
			x *= 2;
			y *= 2;
		}
		x += shared_data.sys_2d_ofs_x;
		y += shared_data.sys_2d_ofs_y;
		_drawStringCenter(str, x, y);
	}

	private void str_canvas_flush()
	{
	}

	/// <summary>
	/// Performs one xorshift-style step over app's four state words; the mask keeps results in
	/// 0..2147483647.
	/// </summary>
	private int srnd(GameLib app)
	{
		long t = app.srnd_x ^ (app.srnd_x << 11);
		app.srnd_x = app.srnd_y;
		app.srnd_y = app.srnd_z;
		app.srnd_z = app.srnd_w;
		app.srnd_w = app.srnd_w ^ (app.srnd_w >> KEY_DIR_7) ^
			(t ^ (t >> 8));
		return (int)((app.srnd_w & 0x7FFFFFFF));
	}

	private void bgm_stop(GameLib app)
	{
		SndDrv.se_stop(AudioTable.CH_BGM);
		shared_data.bgm_no = -1;
	}

	private int get_str_width(string str)
	{
		return str_getWidth(str);
	}

	private int get_sqrt(GameLib app, long r)
	{
		return get_sqrt(r);
	}
}
