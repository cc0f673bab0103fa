/*
 * Loads a map's images, scripts, scroll views and tables over several frames, and downloads
 * numbered data files with their hash files, publishing progress in data_download_progress_add and
 * results in data_download_end_flg (1 success, 2 network or length failure, 3 file write failure).
 * The download coroutines and the two write helpers share that flag: each write sets it, and the
 * caller reads it right after the call. The file also loads and frees map-screen images in stages,
 * packs flag bytes into shorts and back, draws an iCade settings screen, and draws 60-pixel map
 * tiles from a tile sheet.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using System;

public partial class gameSystem {
	/// <summary>
	/// Rebuilds map state for the field in scr_hensu[299] and the place in scr_hensu[300]. It
	/// yields one frame after each heavy step, forcing a collection and unloading unused assets
	/// before each yield.
	/// </summary>
	public IEnumerator coroutine_map_res_read(GameLib app) {
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		
		// Only phase 1 touches map images; with coroutine_pha at any other value the image work is
		// skipped and execution goes straight to phase 2.
		if(coroutine_pha == 1) {
			// Images and the enemy table are reloaded only when field or place differs from the
			// cached fldNum/plaNum; otherwise only a pending font reset signalled by
			// map_op_del_flg is carried out.
			if(app.fldNum!=app.scr_hensu[299] ||	app.plaNum!=app.scr_hensu[300]) {
				if(app.scr_hensu[299]==0) {
					// Tile counts round up to whole 60-pixel cells, e.g. width 960 gives
					// (960+59)/60 = 16 columns and width 1000 gives 17; field 0 and other fields
					// differ only in mini-map size.
					app.map_put_size_x = (short)((screen_width+59)/60);
					app.map_put_size_y = (short)((screen_height+59)/60);
					app.map_cel_size = 60;
					app.map_cel_line_x = (short)((screen_width+59)/60);
					app.mini_map_put_size_x = KEY_DIR_12;
					app.mini_map_put_size_y = KEY_DIR_12;
				} else {
					app.map_put_size_x = (short)((screen_width+59)/60);
					app.map_put_size_y = (short)((screen_height+59)/60);
					app.map_cel_size = 60;
					app.map_cel_line_x = (short)((screen_width+59)/60);
					app.mini_map_put_size_x = KEY_DIR_SHARP;
					app.mini_map_put_size_y = KEY_DIR_SHARP;
				}
				mov_yuka_chk_init(app);
				app.enco_chk_flg = 0;
				gctrl_map_png_set(app, app.scr_hensu[299], app.scr_hensu[300]);
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();
				Resources.UnloadUnusedAssets();
				yield return 0;
				map_emy_tbl_get(app, app.scr_hensu[299], app.scr_hensu[300]);
				// The cached numbers are updated only after images and the enemy table are loaded,
				// so the next call treats this map as current.
				app.fldNum = (sbyte)app.scr_hensu[299];
				app.plaNum = (sbyte)app.scr_hensu[300];
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				System.GC.Collect();
				Resources.UnloadUnusedAssets();
				yield return 0;
				if(app.scr_hensu[299]==0) {
					char_font_set(app, KEY_DIR_20);
				} else {
					char_font_set(app, USER_KEY_BUTTON_MAX);
				}
				app.map_op_del_flg = false;
				} else {
					if(app.map_op_del_flg) {
						if(app.scr_hensu[299]==0) {
							char_font_set(app, KEY_DIR_20);
						} else {
							char_font_set(app, USER_KEY_BUTTON_MAX);
						}
						app.map_op_del_flg = false;
					}
				}
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;
			image_ptn_set_name_png(app, "set", 0, null, -1, 2, KEY_ALL_WORK_IDX);
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;
			image_ptn_set_name_png(app, "set1", KEY_DIR_0, null, -1, KEY_DIR_8, KEY_ALL_WORK_IDX);
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;
			map_chr_img_set2(app, app.scr_hensu[299]);
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return 0;
		}
        
		coroutine_pha = 2;
		// mapNum packs field and place as (field << 2) + place, e.g. field 2, place 1 gives 9;
		// OldmapNum copies it below.
		app.mapNum = (app.scr_hensu[299] << 2) + app.scr_hensu[300];
		gctrl_gchr_init(app); // global chr load
		gchr_init(app); // chr load
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		// Script data is the common script 000 followed by the field's script numbered field+1,
		// with prefix mstr or emstr chosen by japan; e.g. field 0 reads mstr_000 then mstr_001.
		string buff = string.Format("{0}_{1:D3}", japan ? "mstr" : "emstr", 0);
		int scr_size = file_read(buff, app.scr_data, 0, app.scr_data.Length);
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		buff = string.Format("{0}_{1:D3}", japan ? "mstr" : "emstr", (app.scr_hensu[299]+1));
		// The second read starts at the byte count returned by the first, so both scripts sit back
		// to back in scr_data before scr_init receives the combined length.
		scr_size += file_read(buff, app.scr_data, scr_size, app.scr_data.Length);
		scr_init(app, 0, scr_size);
		app.scr_hensu[0] = 3; // start scene
		effect_work_init();
		app.air_ship_ofy = 0;
		app.air_ship_addy = 0;
		// scr_flg[62] is consumed here and cleared once handled; only field 0 acts on it.
		if(app.scr_flg[62]!=0 && app.scr_hensu[299]==0) { // airship message
			app.air_ship_ofy = 96;
			app.scr_flg[62] = 0;
			app.scr_flg[KEY_DIR_25] = (sbyte)airship_typ_get(app);
			app.scr_flg[58] = 0;
			if(app.scr_flg[KEY_DIR_ANA_ALL4]==3) { // outside encounter next
				efe_set(app, 11, 4, 480, 320, 0);
				app.scr_flg[KEY_DIR_ANA_ALL4] = (sbyte)(0);
			}
		}
		// On continue, the airship offset is restored when scr_flg[KEY_DIR_25] is 2, and a nonzero
		// scr_flg[60] sets map_name_cancel; scr_flg[60] is cleared further down after being copied
		// into scr_flg[59].
		if(app.continue_flg!=0) {
			if(app.scr_flg[KEY_DIR_25]==2) {
				app.air_ship_ofy = 96;
				app.image_ptn[96] = KEY_DIR_16;
			}
			if(app.scr_flg[60]!=0) {
				app.map_name_cancel = 1;
			}
		}
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		map_bgm_req_set(app); // BGM reservation
		// A fresh entry zeroes KEY_DIR_8 entries from scr_hensu[100], but with
		// niku_reset_cancel_flg set the first two are kept; that flag is cleared near the end, so
		// it affects one load only.
		if(app.continue_flg == 0) {
			for(int i=0;i<KEY_DIR_8;i++) {
				if(app.niku_reset_cancel_flg!=0) {
					if(i < 2) continue;
				}
				app.scr_hensu[100+i] = 0;
			}
			app.encounter_init_flg = 1;
			app.scr_hensu[763] = (short)(0);
			sp_chr_init(app);
		} else {
			// On continue, scr_hensu[310] gets srnd(app) % 4 + 1 only when it is zero,
			// scr_hensu[1094] is zero and scr_hensu[1106] lies in 0..3.
			if(app.scr_hensu[310]==0 && app.scr_hensu[1094]==0 && app.scr_hensu[1106] >= 0 && app.scr_hensu[1106]+1 < 5) {
				app.scr_hensu[310] = (short)(srnd(app) % 4 + 1);
			}
		}
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		app.scr_hensu[261] = 0;
		app.mnuFlg = 0;
		app.selMnu = 0;
		app.map_rewrite_flg = 1;
		app.joy_wait = 8;
		app.map_effect_mode = 0;
		app.null_parts_map_num = (short)(app.scr_hensu[299]);
		int idx = app.scr_hensu[300];
		app.OldmapNum = app.mapNum;
		// idx keeps only the place bits selected by KEY_DIR_3 and is the place index passed to
		// every table lookup below.
		idx &= KEY_DIR_3;
		
		gctrl_map_ptn_tbl_get(app, /*map_no*/app.scr_hensu[299], idx);
		map_ex_ptn_tbl_get(app, /*map_no*/app.scr_hensu[299], idx);
		app.scr_min_x = app.scr_min_y = 0;
		// Scroll limits cover the whole map in pixels at 60 per cell, e.g. a 40x30 map gives
		// 2400x1800.
		app.scr_max_x = app.map_size_x * 60;
		app.scr_max_y = app.map_size_y * 60;
		
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		
		// With scr_hensu[290] zero, one scroll view spans the screen; otherwise two views each
		// take half the width, the second starting at screen_width/2, with column counts halved
		// rounding up (16 gives 8, 17 gives 9). Every view gets the same stop limits.
		if(app.scr_hensu[290]==0) {
			gctrl_v2_scr_data_set(app, 0, app.scr_hensu[1435], 0, 0,
				(short)((screen_width+59)/60), (short)((screen_height+59)/60), screen_width, screen_height);
			gctrl_v2_scr_stop_set(app, 0, (int)(app.scr_min_x), (int)(app.scr_min_y), (int)(app.scr_max_x), (int)(app.scr_max_y));
		} else {
			v2_scr_cnt_set(app, 1);
			gctrl_v2_scr_data_set(app, 0, 0, 0, 0, (short)(((screen_width+59)/60 + 1)/2), (short)((screen_height+59)/60), screen_width/2, screen_height);
			gctrl_v2_scr_stop_set(app, 0, (int)(app.scr_min_x), (int)(app.scr_min_y), (int)(app.scr_max_x), (int)(app.scr_max_y));
			gctrl_v2_scr_data_set(app, 1, 1, screen_width/2, 0, (short)(((screen_width+59)/60 + 1)/2), (short)((screen_height+59)/60), screen_width/2, screen_height);
			gctrl_v2_scr_stop_set(app, 1, (int)(app.scr_min_x), (int)(app.scr_min_y), (int)(app.scr_max_x), (int)(app.scr_max_y));
		}
		gctrl_v2_scr_push(app, 0);
		gctrl_map_height_get(app, /*map_no*/app.scr_hensu[299], idx);
		
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		
		gctrl_map_stop_get(app, /*map_no*/app.scr_hensu[299], idx);
		gctrl_map_worp_get(app, /*map_no*/app.scr_hensu[299], idx);
		app.map_scroll_hosei_flg = 1;
		// scr_flg[60] becomes scr_flg[59]: 0 stays 0, 1 stays 1, any other nonzero value becomes
		// 3, and scr_flg[60] is then cleared.
		if(app.scr_flg[60]==0) {
			app.scr_flg[59] = 0;
		} else {
			if(app.scr_flg[60]==1) {
				app.scr_flg[59] = 1;
			} else {
				app.scr_flg[59] = 3;
			}
			app.scr_flg[60] = 0;
		}
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return 0;
		
		app.scr_btl_field = (sbyte)(-1);
		
		map_name_chk(app, app.scr_hensu[260]);
		// A value of 2 or more triggers effect 11 and is cleared; the airship branch above already
		// handled the value 3 case for field 0.
		if (app.scr_flg[KEY_DIR_ANA_ALL4] >= 2) {
			efe_set(app, 11, 4, 480, 320, 0);
			app.scr_flg[KEY_DIR_ANA_ALL4] = (sbyte)(0);
		}
		// A first entry of 9999 in map_escape_tbl leaves scr_hensu[268] unchanged; any other value
		// clears it.
		if(map_escape_tbl[app.scr_hensu[260]][0] != 9999) {
			app.scr_hensu[268] = 0;// escape disable off
		}
		app.niku_reset_cancel_flg = 0;
		btl_wait_jyoken_reset(app);
		btl_eve_work_init(app);
		cock_half_wait_init(app);
		map_top_obj_init(app);
		// Resetting coroutine_pha to 0 marks the load as finished; it was 2 from the end of the
		// image phase until here.
		coroutine_pha = 0;
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		if(app.scr_hensu[1094]<0) app.scr_hensu[1094] = 0;
	}
	
	/// <summary>
	/// Downloads two files for entry data_download_tbl[data_download_idx]: the _hs.bin hash file
	/// first, then the data file, whose extension comes from download_file_ext_tbl, but only if the
	/// hash write set the flag to 1. Remote names start with dl_fname and local names with data,
	/// followed by a two-digit number, e.g. 3 gives data03_hs.bin. Files go to sdcard_path when
	/// storage_mode is 1, else to mem_path.
	/// </summary>
	public IEnumerator coroutine_data_download(GameLib app) {
		string url = "https://downloads.example/apk_files/APP_ID/";
		string path;
		if (storage_mode == 1) {
			path = sdcard_path;
		} else {
			path = mem_path;
		}
		string fname = string.Format("{0}{1, 2:d2}_hs.bin", dl_fname, data_download_tbl[data_download_idx]);
		string local_fname = string.Format("{0}{1, 2:d2}_hs.bin", "data", data_download_tbl[data_download_idx]);
		WWW www = new WWW(url + fname);
		yield return www;
		if(www.error == null) {
			down_file_write(path + local_fname, www.bytes);
			if (data_download_end_flg == 1) {
				data_download_end_flg = 0;
				fname = string.Format("{0}{1, 2:d2}.{2}", dl_fname, data_download_tbl[data_download_idx], download_file_ext_tbl[data_download_tbl[data_download_idx]]);
				local_fname = string.Format("{0}{1, 2:d2}.{2}", "data", data_download_tbl[data_download_idx], download_file_ext_tbl[data_download_tbl[data_download_idx]]);
				www = new WWW(url + fname);
				while(!www.isDone) {
					if (www.error == null) {
						data_download_progress_add = (short)(www.progress * 100f);
					}
					yield return 0;
				}
				if (www.error == null) {
					data_download_progress_add = (short)(www.progress * 100f);
				}
				yield return www;
				if (www.error == null) {
					data_download_progress_add = 100;
					yield return 0;
					down_file_write(path + local_fname, www.bytes);
				} else {
					data_download_end_flg = 2;
					data_download_progress_add = 0;
				}
			} else {
				// 3 here means the hash file write failed, so the data file is never requested.
				data_download_end_flg = 3;
				data_download_progress_add = 0;
			}
		} else {
			data_download_end_flg = 2;
			data_download_progress_add = 0;
		}
		www.Dispose();
		www = null;
		yield break;
	}
	
	/// <summary>
	/// Fetches the _hs.bin file numbered data_download_idx directly, not through data_download_tbl,
	/// with per-frame progress. It keeps the file only when it is exactly KEY_DIR_4 bytes long,
	/// leaving ver_file_write to set the flag. A wrong length or a network error sets 2 and resets
	/// progress.
	/// </summary>
	public IEnumerator coroutine_data_chk(GameLib app) {
		string url = "https://downloads.example/apk_files/APP_ID/";
		string fname = string.Format("{0}{1, 2:d2}_hs.bin", dl_fname, data_download_idx);
		string local_fname = string.Format("{0}{1, 2:d2}_hs.bin", "data", data_download_idx);
		WWW www = new WWW(url + fname);
		while(!www.isDone) {
			if (www.error == null) {
				data_download_progress_add = (short)(www.progress * 100f);
			}
			yield return 0;
		}
		if (www.error == null) {
			data_download_progress_add = (short)(www.progress * 100f);
		}
		yield return www;
		if (www.error == null) {
			data_download_progress_add = 100;
			yield return 0;
			string path;
			if (storage_mode == 1) {
				path = sdcard_path;
			} else {
				path = mem_path;
			}
			
			if (www.bytes.Length == KEY_DIR_4) {
				ver_file_write(path + local_fname, www.bytes);
			} else {
				data_download_end_flg = 2;
				data_download_progress_add = 0;
			}
		} else {
			data_download_end_flg = 2;
			data_download_progress_add = 0;
		}
		www.Dispose();
		www = null;
		yield break;
	}
	
	// DL - local file move
	private void down_file_write(string path, byte[] data) {
		// Sets the flag to 1 after a successful write and to 3 when WriteAllBytes throws.
		try {
			File.WriteAllBytes(path, data);
			data_download_end_flg = 1;
		} catch (Exception e) {
			data_download_end_flg = 3;
		}
	}
	
	// DL - local file move - hs.bin
	private void ver_file_write(string path, byte[] data) {
		// Rewrites the local hash file only on a mismatch; with equal lengths and bytes the file
		// is kept, and both outcomes set 1. If the read throws, local_data is still null, so the
		// downloaded bytes are written directly, giving 1 on success and 3 on failure. An
		// exception after a successful read sets 3.
		byte[] local_data = null;
		try {
			local_data = File.ReadAllBytes(path);
			int idx;
			for (idx = 0; idx < local_data.Length || idx < data.Length; idx++) {
				// The 9999 sentinel marks a mismatch: a differing byte, a local file shorter than
				// the downloaded hash, or a local file longer than KEY_DIR_4 bytes. Only then is
				// the local hash file rewritten.
				if (idx >= KEY_DIR_4 || idx >= local_data.Length || local_data[idx] != data[idx]) {
					idx = 9999;
					break;
				}
			}
			data_download_end_flg = 1;
			if (idx == 9999) {
				File.WriteAllBytes(path, data);
			}
		} catch (Exception e) {
			if(local_data == null) {
				try {
					File.WriteAllBytes(path, data);
					data_download_end_flg = 1;
				} catch (Exception e2) {
					data_download_end_flg = 3;
				}
			} else {
				data_download_end_flg = 3;
			}
		}
	}
	
	// DL - md5check
	private bool chk_md5(string fname, string fname_hs) {
		// Returns true only when both files exist and can be read, and the 16-byte MD5 of fname
		// matches the start of fname_hs byte for byte. Extra bytes in fname_hs are ignored; any
		// exception, including a hash file shorter than 16 bytes, gives false.
		bool ret = false;
		if(File.Exists(fname) && File.Exists(fname_hs)) {
			try {
		        byte[] data ;
				int i;
				byte[] hs;
		        data = File.ReadAllBytes(fname);
		        hs = File.ReadAllBytes(fname_hs);
		        System.Security.Cryptography.MD5CryptoServiceProvider r = new MD5CryptoServiceProvider();
		        byte[] result = r.ComputeHash(data);
		        ret = true;
		        for (i = 0; i < result.Length; i++) {
					if (hs[i] != result[i]) {
						ret = false;
						break;
					}
				}
			} catch (Exception e) {
				ret = false;
			}
		}
        return ret;
	}
	
	// DL - data download max get
	private int get_all_data_download_max() {
		int ret = data_download_max;
		return ret;
	}
	
	// DL - data download index get
	private int get_all_data_download_idx(int mode) {
		int ret = data_download_idx;
		return ret;
	}
	
	private void get_kakin_event_flg(GameLib app) {
		// Splits each of kakin_hensu[2..9] into a high and low byte stored as a pair in
		// scr_flg[201..216], e.g. 0x0102 gives scr_flg[201] = 1 and scr_flg[202] = 2;
		// set_kakin_event_flg reverses this.
		for (int idx = 0; idx < 8; idx++) {
			sbyte ret_H = (sbyte)((app.kakin_hensu[2 + idx] >> 8) & (255));
			sbyte ret_L = (sbyte)(app.kakin_hensu[2 + idx] & 255);
			if (idx < 8) {
				app.scr_flg[201 + idx * 2] = ret_H;
				app.scr_flg[201 + idx * 2 + 1] = ret_L;
			} else {
				app.scr_flg[201 + idx * 2] = ret_H;
			}
		}
	}
	
	private void set_kakin_event_flg(GameLib app) {
		// Rebuilds each short from a flag pair, masking with 255 so negative sbytes do not
		// sign-extend; e.g. -1 and 0 give 0xFF00, which casts to -256. The whole array is then
		// saved through data_idx_save_short.
		for (int idx = 0; idx < 8; idx++) {
			short ret;
			if (idx < 8) {
				ret = (short)(((app.scr_flg[201 + idx * 2] & 255) << 8) | (app.scr_flg[201 + idx * 2 + 1] & 255));
			} else {
				ret = (short)((app.scr_flg[201 + idx * 2] & 255) << 8);
			}
			app.kakin_hensu[2 + idx] = ret;
		}
		data_idx_save_short(app, app.kakin_hensu, 6, 0, app.kakin_hensu.Length);
	}
	
	/// <summary>
	/// Deletes the map-screen image slots. Extra slots are freed only when gamPha is KEY_DIR_1 or
	/// KEY_DIR_29, and slot 1 only for KEY_DIR_29; these are the same phases under which
	/// map_img_set loads extra images.
	/// </summary>
	public void map_img_free(GameLib app) {
		image_delete(app, KEY_DIR_27);
		image_delete(app, KEY_DIR_SC_DN);
		image_delete(app, KEY_DIR_ANA_ALL3);
		image_delete(app, KEY_DIR_ANA_ALL4);		
		if(app.gamPha == KEY_DIR_1) {
			app_image_delate(app);
		}
		image_delete(app, KEY_DIR_23);
		image_delete(app, KEY_DIR_24);
		image_delete(app, KEY_DIR_MENU);
		image_delete(app, KEY_DIR_ASTER);
		image_delete(app, KEY_SENSOR_INIT);
		image_delete(app, KEY_DIR_ALL);
		image_delete(app, KEY_DIR_MAX);
		if (app.gamPha == KEY_DIR_1 || app.gamPha == KEY_DIR_29) {
			image_delete(app, 0);
			image_delete(app, KEY_DIR_0);
			image_delete(app, 11);
			image_delete(app, KEY_DIR_MOVE);
			image_delete(app, KEY_DIR_ANA_ALL2);
			image_delete(app, KEY_DIR_ANA_ALL);
			image_delete(app, KEY_DIR_SHARP);
			if (app.gamPha == KEY_DIR_29) {
				image_delete(app, 1);
			}
		}

		// Unloads the two fonts map_img_set loads and clears both the font reference and its
		// texture in tex_tbl[198..199].
		for (int i = 0; i < 2; i++) {
			Resources.UnloadAsset(tex_font_res[i]);
			tex_font_res[i] = null;
			tex_tbl[198 + i] = null;
		}
		
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		
	}

	/// <summary>
	/// Runs the one loading stage selected by map_img_set_cnt and returns 1 when a stage matched;
	/// it never advances map_img_set_cnt itself.
	/// </summary>
	public int map_img_set(GameLib app){
		int ret;
		int i;
		ret = 0;
		// The font stage loads ume-tgc5_0 and ume-tgc5_1 and stores their material textures in
		// tex_tbl[198] and tex_tbl[199].
		if(map_img_set_cnt == Glb.Def.IMG_MAP_SET_FONT) {
			for (i = 0; i < 2; i++) {
				tex_font_res[i] = Resources.Load("font/ume-tgc5_" + i) as Font;
				tex_tbl[198 + i] = (Texture2D)tex_font_res[i].material.mainTexture;
			}
			ret = 1;
		} else if(map_img_set_cnt == Glb.Def.IMG_MAP_SET_JYOU) {
			image_ptn_set_name_pngE(app, "set", KEY_DIR_ANA_ALL4, sys01_ptn, 0, 5, KEY_ALL_WORK_IDX);
			image_ptn_set_name_png(app, "set", KEY_DIR_ANA_ALL3, sys00_ptn, 189, 6, KEY_ALL_WORK_IDX);
			image_ptn_set_name_pngE(app, "set", KEY_DIR_SC_DN, sys02_ptn, 323, 7, KEY_ALL_WORK_IDX);
			image_ptn_set_name_png(app, "set1", KEY_DIR_27, null, -1, KEY_DIR_13, KEY_ALL_WORK_IDX);
			if(app.gamPha == KEY_DIR_1) {
				app_image_load();
			}
			menu_bup_img_set(app);
			ret = 1;
		} else if(map_img_set_cnt == Glb.Def.IMG_MAP_SET_HIJYOU) {
			// Outside those two phases this stage loads nothing but still reports success.
			if(app.gamPha == KEY_DIR_1 || app.gamPha == KEY_DIR_29) {
				map_chr_img_set(app, app.scr_hensu[299]);
				if(app.scr_hensu[299]==0) {
					char_font_set(app, KEY_DIR_20);
				} else {
					char_font_set(app, USER_KEY_BUTTON_MAX);
				}
				gctrl_map_png_set(app, app.scr_hensu[299], app.scr_hensu[300]);
				image_ptn_set_name_png(app, "set", KEY_DIR_SHARP, sys03_ptn, 418, KEY_DIR_14, KEY_ALL_WORK_IDX);
				
				if (app.gamPha == KEY_DIR_29) {
					image_ptn_set_name_png(app, "set", 1, null, -1, 11, KEY_ALL_WORK_IDX);
				}
				ret = 1;
			} else {
				ret = 1;
			}
		}
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		
		// A 0 result, meaning no stage matched, is counted in reset_cnt; after 10 such calls in a
		// row 1 is returned anyway and the count restarts, while any success resets the count.
		if(ret<=0) {
			app.reset_cnt++;
			if(app.reset_cnt>=10) {
				app.reset_cnt=0;
				ret=1;
			}
		}
		else {
			app.reset_cnt=0;
		}
		return ret;
	}


	private int check_free_size(GameLib app, int size) {
		return 1;
	}
	
	private void clip_display(GameLib app, int x, int y, int wh, int ht) {
	}
	
	private void reset_clip_display(GameLib app) {
	}
	
	private int file_free_size(GameLib app) {
		return 1;
	}

	
	private void _paint_err(GameLib app)
	{
	}

	private void icade_config_init(GameLib app) {
		// _selNum = -1 makes the next icade_config_ctrl call take its cursor from selOption, with
		// no sound and no save.
		app.sftKeyChg = 3;
		app.sftKeyChg2 = 0;
		app.selOption = 0;
		shared_data._selNum = -1;
		icade_active = true;
	}
	
	/// <summary>
	/// Runs once per frame: draws the iCade window, syncs the cursor with shared_data._selNum,
	/// saves an ON/OFF choice when the cursor moves, draws each option row with one touch button
	/// per choice, and returns to gamPha KEY_DIR_5 on the soft key.
	/// </summary>
	private void icade_config_ctrl(GameLib app) {
		shared_data.key_spr_not_draw = 0;
		// basic display (title & window)
		__setColor(app, 16777215);
		if (japan) {
			drawString_sub(app, "iCade 設定", screen_width/2, KEY_DIR_12, 1);
		} else {
			drawString_sub(app, "iCade Setting", screen_width/2, KEY_DIR_12, 1);
		}
		int i, j, x, y, w, h, y_delta, fft_col, tmp, btn;
		int _chx, _chy, _chw, _cht, fnt_col, x2, update;
		_chx = 176;
		_chy = 80;
		_chw = 608;
		_cht = 240;
		window_draw3(app, _chx, _chy, _chw, _cht, 8);
		if(shared_data.menu_select_flg != 0) {
			shared_data.menu_select_flg = 0;
		}
		// CheckBox & Button
		update = 0;
		btn = 0;
		x = 208;
		y = 112;
		y_delta = 60;
		// update is 1 on the first frame after init, 2 when icade_opt_chk moved the cursor, and 0
		// otherwise.
		if (shared_data._selNum == -1) {
			shared_data._selNum = app.selOption;
			update = 1;

			check_dem_key_csr_pos_set(shared_data._selNum, -1); // set cursor pos
		}
		if (update == 0) {
			icade_opt_chk(icade_opt_idx_cnt, icade_opt_syssave_idx, icade_opt_typ_tbl);
			if (app.selOption != shared_data._selNum) {
				update = 2;
				snd_req_sub(app, KEY_DIR_1, 1);
			}
		}
		app.selOption = shared_data._selNum;
		
		int bseidx = 101;
		int tmpselOptNum;
		
		selOpt_selOptNum_set(app, app.selOption, bseidx, icade_opt_idx_cnt, icade_opt_syssave_idx);
		if (update != 0) {
			tmpselOptNum = icade_opt_typ_tbl[app.selOptIdx];
			// On the first frame, an ON/OFF row's cursor jumps to its saved value: a row at option
			// 0 with saved 1 lands on On.
			if (update == 1) {
				switch(tmpselOptNum) {
				case 0: // ON/OFF
					app.selOption += app.sys_save[bseidx + app.selOpt];
					break;
				case 1: // KEY
					break;
				}
				// update
				shared_data._selNum = app.selOption;
				
				selOpt_selOptNum_set(app, app.selOption, bseidx, icade_opt_idx_cnt, icade_opt_syssave_idx);
			} else {
				// Moving the cursor on an ON/OFF row stores the choice index (0 Off, 1 On) in
				// sys_save and saves sys_save at once, so moving the cursor is itself the change.
				switch(tmpselOptNum) {
				case 0: // ON/OFF
					app.sys_save[bseidx + app.selOpt] = (sbyte)app.selOptNum;
					break;
				case 1: // KEY
					break;
				}
				data_idx_save(app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
			}
			check_dem_key_csr_pos_set(shared_data._selNum, -1); // set cursor pos
		}

		fnt_col = tmp = 0;
		// Rows sit 60 pixels apart from y = 112. An ON/OFF row places Off and On 128 pixels apart,
		// starting 300 right of the label, and greys the choice not saved. A key row shows a name
		// only for saved values 4..11. btn numbers every choice across all rows in order.
		for (j = 0; j < 3; j++) {
			// check cur value
			tmp = app.sys_save[icade_opt_syssave_idx[j]];
			
			__setColor(app, 16580352);
			if (japan) {
				drawString(icade_opt_str[j], x, y, -1, 1);
			} else {
				drawString(e_icade_opt_str[j], x, y, -1, 1);
			}
			for (i = 0; i < icade_opt_idx_cnt[j]; i++) {
				fft_col = 100;
				switch(icade_opt_typ_tbl[j]) {
					case 0: // ON/OFF
						_chx = x + 300 + 128 * i;
						_chy = y - KEY_DIR_4;
						_chw = 100;
						_cht = 60;
						x2 = _chx + _chw / 2;
						fnt_col = 11;
						__setColor(app, 16777215);
						if(check_dim_key_csr_x == i && check_dim_key_csr_y == j) {
							fft_col = icade_col_par_get();
							__setColor(app, icade_fnt_col_get());
						}
						if (i == 0) { // off
							if (tmp != 0) {
								__setColor(app, 8421504);
							}
							if (japan) {
								drawString_sub(app, "OFF", x2, y, 1);
							} else {
								drawString_sub(app, "Off", x2, y, 1);
							}
						} else { // on
							if (tmp == 0) {
								__setColor(app, 8421504);
							}
							if (japan) {
								drawString_sub(app, "ON", x2, y, 1);
							} else {
								drawString_sub(app, "On", x2, y, 1);
							}
						}
					break;
					case 1: // Key
						_chx = x + 300;
						_chy = y - KEY_DIR_4;
						_chw = 228;
						_cht = 60;
						x2 = _chx + _chw / 2;
						fnt_col = KEY_DIR_0;
						__setColor(app, 16777215);
						if (check_dim_key_csr_x == i && check_dim_key_csr_y == j) {
							__setColor(app, icade_fnt_col_get());
						}
						if (tmp >= 4 && tmp <= 11) {
							if (japan) {
								drawString_sub(app, icade_opt_btn_str[tmp - 4], x2, y, 1);
							} else {
								drawString_sub(app, e_icade_opt_btn_str[tmp - 4], x2, y, 1);
							}
						}
						break;
				}
				sys_key_req_num_tag(btn, fnt_col);
				sys_key_req(KEY_DIR_0 + btn, _chx, _chy, _chw, _cht, 1, 1);
				btn++;
			}
			y += y_delta;
		}
		menu_ckpt_item_draw(app, 0, 8, KEY_DIR_6, /*num*/2, 0, 8);

		
		// The soft key leaves the screen, resetting cursor state; icade_active follows the first
		// option, sys_save[101].
		if ((app.joyTrg & _KEY_DIR_SOFT1) != 0) {
			snd_req_sub(app, KEY_DIR_3, 1);
			app.selOption = app.selOpt = 0;
			app.gamPha = KEY_DIR_5;
			if (app.sys_save[bseidx] != 0) {
				icade_active = true;
			} else {
				icade_active = false;
			}
		}
	}
	
	private void selOpt_selOptNum_set(GameLib app, int selOption, int bseidx, sbyte[] idx_cnt_tbl, sbyte[] syssave_idx_tbl) {
		// Turns a flat cursor index into a row and column by walking the per-row counts: with
		// counts {2, 1, 2}, selOption 3 passes rows 0 and 1 and stops at row 2 with selOptNum 0.
		// selOpt is that row's sys_save index minus bseidx.
		int j = 0;
		int ck_idx = 0, sum_idx;
		ck_idx = sum_idx = 0;
		while (true) {
			sum_idx = idx_cnt_tbl[j];
			if (selOption < sum_idx + ck_idx) {
				break;
			}
			ck_idx += sum_idx;
			j++;
		}
		sbyte tmpselOpt = syssave_idx_tbl[j];
		app.selOptIdx = j;
		app.selOpt = tmpselOpt - bseidx;
		app.selOptNum = selOption - ck_idx;
	}
	
	private bool isCracked() {
		return false;
	}
	
	/// <summary>
	/// Draws one 60-pixel tile from the sheet in slot KEY_DIR_ANA_ALL, map_haba tiles per row; e.g.
	/// map_haba 10 and idx 23 read from (180, 120) plus ofsx/ofsy. Negative idx and tiles wholly
	/// left of or above the view, or starting below scr_put_dot_size_y, are skipped. The bounds
	/// widen by half a screen when zoomed or when zoom_normal_flg is set.
	/// </summary>
	private void drawImageMap(GameLib app, int idx, int x, int y, int ofsx, int ofsy, int szx, int szy) {
		int gg_hage_x;
		int gg_hage_y;
		int gg_ptn_res_cel;
		int u;
		int gg_hage_n;
		int _scrminx = 0 - screen_ofx, _scrminy = 0 - screen_ofy, gg_hage_ySUM = app.scr_put_dot_size_y;
		if(layer_zoom[1] != 1.0f || zoom_normal_flg != 0) {
			_scrminx = 0 - screen_ofx - screen_width / 2;
			_scrminy = 0 - screen_ofy - screen_height / 2;
			gg_hage_ySUM = app.scr_put_dot_size_y + screen_height / 2;
		}
		if(idx < 0 || x+szx < _scrminx || y+szy < _scrminy || y >= gg_hage_ySUM) {
			return;
		}
		
		gg_hage_x = gg_hage_y = 0;
		gg_ptn_res_cel = app.map_haba;
		gg_hage_n = idx;
		u = KEY_DIR_ANA_ALL; 
		gg_hage_x = gg_hage_x + gg_hage_n%gg_ptn_res_cel*60;
		gg_hage_y = gg_hage_y + gg_hage_n/gg_ptn_res_cel*60;
		// Draws nothing while the slot holds -1; the texture id is masked to 15 bits and passed to
		// spr_req_font_set with bit 15 set.
		if(shared_data.all_img[u] != -1) {
			shared_data.map_write_texture = shared_data.all_img[u] & 32767;
			spr_req_font_set(shared_data.map_write_texture | 32768);
			drawAtPointMapBuff_Write(shared_data.map_write_texture, x, y, gg_hage_x+ofsx, gg_hage_y+ofsy, szx, szy, 1);
		}
	}
	
	/// <summary>
	/// Uses the same tile math with unzoomed bounds, drawing at szx/mini_map_zoom by
	/// szy/mini_map_zoom; e.g. a 60-pixel tile at zoom 4 becomes 15.
	/// </summary>
	private void drawImageMapSml(GameLib app, int idx, int x, int y, int ofsx, int ofsy, int szx, int szy) {
		int gg_hage_x;
		int gg_hage_y;
		int gg_ptn_res_cel;
		int gg_hage_n;
		int u;
		if(idx < 0 || x+szx < 0-screen_ofx || y+szy < 0-screen_ofy || y >= app.scr_put_dot_size_y) {
			return;
		}
		gg_hage_n = idx;
		gg_hage_x = gg_hage_y = 0;
		gg_ptn_res_cel = app.map_haba;
		u = KEY_DIR_ANA_ALL;
		gg_hage_x = gg_hage_x + gg_hage_n%gg_ptn_res_cel*60;
		gg_hage_y = gg_hage_y + gg_hage_n/gg_ptn_res_cel*60;
		shared_data.map_write_texture = shared_data.all_img[u] & 32767;
		spr_req_font_set(shared_data.map_write_texture | 32768);
		drawAtPointMapBuff_WriteScale(shared_data.map_write_texture, x, y, gg_hage_x+ofsx, gg_hage_y+ofsy, szx, szy, szx/app.mini_map_zoom, szy/app.mini_map_zoom, 1);
	}
	
	/// <summary>
	/// Uses the same bounds and tile math as drawImageMap, but reads tiles from slot
	/// KEY_DIR_ANA_ALL2 and queues them through SprReq at 100 percent scale.
	/// </summary>
	private void drawImageMapUP(GameLib app, int idx, int x, int y, int ofsx, int ofsy, int szx, int szy) {
		int gg_hage_x;
		int gg_hage_y;
		int gg_ptn_res_cel;
		int gg_hage_n;
		int u;
		int _scrminx = 0 - screen_ofx, _scrminy = 0 - screen_ofy, gg_hage_ySUM = app.scr_put_dot_size_y;
		if(layer_zoom[1] != 1.0f || zoom_normal_flg != 0) {
			_scrminx = 0 - screen_ofx - screen_width / 2;
			_scrminy = 0 - screen_ofy - screen_height / 2;
			gg_hage_ySUM = app.scr_put_dot_size_y + screen_height / 2;
		}
		if(idx < 0 || x+szx < _scrminx || y+szy < _scrminy || y >= gg_hage_ySUM) {
			return;
		}
		
		gg_hage_x = gg_hage_y = 0;
		gg_ptn_res_cel = app.map_haba;
		gg_hage_n = idx;
		u = KEY_DIR_ANA_ALL2; 
		gg_hage_x = gg_hage_x + gg_hage_n%gg_ptn_res_cel*60;
		gg_hage_y = gg_hage_y + gg_hage_n/gg_ptn_res_cel*60;
		SprReq(shared_data.all_img[u], x, y, gg_hage_x+ofsx, gg_hage_y+ofsy, szx, szy, 0, 0, 100, 100, 0, y, 0);
	}
	
	private void draw_ptn_zoom(GameLib app, int ptn, int x, int y, int zoom) {
		draw_ptn_sub(app, ptn, x, y, app.all_idx[ptn], zoom);
	}
	
	/// <summary>
	/// all_ptn holds four values per pattern (x, y, width, height); each is divided by zoom/100,
	/// while zoom also goes to SprReq as the scale. E.g. zoom 200 turns a 64x32 source into 32x16.
	/// </summary>
	private void draw_ptn_sub(GameLib app, int ptn, int x, int y, int img, int zoom) {
		if(shared_data.all_img[img] != -1) {
			int ptn_idx = ptn * 4;
			int src_x, src_y, src_w, src_h;
			int scale = zoom / 100;
			src_x = app.all_ptn[ptn_idx] / scale;
			src_y = app.all_ptn[ptn_idx + 1] / scale;
			src_w = app.all_ptn[ptn_idx + 2] / scale;
			src_h = app.all_ptn[ptn_idx + 3] / scale;
			SprReq(shared_data.all_img[img], x, y, src_x, src_y, src_w, src_h, 0, 0, zoom, zoom, 0, -1, 0);
		}
	}
	
	/// <summary>
	/// Each chr_ptn entry has four bytes; the width at offset 2 is read unsigned (0..255) and
	/// doubled, e.g. 0xC8 gives 400.
	/// </summary>
	private int get_chr_ptn_width(GameLib app, int pat) {
		int ptn_idx = pat * 4;
		int ret = (chr_ptn[ptn_idx + 2] & 255) * 2;
		return ret;
	}
	
	/// <summary>
	/// Reads the height the same way from offset 3, unsigned and doubled.
	/// </summary>
	private int get_chr_ptn_height(GameLib app, int pat) {
		int ptn_idx = pat * 4;
		int ret = (chr_ptn[ptn_idx + 3] & 255) * 2;
		return ret;
	}
	
	/// <summary>
	/// Returns a flat place index: the place counts of fields before map_no (at most KEY_DIR_20 of
	/// them) plus pla_no, e.g. counts {3, 5} with map 2 and place 1 give 9.
	/// </summary>
	private int gctrl_map_idx_get(GameLib app, int map_no, int pla_no) {
		int i;
		int ret = 0;
		for (i = 0; i < map_no && i < KEY_DIR_20; i++) {
			ret += map_pla_cnt_tbl[i];
		}
		ret += pla_no;
		return ret;
	}
}
