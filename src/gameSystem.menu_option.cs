/*
 * Runs the options screen and its key-placement sub-screen. menu_option_ctrl reads keys and
 * touches each frame and edits app.sys_save. menu_option_draw paints the current five-row page
 * from that same state. menu_option_ret saves and closes. menu_setting_init and menu_setting_ctrl
 * handle moving an on-screen key. Each row number goes through opt_dat_idx to a data index, and
 * then through sys_sav_tbl and opt_idx_cnt to a sys_save slot and its value count. The routines
 * share app.selOptSta (first row of the page), selOpt (cursor row), selSubMnu (0 list, 1 confirm
 * dialog, 2 notice), selAsk and genCnt. They persist settings with data_idx_save over sys_save
 * entries 0 to 256.
 */
using System;
using UnityEngine;

public partial class gameSystem
{


	/// <summary>
	/// Indexed by data index, this gives the sys_save slot that holds that option's value. The draw
	/// code treats a negative entry as having no stored value and shows the option's first value
	/// string.
	/// </summary>
	private short[] sys_sav_tbl;

	/// <summary>
	/// Number of values each option cycles through; a confirm press wraps the value to 0 once it
	/// reaches this count minus 1.
	/// </summary>
	private sbyte[] opt_idx_cnt;

	/// <summary>
	/// X position of each option's label; the value text is drawn at a fixed offset to the right of
	/// it.
	/// </summary>
	private short[] opt_pos_x;

	/// <summary>
	/// Maps a row number to a data index. Its length sets the number of rows and so the number of
	/// pages.
	/// </summary>
	private sbyte[] opt_dat_idx;

	/// <summary>
	/// Labels indexed by data index, used when gameSystem.japan is set; e_opt_idx_str is used
	/// otherwise.
	/// </summary>
	public string[] opt_idx_str;

	/// <summary>
	/// Descriptions, two lines per data index, stored at positions 2*i and 2*i+1.
	/// </summary>
	private string[] opt_setumei_tbl;

	public string[] e_opt_idx_str;

	private string[] e_opt_setumei_tbl;

	/// <summary>
	/// Per-frame input handler. It first derives the page layout, then turns touches into act codes
	/// (1 confirm, 2 previous page, 3 next page), then applies those codes together with hardware
	/// keys to sys_save.
	/// </summary>
	private void menu_option_ctrl(gameSystem.GameLib app)
	{
		int idx;
		int work;
		int act = 0;
		int pageItems;
		int lastPageSta;
		int optIdx;
		int itemMax;
		int newVol;
		int touched = 0;
		// Per-row masks for the two slider rows. A row's mask is tested against joyTrg for a tap
		// and against joy for a held drag; only the first two entries are read.
		long[] anaKeys = new long[]
		{
			2251799813685248L,
			4503599627370496L,
			9007199254740992L
		};
		pageItems = 5;
		itemMax = 15;
		// Start row of the last page. Example: 15 rows gives 15/5*5 = 15, which equals the length,
		// so 10; 13 rows gives 10, and that page shows 13%5 = 3 rows.
		lastPageSta = this.opt_dat_idx.Length / 5 * 5;
		if (lastPageSta == this.opt_dat_idx.Length)
		{
			lastPageSta -= 5;
		}
		else if (app.selOptSta >= lastPageSta)
		{
			pageItems = this.opt_dat_idx.Length % 5;
		}
		// When opened from the title, one row is hidden: the last page loses a row and itemMax
		// drops from 15 to 14. The page wrap below uses that reduced itemMax.
		if (app.title_jump == 1)
		{
			if (app.selOptSta >= lastPageSta)
			{
				pageItems--;
			}
			itemMax--;
		}
		// Input is handled only when no menu animation is running, no title exit is pending, and
		// selGrp or title_jump is set.
		if (app.menu_act_time == 0 && app.title_menu_end_flg == 0)
		{
			if (app.selGrp != 0 || app.title_jump != 0)
			{
				if (app.vib_time_cnt == 0)
				{
					// Touches and the first-phase keys are read only while none of the joyCnt bits
					// in 1225 are held.
					if ((app.joyCnt & 1225L) == 0L)
					{
						if (this.touch_mode == 0)
						{
							if (app.selSubMnu == 0)
							{
								if ((app.joyTrg & 2080768L) != 0L)
								{
									// The touched screen key, less 2, is added to the page start
									// to give the row under the finger.
									app.selOpt = app.selOptSta + this.get_sc_key_idx(app.joyTrg & 2080768L) - 2;
									this.snd_req_sub(app, 13, 1);
								}
								else if ((app.joyTrg & 4194304L) != 0L)
								{
									act = 1;
								}
							}
							else if (app.selSubMnu == 1)
							{
								if ((app.joyTrg & 49152L) != 0L)
								{
									// In the dialog, the first tap on a button moves selAsk to it;
									// tapping the already selected button confirms.
									idx = this.get_sc_key_idx(app.joyTrg & 49152L) - 2;
									if (idx != app.selAsk)
									{
										this.snd_req_sub(app, 13, 1);
										app.selAsk = idx;
									}
									else
									{
										act = 1;
									}
								}
							}
							else if ((app.joyTrg & 262144L) != 0L)
							{
								act = 1;
							}
						}
						else if (app.selSubMnu == 0)
						{
							// In touch mode, tapping a slider row only selects it. touched keeps
							// that same frame from also dragging the bar.
							work = app.selOpt;
							for (idx = 0; idx < 2; idx++)
							{
								if ((app.joyTrg & anaKeys[idx]) != 0L)
								{
									if (app.selOpt != idx)
									{
										touched = 1;
										app.selOpt = idx;
										this.snd_req_sub(app, 13, 1);
									}
									break;
								}
							}
							// No slider was tapped. Tapping the selected row confirms it, and
							// tapping another row only moves the cursor there.
							if (idx >= 2)
							{
								if ((app.joyTrg & 2080768L) != 0L)
								{
									work = app.selOptSta + this.get_sc_key_idx(app.joyTrg & 2080768L) - 2;
									if (app.selOpt == work)
									{
										act = 1;
									}
									else
									{
										app.selOpt = work;
										this.snd_req_sub(app, 13, 1);
									}
								}
								else if ((app.joyTrg & 4096L) != 0L)
								{
									act = 2;
								}
								else if ((app.joyTrg & 8192L) != 0L)
								{
									act = 3;
								}
							}
						}
						else if (app.selSubMnu == 1)
						{
							if ((app.joyTrg & 12288L) != 0L)
							{
								app.selAsk = this.get_sc_key_idx(app.joyTrg & 12288L);
								act = 1;
							}
						}
						else if ((app.joyTrg & 262144L) != 0L)
						{
							act = 1;
						}
					}
					// Second phase: apply hardware keys and the act code gathered above.
					if (app.selSubMnu == 0)
					{
						if ((app.joyTrg & 8388608L) != 0L)
						{
							this.snd_req_sub(app, 14, 1);
							// Toggles selEqu between 0 and 1; the draw code uses it to choose
							// between the version line and the build line.
							app.selEqu = (app.selEqu + 1 & 1);
						}
						else if ((app.joyCnt & 9L) != 0L)
						{
							// Vertical movement within the page; genCnt is reset so slider
							// acceleration starts over.
							this.opt_csr_ctrl(app, 5, pageItems);
							app.genCnt = 0;
						}
						else if (app.selOpt < 2 && (app.joyCnt & 192L) != 0L)
						{
							// Holding left or right on a slider row speeds up each frame: genCnt
							// rises by 1 up to 20, and that is the step size. Example: 50 held for
							// three frames gives 49, 47, 44. Values clamp at 0 and 100, and one
							// more press from an end wraps to the other end.
							idx = (int)this.opt_dat_idx[app.selOpt];
							app.genCnt++;
							if (app.genCnt >= 20)
							{
								app.genCnt = 20;
							}
							if ((app.joyCnt & 128L) != 0L)
							{
								if (app.sys_save[(int)this.sys_sav_tbl[idx]] == 0)
								{
									app.sys_save[(int)this.sys_sav_tbl[idx]] = 100;
								}
								else
								{
									app.sys_save[(int)this.sys_sav_tbl[idx]] -= (sbyte)app.genCnt;
									if (app.sys_save[(int)this.sys_sav_tbl[idx]] < 0)
									{
										app.sys_save[(int)this.sys_sav_tbl[idx]] = 0;
									}
								}
							}
							else if (app.sys_save[(int)this.sys_sav_tbl[idx]] == 100)
							{
								app.sys_save[(int)this.sys_sav_tbl[idx]] = 0;
							}
							else
							{
								app.sys_save[(int)this.sys_sav_tbl[idx]] += (sbyte)app.genCnt;
								if (app.sys_save[(int)this.sys_sav_tbl[idx]] > 100)
								{
									app.sys_save[(int)this.sys_sav_tbl[idx]] = 100;
								}
							}
							// The new volume is applied at once so it is heard while adjusting.
							this.snd_vol_chg_idx(idx, (int)app.sys_save[(int)this.sys_sav_tbl[idx]]);
						}
						else if ((app.joyTrg & 128L) != 0L || act == 2)
						{
							this.snd_req_sub(app, 13, 1);
							// Previous page. From the first page it wraps to lastPageSta, moved
							// back one page if that start is at or past itemMax. Example: 16 rows
							// gives lastPageSta 15, and with itemMax 15 it becomes 10.
							app.selOptSta -= 5;
							if (app.selOptSta < 0)
							{
								app.selOptSta = lastPageSta;
								if (app.selOptSta >= itemMax)
								{
									app.selOptSta -= 5;
								}
							}
							app.selOpt = app.selOptSta;
							app.genCnt = 0;
						}
						else if ((app.joyTrg & 64L) != 0L || act == 3)
						{
							this.snd_req_sub(app, 13, 1);
							// Next page; wraps to the first page once the start reaches itemMax.
							app.selOptSta += 5;
							if (app.selOptSta >= itemMax)
							{
								app.selOptSta = 0;
							}
							app.selOpt = app.selOptSta;
							app.genCnt = 0;
						}
						else
						{
							// When the left/right keys are released on a slider row, the
							// acceleration is reset.
							if (app.selOpt < 2 && (app.joy & 192L) == 0L)
							{
								app.genCnt = 0;
							}
							for (idx = 0; idx < 2; idx++)
							{
								if (touched == 0 && app.selOpt == idx)
								{
									if ((app.joy & anaKeys[idx]) != 0L)
									{
										// The bar spans x 413 with width 430, and the touch
										// position is scaled to 0..100 through 65535. Example: 215
										// gives 215*65535/430 = 32767, and 32767*100/65535 = 49.
										work = this.get_analog_item_bar_cur_pos(app, 413, 430, 1, idx + 1);
										newVol = work * 65535 / 430 * 100 / 65535;
										work = (int)app.sys_save[(int)this.sys_sav_tbl[idx]];
										app.sys_save[(int)this.sys_sav_tbl[idx]] = (sbyte)newVol;
										// The volume is applied and flagged only when the value
										// actually changed, so that a preview sound can play on
										// release.
										if (work != (int)app.sys_save[(int)this.sys_sav_tbl[idx]])
										{
											this.snd_vol_chg_idx(idx, newVol);
											app.opt_sound_chg_flg[idx] = 1;
										}
										touched = 1;
									}
									else if (app.opt_sound_chg_flg[idx] != 0)
									{
										if (idx == 1)
										{
											this.snd_req_sub(app, 13, 1);
										}
										else if (idx == 2)
										{
											this.voice_req_trans("voi", 1);
										}
										app.opt_sound_chg_flg[idx] = 0;
									}
								}
							}
							// Rows from 2 up are choice rows, changed by the confirm key (1024) or
							// a touch confirm.
							if (app.selOpt >= 2)
							{
								if ((app.joyTrg & 1024L) != 0L || act != 0)
								{
									// Row 14 is inert while btl_jump is set: it makes no sound and
									// its value does not change. The draw code greys it out.
									if (app.selOpt != 14 || app.btl_jump == 0)
									{
										this.snd_req_sub(app, 14, 1);
									}
									// Row 6 opens the placement screen, and rows 2 and 11 open the
									// yes/no dialog. The other rows step their value.
									if (app.selOpt == 6)
									{
										this.menu_setting_init(app);
									}
									else if (app.selOpt == 2 || app.selOpt == 11)
									{
										app.selSubMnu = 1;
										app.selAsk = 0;
									}
									else if (app.selOpt != 14 || app.btl_jump == 0)
									{
										optIdx = (int)this.opt_dat_idx[app.selOpt];
										if (app.selOpt == 99 && app.sys_save[KEY_DIR_8] != 0)
										{
											app.sys_save[KEY_DIR_8] = 0;
											app.sys_save[(int)this.sys_sav_tbl[optIdx]] = 0;
											app.sys_save[1] = 1;
											this.shared_data._soundFlg = 1;
										}
										// The value steps up and wraps to 0 at opt_idx_cnt minus
										// 1. Example with a count of 3: 0, 1, 2, 0.
										work = (int)app.sys_save[(int)this.sys_sav_tbl[optIdx]];
										if (work < (int)this.opt_idx_cnt[optIdx] - 1)
										{
											work++;
											// Row 7 writes its value before calling vib_time_set:
											// with 3 when the value advanced, with 99 when it
											// wrapped to 0.
											if (app.selOpt == 7)
											{
												app.sys_save[(int)this.sys_sav_tbl[optIdx]] = (sbyte)work;
												this.vib_time_set(app, 3);
											}
										}
										else
										{
											work = 0;
											if (app.selOpt == 7)
											{
												app.sys_save[(int)this.sys_sav_tbl[optIdx]] = (sbyte)work;
												this.vib_time_set(app, 99);
											}
										}
										// Row 5 resets the next position. At value 2 the key is
										// drawn at 120%, and its saved offset is pulled in so the
										// key stays inside x 470 and y 640. Example: keyW 120
										// gives x 456-120 = 336, so 14+336+120 reaches exactly
										// 470.
										if (app.selOpt == 5)
										{
											this.ply_next_pos_init(app);
											if (work == 2)
											{
												int keyW = this.get_sys_image_size(2, 0) * 120 / 100;
												int keyH = this.get_sys_image_size(2, 1) * 120 / 100;
												if (14 + this.shared_data.key_disp_ofs[0].ofsX + keyW > 470)
												{
													this.key_pos_chg(456 - keyW, 9999);
												}
												if (370 + this.shared_data.key_disp_ofs[0].ofsY + keyH > 640)
												{
													this.key_pos_chg(9999, 270 - keyH);
												}
												this.key_pos_save(app, this.shared_data.key_disp_ofs[0].ofsX, this.shared_data.key_disp_ofs[0].ofsY);
											}
											// A nonzero value is mirrored as value minus 1 into
											// the KEY_DIR_30 slot.
											if (work > 0)
											{
												app.sys_save[(int)KEY_DIR_30] = (sbyte)(work - 1);
											}
										}
										else if (app.selOpt == 99)
										{
											app.selSubMnu = 2;
										}
										app.sys_save[(int)this.sys_sav_tbl[optIdx]] = (sbyte)work;
										this.data_idx_save(app, app.sys_save, 0, 0, 256);
									}
								}
							}
						}
					}
					else if (app.selSubMnu == 1)
					{
						// Dialog result. selAsk 0 resets both volume slots to 50 and applies them.
						// For row 11 it also resets a fixed set of slots and entries 200..243 and
						// zeroes the key position, then saves.
						if ((app.joyTrg & 1024L) != 0L || act != 0)
						{
							this.snd_req_sub(app, 14, 1);
							app.selSubMnu = 0;
							if (app.selAsk == 0)
							{
								app.sys_save[2] = 50;
								app.sys_save[26] = 50;
								idx = 0;
								while (idx < 2)
								{
									this.snd_vol_chg_idx(idx, (int)app.sys_save[(int)this.sys_sav_tbl[idx]]);
									idx++;
								}
								if (app.selOpt == 11)
								{
									app.sys_save[3] = 1;
									app.sys_save[18] = 0;
									app.sys_save[28] = 0;
									app.sys_save[30] = 0;
									app.sys_save[45] = 0;
									app.sys_save[22] = 1;
									app.sys_save[44] = 100;
									app.sys_save[46] = 1;
									app.sys_save[42] = 0;
									app.sys_save[29] = 1;
									app.sys_save[51] = 0;
									idx = 200;
									while (idx < 244)
									{
										app.sys_save[idx] = 0;
										idx++;
									}
									this.key_pos_chg(0, 0);
								}
								this.data_idx_save(app, app.sys_save, 0, 0, 256);
							}
						}
						else if ((app.joyCnt & 192L) != 0L)
						{
							this.snd_req_sub(app, 13, 1);
							// Left/right in the dialog flips selAsk between 0 and 1.
							app.selAsk = (app.selAsk + 1 & 1);
						}
					}
					else if ((app.joyTrg & 1024L) != 0L || act != 0)
					{
						this.snd_req_sub(app, 14, 1);
						app.selSubMnu = 0;
					}
				}
				else
				{
					// While vib_time_cnt is nonzero, input is skipped; sysTim counts down and
					// curTim is sysTim modulo 3.
					app.sysTim--;
					app.curTim = app.sysTim % 3;
				}
			}
		}
		// Title-opened exit. Key 256 on the list sets title_menu_end_flg, and the next idle frame
		// restores the game phase and music, reapplies settings and saves. In a sub-window, key
		// 256 only closes it.
		if (app.title_jump != 0 && app.menu_act_time == 0)
		{
			if (app.title_menu_end_flg != 0)
			{
				app.gamPha = app.bk_gamPha;
				this.bgm_req(app, app.bk_bgm);
				app.sftKeyChg = 3;
				app.sftKeyChg2 = 0;
				if (app.title_jump != 0)
				{
					app.sftKeyChg2 = 0;
					app.sftKeyChg2 = 7;
				}
				this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
				this.vib_time_set(app, 99);
				this.txt_spd_chg(app);
				// scr_flg[140] copies the KEY_DIR_13 value so menu_option_ret can later detect a
				// change.
				app.scr_flg[140] = (sbyte)app.sys_save[(int)KEY_DIR_13];
				app.title_jump = 0;
				this.data_idx_save(app, app.sys_save, 0, 0, 256);
				this.analytics_setting(app);
				app.title_menu_end_flg = 0;
			}
			else if (app.selSubMnu == 0 && (app.joyTrg & 256L) != 0L)
			{
				this.snd_req_sub(app, 15, 1);
				app.title_menu_end_flg = 1;
				app.sftKeyChg = 0;
			}
			else if (app.selSubMnu != 0 && (app.joyTrg & 256L) != 0L)
			{
				this.snd_req_sub(app, 15, 1);
				app.selSubMnu = 0;
			}
		}
	}

	/// <summary>
	/// Paints the options page. It recomputes pageItems and itemMax exactly as menu_option_ctrl
	/// does, so the two must stay in step or the rows drawn and the rows navigable will differ.
	/// </summary>
	private void menu_option_draw(gameSystem.GameLib app)
	{
		this.snd_on_off_chk(app);
		int row;
		int work;
		int posX;
		int pageItems = 5;
		int posY;
		int keyW;
		int itemMax = 15;
		int datIdx;
		int lastPageSta;
		lastPageSta = this.opt_dat_idx.Length / 5 * 5;
		if (lastPageSta == this.opt_dat_idx.Length)
		{
			lastPageSta -= 5;
		}
		else if (app.selOptSta >= lastPageSta)
		{
			pageItems = this.opt_dat_idx.Length % 5;
		}
		if (app.title_jump == 1)
		{
			if (app.selOptSta >= lastPageSta)
			{
				pageItems--;
			}
			itemMax--;
		}
		this.__setColor(app, 6950912);
		this.setHutiColor(app, 0);
		// Page indicator: current page is selOptSta/5+1, and the total is itemMax rounded up to
		// whole pages (15 or 14 both give 3).
		this.draw_kazu(app, app.selOptSta / 5 + 1, 1, 900, 30);
		this.draw_ptn_sub(app, 153, 914, 30, 46, 46, 0);
		this.draw_kazu(app, (itemMax + 5 - 1) / 5, 1, 928, 30);
		this.window_draw3(app, 0, 116, 960, 72, 8);
		this.__setColor(app, 16777215);
		work = 0;
		while (work < 2)
		{
			if (gameSystem.japan)
			{
				// Two description lines for the selected row, drawn at y 123 and 153.
				this.drawStringCenter(this.opt_setumei_tbl[((int)this.opt_dat_idx[app.selOpt] << 1) + work], 480, 123 + work * 30);
			}
			else
			{
				this.drawStringCenter(this.e_opt_setumei_tbl[((int)this.opt_dat_idx[app.selOpt] << 1) + work], 480, 123 + work * 30);
			}
			work++;
		}
		this.bgm_req(app, app.bk_bgm);
		row = 0;
		// Row layout: options 0 and 1 (sliders) sit at y 196+85*row, options 2 to 4 at
		// 376+85*(row-2), and later options at 206+85*row.
		while (row < pageItems)
		{
			int optNo = app.selOptSta + row;
			int datNo = (int)this.opt_dat_idx[optNo];
			work = 3;
			if (app.selOpt == optNo && (app.selGrp != 0 || app.title_jump != 0))
			{
				work = 0;
			}
			// Frame colour for choice rows, changed when the row is selected.
			int winCol = 32;
			if (this.touch_mode == 0)
			{
				if (app.selOpt != optNo)
				{
					if (app.selSubMnu == 0)
					{
						// Without touch mode, unselected rows get full-width touch areas; the
						// selected row gets its slider or value-window area.
						if (optNo < 1)
						{
							this.sys_key_req(14 + row, -this.screen_ofx, 196 + row * 85, this.screen_width, 64, 1, 2);
						}
						else
						{
							this.sys_key_req(14 + row, -this.screen_ofx, 376 + (row - 2) * 85, this.screen_width, 64, 1, 2);
						}
					}
				}
				else
				{
					if (app.selSubMnu == 0)
					{
						if (optNo == 0)
						{
							this.sys_key_req(51, 333, 207, 602, 42, 1, 2);
						}
						else if (optNo == 1)
						{
							this.sys_key_req(52, 333, 292, 602, 42, 1, 2);
						}
						else
						{
							winCol = 16448;
							this.sys_key_req(22, 383, 376 + (row - 2) * 85, 504, 64, 1, 2);
						}
					}
					// Highlight strength in percent, pulsed by icade_col_par_get when the
					// KEY_DIR_19 slot is set. The colour has red 255 and green and blue 128, each
					// scaled by work, with top byte 0x7F. Example: work 50 gives 127, 64, 64.
					work = 100;
					if (app.sys_save[(int)KEY_DIR_19] != 0)
					{
						work = this.icade_col_par_get();
					}
					if (optNo <= 1)
					{
						this.fillRectRGB(0, 196 + row * 85, 960, 64, (((255 * work / 100 & 255) | (128 * work / 100 & 255) << 8) | (128 * work / 100 & 255) << 16) | 2130706432, 0, 1);
					}
					else
					{
						this.fillRectRGB(0, 376 + (row - 2) * 85, 960, 64, (((255 * work / 100 & 255) | (128 * work / 100 & 255) << 8) | (128 * work / 100 & 255) << 16) | 2130706432, 0, 1);
					}
				}
			}
			else
			{
				// In touch mode, touch areas shrink to the value region on the selected row; the
				// selected row also gets the highlight.
				if (app.selSubMnu == 0)
				{
					if (optNo == 0)
					{
						if (app.selOpt == optNo)
						{
							this.sys_key_req(51, 363, 207, 532, 42, 1, 2);
						}
						else
						{
							this.sys_key_req(51, 0, 207, 960, 42, 1, 2);
						}
					}
					else if (optNo == 1)
					{
						if (app.selOpt == optNo)
						{
							this.sys_key_req(52, 363, 292, 532, 42, 1, 2);
						}
						else
						{
							this.sys_key_req(52, 0, 292, 960, 42, 1, 2);
						}
					}
					else
					{
						posX = 0;
						keyW = 960;
						if (app.selOpt == optNo)
						{
							posX = 413;
							keyW = 434;
						}
						if (optNo <= 4)
						{
							this.sys_key_req(14 + row, posX, 376 + (row - 2) * 85, keyW, 64, 1, 2);
						}
						else
						{
							this.sys_key_req(14 + row, posX, 206 + row * 85, keyW, 64, 1, 2);
						}
					}
				}
				if (app.selOpt == optNo)
				{
					winCol = 16448;
					work = 100;
					if (app.selSubMnu == 0)
					{
						work = this.icade_col_par_get();
					}
					else
					{
						// Inside a dialog or notice the selected frame uses a different colour and
						// an unpulsed highlight.
						winCol = 64;
					}
					if (optNo <= 1)
					{
						this.fillRectRGB(0, 196 + row * 85, 960, 64, (((255 * work / 100 & 255) | (128 * work / 100 & 255) << 8) | (128 * work / 100 & 255) << 16) | 2130706432, 0, 1);
					}
					else if (optNo <= 4)
					{
						this.fillRectRGB(0, 376 + (row - 2) * 85, 960, 64, (((255 * work / 100 & 255) | (128 * work / 100 & 255) << 8) | (128 * work / 100 & 255) << 16) | 2130706432, 0, 1);
					}
					else
					{
						this.fillRectRGB(0, 206 + row * 85, 960, 64, (((255 * work / 100 & 255) | (128 * work / 100 & 255) << 8) | (128 * work / 100 & 255) << 16) | 2130706432, 0, 1);
					}
				}
			}
			this.__setColor(app, 16777215);
			this.setHutiColor(app, 0);
			work = 4;
			// Option 14 is greyed while btl_jump is set, matching the ctrl code that ignores it.
			if (optNo == 14 && app.btl_jump != 0)
			{
				this.__setColor(app, 9737364);
			}
			if (optNo <= 1)
			{
				if (gameSystem.japan)
				{
					this.drawString_sub(app, this.opt_idx_str[datNo], (int)this.opt_pos_x[datNo], 213 + 85 * row, work);
				}
				else
				{
					this.drawString_sub(app, this.e_opt_idx_str[datNo], (int)this.opt_pos_x[datNo], 213 + 85 * row, work);
				}
			}
			else if (optNo <= 4)
			{
				this.window_draw3(app, 413, 376 + (row - 2) * 85, 434, 64, winCol);
				if (gameSystem.japan)
				{
					this.drawString_sub(app, this.opt_idx_str[datNo], (int)this.opt_pos_x[datNo], 393 + 85 * (row - 2), work);
				}
				else
				{
					this.drawString_sub(app, this.e_opt_idx_str[datNo], (int)this.opt_pos_x[datNo], 393 + 85 * (row - 2), work);
				}
			}
			else
			{
				this.window_draw3(app, 413, 206 + row * 85, 434, 64, winCol);
				if (gameSystem.japan)
				{
					this.drawString_sub(app, this.opt_idx_str[datNo], (int)this.opt_pos_x[datNo], 223 + 85 * row, work);
				}
				else
				{
					this.drawString_sub(app, this.e_opt_idx_str[datNo], (int)this.opt_pos_x[datNo], 223 + 85 * row, work);
				}
			}
			// Value-text style: flag 4 and yellow are added for the selected row when the
			// KEY_DIR_19 slot is set.
			work = 1;
			if (app.selOpt == optNo)
			{
				if (app.selGrp != 0 || app.title_jump != 0)
				{
					if (app.sys_save[(int)KEY_DIR_19] != 0)
					{
						work |= 4;
						this.__setColor(app, 16776960);
						this.setHutiColor(app, 0);
					}
				}
			}
			else
			{
				this.__setColor(app, 16777215);
			}
			if (optNo == 14 && app.btl_jump != 0)
			{
				this.__setColor(app, 9737364);
			}
			// Choice rows show the string for their current value, taken from opt_dat_str[datNo]
			// at the value read through sys_sav_tbl. Slider rows (datNo 0 and 1) instead get
			// gauges below.
			if (optNo > 4)
			{
				posX = (int)this.opt_pos_x[datNo] + 339 + 251 - 70 - 40 + 35;
				posY = 225 + 85 * row;
				datIdx = 0;
				if (this.sys_sav_tbl[datNo] >= 0)
				{
					datIdx = (int)app.sys_save[(int)this.sys_sav_tbl[datNo]];
				}
				if (gameSystem.japan)
				{
					this.drawString_sub(app, gameSystem.opt_dat_str[datNo][datIdx], posX, posY, work);
				}
				else
				{
					this.drawString_sub(app, gameSystem.e_opt_dat_str[datNo][datIdx], posX, posY, work);
				}
			}
			else if (datNo > 1)
			{
				posX = (int)this.opt_pos_x[datNo] + 339 + 251 - 70 - 40 + 35;
				posY = 395 + 85 * (row - 2);
				datIdx = 0;
				if (this.sys_sav_tbl[datNo] >= 0)
				{
					datIdx = (int)app.sys_save[(int)this.sys_sav_tbl[datNo]];
				}
				if (gameSystem.japan)
				{
					this.drawString_sub(app, gameSystem.opt_dat_str[datNo][datIdx], posX, posY, work);
				}
				else
				{
					this.drawString_sub(app, gameSystem.e_opt_dat_str[datNo][datIdx], posX, posY, work);
				}
			}
			row++;
		}
		// Volume gauges for sys_save slots 2 and 26 appear only on the first page, where the
		// slider rows live.
		if (app.selOptSta == 0)
		{
			this.vol_gage_draw(app, (int)app.sys_save[2], 100, 413, 207, 432);
			this.vol_gage_draw(app, (int)app.sys_save[26], 100, 413, 292, 432);
		}
		this.__setColor(app, 16777215);
		this.setHutiColor(app, 0);
		string text = string.Empty;
		if (this.shared_data.crack_flg != 0)
		{
			text += "a";
		}
		// selEqu chooses between the version line and the build line, and widens touch key 11 to
		// fit the longer text.
		if (app.selEqu == 0)
		{
			this.drawString_sub(app, this.ver_str + text, 10 - this.disp_size_ofs, 600, 4);
			this.sys_key_req(11, 10 - this.disp_size_ofs - 10, 585, 150, 46, 1, 2);
		}
		else
		{
			this.drawString_sub(app, "Build:2014/11/26 15:38", 10 - this.disp_size_ofs, 600, 4);
			this.sys_key_req(11, 10 - this.disp_size_ofs - 10, 585, 306, 46, 1, 2);
		}
		// Page arrows on both edges. Their touch keys 12 and 13 are registered only when no dialog
		// is open.
		this.draw_ptn(app, 281, 0 - this.disp_size_ofs, 338);
		this.draw_ptn(app, 282, 874 + this.disp_size_ofs, 338);
		if (app.selSubMnu != 0)
		{
			if (app.selSubMnu == 1)
			{
				this.window_draw3(app, 80, 160, 800, 240, 8);
				this.setFont(0, 26);
				this.__setColor(app, 16777215);
				if (app.selOpt == 2)
				{
					if (gameSystem.japan)
					{
						this.drawStringCenter("音量を初期値に戻しますか？", 480, 188);
					}
					else
					{
						this.drawStringCenter("Return to default sound settings?", 480, 188);
					}
				}
				else if (gameSystem.japan)
				{
					this.drawStringCenter("全設定を初期値に戻しますか？", 480, 188);
				}
				else
				{
					this.drawStringCenter("Return all settings to default?", 480, 188);
				}
				row = 0;
				while (row < 2)
				{
					work = 100;
					if (row == app.selAsk && app.sys_save[(int)KEY_DIR_19] != 0)
					{
						work = this.icade_col_par_get();
					}
					// Two dialog buttons: selAsk 0 is drawn on the right (x 580) and selAsk 1 on
					// the left (x 280).
					this.draw_menu_icon_button(app, 283 + row, 280 + (1 - row) * 300, 260, 100, 12 + row, 100, work, 0, 0, 0, 0);
					row++;
				}
			}
			else
			{
				this.window_draw3(app, 80, 160, 800, 240, 8);
				// The notice registers key 18 over the whole screen, so any touch dismisses it.
				this.sys_key_req(18, -this.screen_ofx, -this.screen_ofy, this.screen_width, this.screen_height, 1, 2);
				this.__setColor(app, 16777215);
				if (gameSystem.japan)
				{
					this.drawStringCenter("言語設定の変更は、次回起動時に反映されます。", 480, 201);
				}
				else
				{
					this.drawStringCenter("Language settings will be reflected after restarting.", 480, 201);
				}
			}
		}
		else
		{
			row = this.get_ptn_width(app, 281);
			work = this.get_ptn_height(app, 281);
			this.sys_key_req(12, 0 - this.disp_size_ofs, 338, row, work, 1, 2);
			this.sys_key_req(13, 874 + this.disp_size_ofs, 338, row, work, 1, 2);
		}
	}

	/// <summary>
	/// Back action. With a dialog open it only closes the dialog. Otherwise it saves and reapplies
	/// settings and reports a changed KEY_DIR_13 value through analytics. It then resets the menu
	/// selection state and kills this menu.
	/// </summary>
	private void menu_option_ret(gameSystem.GameLib app)
	{
		if (app.selSubMnu == 0)
		{
			this.data_idx_save(app, app.sys_save, 0, 0, 256);
			this.analytics_setting(app);
			this.vib_time_set(app, 99);
			this.txt_spd_chg(app);
			if (app.scr_flg[140] != (int)app.sys_save[(int)KEY_DIR_13])
			{
				int questNum = this.get_story_quest_num(app);
				this.analytics_gameLV_change(app, (int)(app.sys_save[(int)KEY_DIR_13] & 255), questNum, 1);
			}
			app.scr_flg[140] = (sbyte)app.sys_save[(int)KEY_DIR_13];
			app.chrMakChk = true;
			this.sel_ctrl_sub_init(app, 1, app.selSys, 5, 1, 1);
			app.sub_cock_draw_cancel_flg = 0;
			if (gameSystem.japan)
			{
				app.menu_title = "SYSTEM";
			}
			else
			{
				app.menu_title = "System";
			}
			app.selGrp = 0;
			app.selOpt = 0;
			app.genCnt = 0;
			app.selEqu = 0;
			this.kill_menu();
		}
		else
		{
			app.selSubMnu = 0;
		}
	}

	/// <summary>
	/// Opens the placement screen. selEqu and genCnt are reused as the x and y offsets of the key
	/// being placed, and selAsk as the focused button (0..2). From the title it only sets
	/// sub_menu_flg; otherwise it pushes the setting ctrl, draw and ret delegates.
	/// </summary>
	private void menu_setting_init(gameSystem.GameLib app)
	{
		app.selAsk = 0;
		app.genFlg = 0;
		app.selEqu = (int)this.shared_data.key_disp_ofs[0].ofsX;
		app.genCnt = (int)this.shared_data.key_disp_ofs[0].ofsY;
		if (gameSystem.japan)
		{
			app.menu_title = "位置設定";
		}
		else
		{
			app.menu_title = "Placement";
		}
		if (app.title_jump != 0)
		{
			app.sub_menu_flg = 1;
		}
		else
		{
			this.add_menu(new gameSystem.Delegate(this.menu_setting_ctrl), new gameSystem.Delegate(this.menu_setting_draw), new gameSystem.Delegate(this.menu_setting_ret));
		}
	}

	/// <summary>
	/// Placement input. Tapping a button selects it, or confirms it at once in touch mode or when
	/// it is already selected. Dragging moves the key, and the vertical keys cycle the focus.
	/// </summary>
	private void menu_setting_ctrl(gameSystem.GameLib app)
	{
		int keyIdx;
		int keyW;
		int keyH;
		int decide = 0;
		int baseX = 14;
		int baseY = 370;
		if (app.menu_act_time == 0 && app.title_menu_end_flg == 0)
		{
			if (app.selGrp != 0 || app.title_jump != 0)
			{
				if ((app.joyCnt & 1225L) == 0L && (app.joyTrg & 28672L) != 0L)
				{
					keyIdx = this.get_sc_key_idx(app.joyTrg & 28672L);
					if (keyIdx != app.selAsk)
					{
						app.selAsk = keyIdx;
						if (this.touch_mode == 0)
						{
							this.snd_req_sub(app, 13, 1);
						}
						else
						{
							decide = 1;
						}
					}
					else
					{
						decide = 1;
					}
				}
				// The key follows the drag centred on the finger, relative to base (14,370), and
				// is kept inside x 0..470 and y 128..640. Example: keyW 100 caps selEqu at
				// 470-14-100 = 356.
				if ((app.joy & 2251799813685248L) != 0L)
				{
					keyW = this.get_sys_image_size(2, 0);
					keyH = this.get_sys_image_size(2, 1);
					if (app.sys_save[(int)KEY_DIR_16] == 2 || app.sys_save[(int)KEY_DIR_30] == 1)
					{
						keyW = keyW * 120 / 100;
						keyH = keyH * 120 / 100;
					}
					app.selEqu = (int)(this.shared_data.analog_gage_x_w[1] - keyW / 2 - baseX - this.screen_ofx + this.disp_size_ofs);
					app.genCnt = (int)(this.shared_data.analog_gage_y_w[1] - keyH / 2 - baseY);
					if (baseX + app.selEqu < 0)
					{
						app.selEqu = 0 - baseX;
					}
					else if (baseX + app.selEqu + keyW > 470)
					{
						app.selEqu = 470 - baseX - keyW;
					}
					if (baseY + app.genCnt < 128)
					{
						app.genCnt = 128 - baseY;
					}
					else if (baseY + app.genCnt + keyH > 640)
					{
						app.genCnt = 640 - baseY - keyH;
					}
				}
				else if ((app.joyTrg & 1024L) != 0L || decide == 1)
				{
					this.snd_req_sub(app, 14, 1);
					// Button 0 applies: from the title it writes the offsets directly; otherwise
					// menu_setting_ret handles it.
					if (app.selAsk == 0)
					{
						app.genFlg = 1;
						if (app.title_jump != 0)
						{
							app.genFlg = 0;
							app.sub_menu_flg = 0;
							this.key_pos_chg(app.selEqu, app.genCnt);
							this.key_pos_save(app, app.selEqu, app.genCnt);
						}
						else
						{
							this.menu_setting_ret(app);
						}
					}
					else if (app.selAsk == 1)
					{
						// Button 1 resets the offsets to 0, or for the enlarged key sets y so that
						// its bottom edge sits at 640.
						app.selEqu = 0;
						app.genCnt = 0;
						if (app.sys_save[(int)KEY_DIR_16] == 2 || app.sys_save[(int)KEY_DIR_30] == 1)
						{
							app.genCnt = 640 - (370 + this.get_sys_image_size(2, 1) * 120 / 100);
						}
					}
					else
					{
						// Button 2 steps the KEY_DIR_SC_UP value by 10 and wraps above 100 back to
						// 10: 90, 100, 10.
						app.sys_save[(int)KEY_DIR_SC_UP] += 10;
						if (app.sys_save[(int)KEY_DIR_SC_UP] > 100)
						{
							app.sys_save[(int)KEY_DIR_SC_UP] = 10;
						}
						this.data_idx_save(app, app.sys_save, 0, 0, 256);
					}
				}
				else if ((app.joyCnt & 9L) != 0L)
				{
					this.snd_req_sub(app, 13, 1);
					// Bit 8 moves the focus forward and bit 1 moves it back, wrapping within 0..2.
					if ((app.joyCnt & 8L) != 0L)
					{
						app.selAsk++;
						if (app.selAsk > 2)
						{
							app.selAsk = 0;
						}
					}
					else
					{
						app.selAsk--;
						if (app.selAsk < 0)
						{
							app.selAsk = 2;
						}
					}
				}
			}
		}
		// From the title, a pending exit resets the placement state and runs menu_option_ctrl,
		// which performs the exit.
		if (app.title_jump != 0 && app.menu_act_time == 0)
		{
			if (app.title_menu_end_flg != 0)
			{
				app.sub_menu_flg = 0;
				app.genFlg = 0;
				app.genCnt = 0;
				this.menu_option_ctrl(app);
			}
			else if ((app.joyTrg & 256L) != 0L)
			{
				if ((app.joyTrg & 256L) == 0L)
				{
					this.snd_req_sub(app, 15, 1);
					app.title_menu_end_flg = 1;
				}
				else
				{
					// Key 256 drops placement without saving and returns to the option list.
					this.snd_req_sub(app, 15, 1);
					app.genFlg = 0;
					app.genCnt = 0;
					app.selEqu = 0;
					app.sub_menu_flg = 0;
					if (gameSystem.japan)
					{
						app.menu_title = "OPTION";
					}
					else
					{
						app.menu_title = "Option";
					}
				}
			}
		}
	}
}
