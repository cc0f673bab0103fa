/*
 * Applies one battle effect, chosen by flg, to the character at index tag. Codes 4 to 7 pass a
 * parameter change to para_chg_dat_set and set ply_stat_draw_flg. Codes 8 to 14 first call
 * btl_status_set, then read app.attack_hit_flg to decide the outcome. On a hit, they start a
 * counter with stat_counter_set. On a miss with miss_flg nonzero, they request a draw through
 * dam_draw_req. Any other flg value only clears attack_hit_flg.
 */
using UnityEngine;

public partial class gameSystem {
	private void kyoutuu_stat_set(GameLib app, int tag, int flg, int num, int rnd, int wait, int miss_flg ){
		// The status branches read this flag after btl_status_set runs, so clearing it here keeps
		// an earlier call's result from counting as a hit.
		app.attack_hit_flg	= false;
		if(flg == 4){
			// Example: with btl_esc_flg false, btl_ply_max 4 and tag 4, para_stat is -25. A tag
			// below btl_ply_max, or any tag while btl_esc_flg is true, gets -50. The next three
			// branches repeat this rule.
			int para_stat	= ( (app.btl_esc_flg == false && tag >= app.btl_ply_max) ? -25 : -50 );
			// When btl_com_dat is 8, the seventh argument is 5 instead of 8. The other parameter
			// branches follow this with their own flg and key constant.
			if(app.btl_com_dat == 8){
				para_chg_dat_set(app, tag, num, wait, 4, 5, 5, KEY_DIR_3, para_stat, miss_flg);
			}else{
				para_chg_dat_set(app, tag, num, wait, 4, 5, 8, KEY_DIR_3, para_stat, miss_flg);
			}
			app.ply_stat_draw_flg	= 1;
		}else if(flg == 7){
			int para_stat	= ( (app.btl_esc_flg == false && tag >= app.btl_ply_max) ? -25 : -50 );
			if(app.btl_com_dat == 8){
				para_chg_dat_set(app, tag, num, wait, 7, 5, 5, KEY_DIR_6, para_stat, miss_flg);
			}else{
				para_chg_dat_set(app, tag, num, wait, 7, 5, 8, KEY_DIR_6, para_stat, miss_flg);
			}
			app.ply_stat_draw_flg	= 1;
		}else if(flg == 6){
			int para_stat	= ( (app.btl_esc_flg == false && tag >= app.btl_ply_max) ? -25 : -50 );
			if(app.btl_com_dat == 8){
				para_chg_dat_set(app, tag, num, wait, 6, 5, 5, KEY_DIR_5, para_stat, miss_flg);
			}else{
				para_chg_dat_set(app, tag, num, wait, 6, 5, 8, KEY_DIR_5, para_stat, miss_flg);
			}
			app.ply_stat_draw_flg	= 1;
		}else if(flg == 5){
			int para_stat	= ( (app.btl_esc_flg == false && tag >= app.btl_ply_max) ? -25 : -50 );
			if(app.btl_com_dat == 8){
				para_chg_dat_set(app, tag, num, wait, 5, 5, 5, KEY_DIR_4, para_stat, miss_flg);
			}else{
				para_chg_dat_set(app, tag, num, wait, 5, 5, 8, KEY_DIR_4, para_stat, miss_flg);
			}
			app.ply_stat_draw_flg	= 1;
		}else if(flg == 11){
			btl_status_set(app, tag, flg, rnd);
			if(app.attack_hit_flg){
				app.btl_chr_flg[tag]	|= 0x40000;
				stat_counter_set(app, tag, 4, 3, 5);
			}else if(miss_flg != 0){
				dam_draw_req(app, tag, 0, 0, 14, wait);
			}
		}else if(flg == 13){
			btl_status_set(app, tag, flg, rnd);
			if(app.attack_hit_flg){
				app.btl_chr_flg[tag]	|= 0x10000;
				stat_counter_set(app, tag, 5, 3, 5);
			}else if(miss_flg != 0){
				dam_draw_req(app, tag, 0, 0, 14, wait);
			}
		}else if(flg == 10){
			btl_status_set(app, tag, flg, rnd);
			if(app.attack_hit_flg){
				if(app.btl_com_dat == 8){
					stat_counter_set(app, tag, 2, 4, 4);
				}else{
					stat_counter_set(app, tag, 2, 3, 5);
				}
			}else if(miss_flg != 0){
				dam_draw_req(app, tag, 0, 0, 14, wait);
			}
		}else if(flg == 12){
			btl_status_set(app, tag, flg, rnd);
			if(app.attack_hit_flg){
				stat_counter_set(app, tag, 6, 3, 5);
			}else if(miss_flg != 0){
				dam_draw_req(app, tag, 0, 0, 14, wait);
			}
		}else if(flg == 9){
			btl_status_set(app, tag, flg, rnd);
			if(app.attack_hit_flg){
				stat_counter_set(app, tag, 1, 3, 5);
			}else if(miss_flg != 0){
				dam_draw_req(app, tag, 0, 0, 14, wait);
			}
		}else if(flg == 14){
			btl_status_set(app, tag, flg, rnd);
			if(app.attack_hit_flg){
				// If the target already has SYS_KEY_BUTTON_ON set, a hit clears that bit and
				// 0x4000 instead of starting counter 0.
				if((app.btl_chr_stat[tag] & SYS_KEY_BUTTON_ON) != 0){
					app.btl_chr_stat[tag]	&= ~(SYS_KEY_BUTTON_ON | 0x4000);
				}else if(app.btl_com_dat == 8){
					stat_counter_set(app, tag, 0, 4, 4);
				}else{
					stat_counter_set(app, tag, 0, 5, 8);
				}
			}else if(miss_flg != 0){
				dam_draw_req(app, tag, 0, 0, 14, wait);
			}
		}else if(flg == 8){
			btl_status_set(app, tag, flg, rnd);
			if(app.attack_hit_flg){
				// This mirrors flg 14: an existing 0x4000 bit is cleared along with
				// SYS_KEY_BUTTON_ON instead of starting counter 3.
				if((app.btl_chr_stat[tag] & 0x4000) != 0){
					app.btl_chr_stat[tag]	&= ~(SYS_KEY_BUTTON_ON | 0x4000);
				}else{
					stat_counter_set(app, tag, 3, 2, 2);
				}
			}else if(miss_flg != 0){
				dam_draw_req(app, tag, 0, 0, 14, wait);
			}
		}
	}
}
