/*
 * Implements several menu screens: a character status panel, its skill list, a strategy submenu, a
 * per-character tactics editor and an equipment screen with an auto-equip confirmation. Each
 * screen is opened by an init method that resets shared cursor fields on app (selSys, selGrp,
 * itemIdx, itemIdxSta, have_item_list) and registers its ctrl, draw and ret delegates through
 * add_menu. The ret methods restore menu_title and call kill_menu to return to the screen below.
 * Characters are reached through party slots: scr_hensu[269+slot] gives a character id, and that
 * id is the offset into every per-character table in scr_hensu.
 */
using System;
public partial class gameSystem{

	/// <summary>
	/// Draws the status panel for party slot app.show_chr. While menu_stat_img_set_flg is nonzero,
	/// a loading message replaces the portrait.
	/// </summary>
	void menu_stat_draw(GameLib app){
		int		i,j,n,v;
		// Indexed by character id, so the id must be 0..6 for the portrait size lookup.
		int[]	img_no_tbl={731,752,773,794,815,836,857};
		int[][]	soubi_tbl={new int[]{474,562,928},
							 new int[]{490,570,936},
							 new int[]{498,586,952},
							 new int[]{506,578,944}};
		int[]	soubi_img_no_tbl={285,286,287,287};
		// Slot i counts as equipped when its value lies in [tbl[i], tbl[i+1]). For example, 160 in
		// slot 1 falls between 150 and 202. The fifth entry is there so that i+1 stays in range
		// for slot 3.
		int[]	soubi_limit_hen_tbl={70,150,202,245,272};
		int[]	para_tbl={194,195,196,321};

		n=app.scr_hensu[269+app.show_chr];
		int		idx=n;
		if(menu_stat_img_set_flg!=0){
			__setColor(app,0xffffff);
			setHutiColor(app,0);
			drawString_sub(app,"Now loading...",750,300,5);
		}
		else{
			// Centres the portrait horizontally on x=800 and puts its bottom edge on y=640.
			menu_bup_draw(app,800-get_ptn_width(app,img_no_tbl[idx])/2,640-get_ptn_height(app,img_no_tbl[idx]),idx,100);
		}
		int		ofx=94,ofy=120;
		window_draw3(app,ofx,ofy,546,502,512);
		draw_ptn(app,189,ofx+17,ofy+73);
		// The stored value is zero-based, so it is shown plus one.
		draw_kazu(app,app.scr_hensu[738+n]+1,1,ofx+94,ofy+76);
		__setColor(app,0xffffff);
		setHutiColor(app,0);
		setFont(0,36);
		drawString_sub(app,get_chr_name(app,n),ofx+273,ofy+14+12,5);
		setFont(0,26);
		draw_ptn(app,193,ofx+17+110,ofy+73);
		draw_kazu(app,sint_get2(app,app.scr_hensu,808+n*2,808+n*2+1,1147+n),1,ofx+94+120+96,ofy+76);
		draw_ptn(app,192,ofx+17+110+211,ofy+73);
		// When scr_hensu[738+n] is 998 or above, a minus sign replaces the third number.
		if(app.scr_hensu[738+n]<998){
			draw_kazu(app,sint_get(app,app.scr_hensu,746+n*2),1,ofx+94+110+211+96,ofy+76);
		}
		else{
			minus_draw(app,ofx+94+110+211+96,ofy+76,7,0,1);
		}

		draw_ptn(app,190,ofx+52,ofy+114);
		v=chr_para_get(app,n,8);
		draw_kazu_img(app,v,1,ofx+232+12,ofy+117,0,1);
		i=0;
		// Shows parameter 8 large and parameter 6 beside it. The extra draw flag i becomes 1 when
		// a tenth of parameter 8 exceeds parameter 6. For example, 500/10 = 50 > 49 sets the flag.
		if((chr_para_get(app,n,8)/10)>chr_para_get(app,n,6)){
			i=1;
		}
		draw_ptn_sub(app,153,ofx+232-48,ofy+117,42,42,0);
		draw_kazu_img(app,chr_para_get(app,n,6),1,ofx+232-60,ofy+117,i,1);

		draw_ptn(app,191,ofx+52+242,ofy+114);
		// The second pair uses the same one-tenth test: the sum of three entries against
		// scr_hensu[410+n].
		v=app.scr_hensu[418+n]+app.scr_hensu[554+n]+app.scr_hensu[730+n];
		draw_kazu_img(app,v,1,ofx+232+242,ofy+117,0,1);
		i=0;
		if(((app.scr_hensu[418+n]+app.scr_hensu[554+n]+app.scr_hensu[730+n])/10)>app.scr_hensu[410+n]){
			i=1;
		}
		draw_ptn_sub(app,153,ofx+232+242-48,ofy+117,42,42,0);
		draw_kazu_img(app,app.scr_hensu[410+n],1,ofx+232+242-60,ofy+117,i,1);

		i=0;
		// Lays the four stats out in a 2x2 grid. i/2 picks the column (212 px apart) and i%2 picks
		// the row (37 px apart). Each label is right-aligned at ofx+124 by subtracting its pattern
		// width, and each sum is capped at 9999.
		for(;i<4;i++){
			v=get_ptn_width(app,para_tbl[i]);
			draw_ptn(app,para_tbl[i],ofx+124+(i/2)*212-v,ofy+155+(i%2)*37);
			v=app.scr_hensu[soubi_tbl[i][0]+n]+app.scr_hensu[soubi_tbl[i][1]+n]+app.scr_hensu[soubi_tbl[i][2]+n];
			if(v>9999){
				v=9999;
			}
			draw_kazu(app,v,1,ofx+94+134+(i/2)*212,ofy+157+(i%2)*37);
		}
		v=get_ptn_width(app,197);
		draw_ptn(app,197,ofx+124-v,ofy+155+74);
		// idx is reused here to hold the attack figure of the fifth row.
		idx=get_equ_wep_atk(app,n,0);
		draw_kazu(app,idx,1,ofx+94+134,ofy+157+74);
		v=get_ptn_width(app,198);
		draw_ptn(app,198,ofx+124+212-v,ofy+155+74);
		idx=app.scr_hensu[490+n]+app.scr_hensu[570+n]+app.scr_hensu[936+n];
		// An armour value of 150 or more adds an entry from amr_def_tbl. For example, 155 adds
		// amr_def_tbl[5].
		if(app.scr_hensu[522+n]>=soubi_limit_hen_tbl[1]){
			idx+=amr_def_tbl[app.scr_hensu[522+n]-soubi_limit_hen_tbl[1]];
		}
		draw_kazu(app,idx,1,ofx+94+134+212,ofy+157+74);

		__setColor(app,0xffffff);
		setHutiColor(app,0);
		// The synchro gauge is drawn only once scr_hensu[20] reaches 95.
		if(app.scr_hensu[20]>=95)
		{
			if(japan)drawString_sub(app,"シンクロゲージ",ofx+112+26,ofy+270,4);
			else drawString_sub(app,"Synchro Gauge",ofx+112+26,ofy+270,4);
			chr_trans_gauge_draw(app,n,ofx+130+200,ofy+274,0);
		}

		i=0;
		// Draws four equipment rows 50 px apart. Slot 0 is named through wep_name_draw; the other
		// slots index the item name tables with the raw stored value.
		for(;i<4;i++){
			draw_ptn_sub(app,soubi_img_no_tbl[i],ofx+44,ofy+293+i*50,100,100,0);
			if(app.scr_hensu[soubi_idx_tbl[i]+n]>=soubi_limit_hen_tbl[i] && app.scr_hensu[soubi_idx_tbl[i]+n]<soubi_limit_hen_tbl[i+1]){
				if(i==0){
					wep_name_draw(app,100+n,ofx+28+84,ofy+307+i*50,0,4);
				}
				else{
					if(japan)drawString_sub(app,item_nam_tbl[app.scr_hensu[soubi_idx_tbl[i]+n]],ofx+28+84,ofy+307+i*50,4);
					else drawString_sub(app,e_item_nam_tbl[app.scr_hensu[soubi_idx_tbl[i]+n]],ofx+28+84,ofy+307+i*50,4);
				}
			}
			else{
				if(japan)drawString_sub(app,"未装備",ofx+28+84,ofy+307+i*50,4);
				else drawString_sub(app,"Empty",ofx+28+84,ofy+307+i*50,4);
			}
		}
		i=0;
		// This loop runs once and draws a single button. When that button is selSys and
		// sys_save[31] is nonzero, its alpha comes from icade_col_par_get. Its touch area is sized
		// from pattern 412, not from the drawn pattern 414.
		for(;i<1;i++){
			v=100;
			if(i==app.selSys && app.sys_save[31]!=0){
				v=icade_col_par_get();
			}
			draw_ptn_sub2(app,414,ofx+334+94,ofy+232+120,100,100,0,100,v,0,0,0,0,0,0);
			draw_ptn_center(app,314,ofx+334+94+39,ofy+232+120+17,100,100,100,v);
			sys_key_req(KEY_DIR_0+i,ofx+334+94,ofy+232+120,get_ptn_width(app,412),get_ptn_height(app,412),1,2);
		}
		// With more than one party member, arrows at both screen edges are registered as
		// KEY_DIR_SC_UP and KEY_DIR_SC_DN. screen_ofx pushes them outward.
		if(app.player_max>1){
			i=get_ptn_width(app,281);
			j=get_ptn_height(app,281);
			draw_ptn(app,281,-screen_ofx,276);
			sys_key_req(KEY_DIR_SC_UP,-screen_ofx,276,i,j,1,2);
			draw_ptn(app,282,960+screen_ofx-i,276);
			sys_key_req(KEY_DIR_SC_DN,960+screen_ofx-i,276,i,j,1,2);
		}
	}
	/// <summary>
	/// Returns to character selection, with the cursor on show_chr among player_max entries, and
	/// calls image_delete for slot 4.
	/// </summary>
	void menu_stat_ret(GameLib app){
		app.sftKeyChg2=0;
		app.show_chr_sel=1;
		app.genCnt=0;
		sel_ctrl_sub_init(app,1,app.show_chr,app.player_max,1,1);
		image_delete(app,4);
		app.sub_cock_draw_cancel_flg=0;
		if(japan)app.menu_title="MENU";
		else app.menu_title="Menu";
		kill_menu();
	}




	/// <summary>
	/// Stores selSys+1 in show_skill_flg so that menu_stat_skill_ret can restore the cursor, while
	/// zero still marks the skill screen as closed. use_skill_list_set fills have_item_list_max,
	/// which must be set before drag_button_init reads it.
	/// </summary>
	void menu_stat_skill_init(GameLib app){
		app.itemIdx=0;
		app.itemIdxSta=0;
		app.selGrp=0;
		app.have_item_list_max=0;
		app.show_skill_flg=(sbyte)(app.selSys+1);
		app.selSys=0;

		if(japan)app.menu_title="SKILL";
		else app.menu_title="Skill";

		use_skill_list_set(app,-1,app.scr_hensu[269+app.show_chr],3);
		drag_button_init(0,1,377,100,app.have_item_list_max,4,2,app.itemIdxSta);

		add_menu(new Delegate(menu_stat_skill_ctrl),new Delegate(menu_stat_skill_draw),new Delegate(menu_stat_skill_ret));
	}
	void menu_stat_skill_ctrl(GameLib app){
		int		i,v,n,up;
		int		rv=0,ctrl_flg=0;

		n=app.scr_hensu[269+app.show_chr];
		if(ctrl_flg==0){
			if(((app.joy&_KEY_DIR_ANA_ALL3)!=0) && drag_button_stat_chk(0)==0){
				// Keeps the cursor's offset within the visible window while the analog stick
				// scrolls. For example, itemIdx 7 with start 4 gives v=3; if the start moves to 6,
				// the cursor becomes 9, clamped to the last item.
				v=app.itemIdx-app.itemIdxSta;
				analog_item_start_idx_move(app,2,234,316,103,0,app.have_item_list_max,8,2,ref app.itemIdxSta);
				app.itemIdx=app.itemIdxSta+v;
				if(app.itemIdx>=app.have_item_list_max)app.itemIdx=app.have_item_list_max-1;
				drag_button_idx_chk(0,app.itemIdxSta);
			}
			else{
				v=((app.joyTrg&_KEY_DIR_SELECT)==0)?0:1;
				v=app.itemIdx;
				// Digital input moves the cursor through item_list_ctrl, and the drag button is
				// then synced to the possibly changed window start.
				app.itemIdx=item_list_ctrl(app,app.itemIdx,app.itemIdxSta,0,8,0);
				item_csr_ctrl(app,4,app.have_item_list_max,2);
				drag_button_idx_chk(0,app.itemIdxSta);
			}
		}
	}
	void menu_stat_skill_draw(GameLib app){
		chr_skill_draw(app,4);
	}
	/// <summary>
	/// If backKeyOnFlg is zero, selSys is cleared and the screen closes. Otherwise a nonzero selSys
	/// is only reset and the screen stays open. On close, the cursor saved at init is restored.
	/// </summary>
	void menu_stat_skill_ret(GameLib app){
		if(backKeyOnFlg==0)app.selSys=0;
		if(app.selSys!=0){
			app.selSys=0;
			return;
		}
		if(japan)app.menu_title="STATUS";
		else app.menu_title="Status";
		app.selSys=(sbyte)(app.show_skill_flg-1);
		app.show_skill_flg=0;
		kill_menu();
	}


	void menu_strategy_init(GameLib app){
		app.sftKeyChg=3;
		app.selSys=0;
		if(japan)app.menu_title="STRATEGY";
		else app.menu_title="Strategy";
	
		add_menu(new Delegate(menu_strategy_ctrl),new Delegate(menu_strategy_draw),new Delegate(menu_strategy_ret));
	}
	void menu_strategy_ctrl(GameLib app){
		int		rv=0;

		// A touch counts only while none of the joyCnt bits in 1225 are held. In key mode,
		// touching a different button just moves the cursor. In touch mode, or on the already
		// selected button, rv=1 confirms.
		if(((app.joyCnt&1225L)==0)&&((app.joyTrg&12288L)!=0)){
			int i=get_sc_key_idx(app.joyTrg&12288L);
			if(i!=app.selSys){
				app.selSys=(sbyte)i;
				if(touch_mode==0){
					snd_req_sub(app,KEY_DIR_1,1);
				}
				else{
					rv=1;
				}
			}
			else{
				rv=1;
			}
		}

		if(((app.joyTrg&_KEY_DIR_SELECT)!=0) || (rv!=0)){
			snd_req_sub(app,14,1);
			// selSys 0 opens menu_narabi_init and selSys 1 opens menu_tactics_init.
			Delegate[]	func_tbl=new Delegate[]{new Delegate(menu_narabi_init),new Delegate(menu_tactics_init)};
			func_tbl[app.selSys](app);
		}
		else if(((app.joyTrg&192L)!=0)){
			snd_req_sub(app,KEY_DIR_1,1);
			// The two entries wrap: (1+1)&1 gives 0.
			app.selSys=(sbyte)((app.selSys+1)&1);
		}
	}
	void menu_strategy_draw(GameLib app){
		int		i,j,v,yy;
		int[]	ptn_tbl={343,344};
		for(i=0;i<2;i++){
			// Places the two icons at x=285 and x=505.
			v=285+i*220;
			yy=206;
			j=100;
			if(i==app.selSys && app.sys_save[31]!=0){
				j=icade_col_par_get();
			}
			draw_menu_icon_button(app,ptn_tbl[i],v,yy,100,KEY_DIR_0+i,100,j,0,0,0,0);
		}
	}
	void menu_strategy_ret(GameLib app){
		// Puts the main menu cursor back on selMnu among 10 entries.
		sel_ctrl_sub_init(app,2,app.selMnu,10,5,1);
		if(japan)app.menu_title="MENU";
		else app.menu_title="Menu";
		kill_menu();
	}




	void menu_tactics_init(GameLib app){
		app.sftKeyChg=3;
		app.selSys=0;
		app.selEqu=0;
		app.selGrp=0;
		app.sub_cock_draw_cancel_flg=1;
		// Row 0 applies a tactic to the whole party, and row k edits party slot k-1, hence
		// player_max+1 rows.
		sel_ctrl_sub_init(app,0,app.selSys,app.player_max+1,1,1);
		app.have_item_list_max=0;
		int		i=0;
		// The right-hand list is simply the five tactic numbers 0..4.
		for(;i<5;i++){
			app.have_item_list[app.have_item_list_max++]=(short)i;
		}
		app.list_camera_cancel=0;

		if(japan)app.menu_title="TACTICS";
		else app.menu_title="Tactics";

		add_menu(new Delegate(menu_tactics_ctrl),new Delegate(menu_tactics_draw),new Delegate(menu_tactics_ret));
	}
	void menu_tactics_ctrl(GameLib app){
		int		v,i,n,up;
		int		ctrl_flg=0;

		// Touching a new row selects it and sets ctrl_flg=2 so the list cursor is refreshed.
		// Touching the current row sets ctrl_flg=1, which acts as confirm.
		if(((app.joyCnt&1225L)==0)&&((app.joyTrg&258048L)!=0)){
			i=get_sc_key_idx(app.joyTrg&258048L);
			if(app.selSys!=i){
				app.selSys=(sbyte)i;
				sel_ctrl_sub_init(app,0,(sbyte)app.selSys,(sbyte)(app.player_max+1),1,1);
				snd_req_sub(app,KEY_DIR_1,1);
				ctrl_flg=2;
			}
			else{
				ctrl_flg=1;
			}
		}

		if(ctrl_flg==2){
			tactics_cur_init(app);
		}

		// selGrp 0 means a row is being chosen; selGrp 1 means a tactic is being chosen in the
		// list.
		if(app.selGrp==0){
			if(ctrl_flg!=2){
				if(((app.joyTrg&_KEY_DIR_SELECT)!=0) || (ctrl_flg==1)){
					snd_req_sub(app,14,1);
					app.selGrp=1;
					tactics_cur_init(app);
				}
				else{
					if(ctrl_flg==0){
						i=app.selSys;
						app.selSys=sel_ctrl(app);
						if(i!=app.selSys){
							tactics_cur_init(app);
						}
					}
				}
			}
		}
		else{
			if(ctrl_flg==0){
				app.itemIdx=item_list_ctrl(app,app.itemIdx,app.itemIdxSta,0,5,0);
				if(((app.joyTrg&_KEY_DIR_SELECT)!=0)){
					snd_req_sub(app,14,1);
					// Row 0 writes the chosen tactic into scr_hensu[1013+id] for every party
					// member. Any other row writes it only for slot selSys-1; for example, selSys
					// 2 uses the id at scr_hensu[270].
					if(app.selSys==0){
						i=0;
						for(;i<app.player_max;i++){
							v=app.scr_hensu[269+i];
							app.scr_hensu[1013+v]=(short)app.itemIdx;
						}
					}
					else{
						v=app.scr_hensu[269+app.selSys-1];
						app.scr_hensu[1013+v]=(short)app.itemIdx;
					}
					app.selGrp=0;
				}
				else{
					item_csr_ctrl(app,5,app.have_item_list_max,1);
					drag_button_idx_chk(0,app.itemIdxSta);
				}
			}
		}
	}
	void menu_tactics_draw(GameLib app){
		int		i,j,n,v;
		// Each tactic has three strings: title, description and action rates. The row labels show
		// entry tactic*3, the title.
		string[]	mess_tbl_j={
			"全力で戦う！",
			"スキルを多用する",
			"通常攻撃:○ スキル:◎ アイテム:×",
			"バランスよく！",
			"攻守バランス良く戦い、アイテムも使う",
			"通常攻撃:○ スキル:○ アイテム:○",
			"とにかく殴れ！",
			"通常攻撃のみで戦う",
			"通常攻撃:◎ スキル:× アイテム:×",
			"体力に注意！",
			"ＨＰを良くみて戦い、アイテムも使う",
			"通常攻撃:△ スキル:○ アイテム:△",
			"ガードを固めろ！",
			"防御・サポートに徹し、アイテムも使う",
			"通常攻撃:× 補助スキル:○ アイテム:△"};
		string[]	mess_tbl_e={
			"Go all out!",
			"Does not hold back on using skills.",
			"Normal attack: ○ Skill: ◎ Item: ×",
			"Balanced is best!",
			"Equally attacks, defends, and uses items.",
			"Normal attack: ○ Skill: ○ Item: ○",
			"Hew the enemy down!",
			"Uses only normal attacks.",
			"Normal attack: ◎ Skill: × Item: ×",
			"Monitor HP!",
			"Monitors HP and uses items if needed.",
			"Normal attack: △ Skill: ○ Item: △",
			"Lock it up!",
			"Guards and uses support skills with items.",
			"Normal attack: × Suppot Skill: ○ Item: △"};
		// Maps character id to an image index, so the ids drawn here must be 0..4.
		int[]	idx_tbl=new int[]{2,3,4,5,6};

		i=0;
		for(;i<app.player_max+1;i++){
			j=8;
			__setColor(app,0xffffff);
			setHutiColor(app,0);
			if(i==app.selSys){
				// The selected row gets a different flag value, extended with 65536 while the list
				// has focus.
				j=16392;
				__setColor(app,0xffff00);
				if(app.selGrp!=0)
					j|=65536;
				__setColor(app,0xffff00);
			}
			draw_win_cur_area(app,58,148+i*90,294,72,j,KEY_DIR_0+i);
			setFont(0,26);
			if(i==0){
				if(i!=app.selSys)__setColor(app,0x00ff00);
				if(japan)drawString_sub(app,"一括設定",205,171+i*90,5);
				else drawString_sub(app,"Unity settings",205,171+i*90,5);
			}
			else{
				n=app.scr_hensu[269+i-1];
				if(japan)drawString_sub(app,mess_tbl_j[app.scr_hensu[1013+n]*3],205,171+i*90,5);
				else drawString_sub(app,mess_tbl_e[app.scr_hensu[1013+n]*3],205+14,171+i*90,5);
			}
		}
		i=1;
		for(;i<app.player_max+1;i++){
			n=app.scr_hensu[269+i-1];
			v=idx_tbl[n];
			j=chr_ptn_idx_tbl[v][1];
			if(i==app.selSys){
				n=chr_pat_get_sub(app,app.image_ptn[v]+10,3,0);
			}
			else{
				n=chr_pat_get_sub(app,app.image_ptn[v]+10,2,0);
			}
			// chr_ptn holds six values per pattern. The third and fourth values centre the sprite
			// on x=80 and align its bottom to 200+i*90.
			n=(int)(n*(6));
			SprReqSub(shared_data.all_img[j],(int)(80-chr_ptn[n+2]/2),200+i*90-chr_ptn[n+3]+0,chr_ptn[n],chr_ptn[n+1],chr_ptn[n+2],chr_ptn[n+3],0,0,100,100,0,-1,0,100,100);
		}

		__setColor(app,0xffffff);
		if(japan)_drawString("行動確率　高◎←〇←△低　×しない",436,12);
		else _drawString("Action rate:　High ◎←〇←△ Low　×None",436,12);
		drag_area_set(0,378,68,524,600+10,0,KEY_DIR_ANA_ALL,5,1,524,100,0,102);

		i=-1;
		if(app.selGrp==0){
			i=-2;
		}
		if(japan)item_list_draw(app,378,118,524,100,0,102,app.have_item_list,mess_tbl_j,ref app.itemIdxSta,5,app.have_item_list_max,1,app.itemIdx,i,0,-1);
		else
		{
			setFont(0,25);
			item_list_draw(app,378,118,524,100,0,102,app.have_item_list,mess_tbl_e,ref app.itemIdxSta,5,app.have_item_list_max,1,app.itemIdx,i,0,-1);
			setFont(0,26);
		}
		if(app.selGrp==0){
			fillRectRGB(378,118,524,508,0x7f000000,0,1);
		}
	}
	/// <summary>
	/// The first back press returns from the list to row selection. The second leaves the screen
	/// with selSys=1, so the strategy cursor rests on Tactics.
	/// </summary>
	void menu_tactics_ret(GameLib app){
		if(app.selGrp!=0){
			app.selGrp=0;
			sel_ctrl_sub_init(app,0,app.selSys,app.player_max+1,1,1);
		}
		else{
			app.selSys=1;
			app.sftKeyChg2=0;
			app.sub_cock_draw_cancel_flg=0;
			if(japan)
				app.menu_title="STRATEGY";
			else app.menu_title="Strategy";
			kill_menu();
		}
	}
	/// <summary>
	/// Puts the list cursor on the row's current tactic (0 for the party row) and scrolls the
	/// five-row window to show it. For example, itemIdx 7 with start 0 moves the start to 3.
	/// </summary>
	void tactics_cur_init(GameLib app){
		if(app.selSys==0)app.itemIdx=0;
		else app.itemIdx=app.scr_hensu[1013+app.scr_hensu[269+app.selSys-1]];
		if(app.itemIdx>=app.itemIdxSta+5){
			app.itemIdxSta=app.itemIdx-5+1;
		}
		else if(app.itemIdx<app.itemIdxSta){
			app.itemIdxSta=app.itemIdx;
		}
		drag_button_init(0,1,524,100,app.have_item_list_max,5,1,app.itemIdxSta);
	}







	void menu_soubi_init(GameLib app){
		// When show_chr_sel is 0, the call only switches to character selection. A later call with
		// show_chr_sel set opens the screen itself, with five slot entries.
		if(app.show_chr_sel==0){
			app.sftKeyChg=3;
			app.sftKeyChg2=0;
			app.show_chr_sel=1;
			app.mnuFlg&=~16;
			sel_ctrl_sub_init(app,1,app.show_chr,app.player_max,1,1);
		}
		else{
			app.show_equ_sel=0;
			app.selEqu=0;
			app.selAsk=(sbyte)(0);
			app.genCnt=0;
			sel_ctrl_init(app,0,app.selEqu,5);
			int		n=app.scr_hensu[269+app.show_chr];
			app.sub_cock_draw_cancel_flg=1;
			menu_stat_img_set(app,n);
			if(japan)app.menu_title="EQUIPMENT";
			else app.menu_title="Equipment";
	
			app.itemIdx=0;
			app.itemIdxSta=0;
			soubi_list_set(app,app.scr_hensu[269+app.show_chr],app.selEqu);
			drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
	
			add_menu(new Delegate(menu_soubi_ctrl),new Delegate(menu_soubi_draw),new Delegate(menu_soubi_ret));
		}
	}
	void menu_soubi_ctrl(GameLib app){
		int		i,v,n,up;
		int		rv=0,ctrl_flg=0;

		// mnuFlg bit 0x80000 marks the auto-equip confirmation; while it is set, only the dialog
		// branch runs.
		if((app.mnuFlg&0x80000)==0){
			if(app.dialogFlg==0){
				int au_ctrl=0,au_push=0;

				if(((app.joyCnt&1225L)==0)){
					if(((app.joyTrg&126976L)!=0)){
						// Touch index 4 opens the confirmation. Any other index switches slot and
						// rebuilds the list. Touching the current slot enters the list if it is
						// not empty.
						i=get_sc_key_idx(app.joyTrg&126976L);
						if(i==4){
							snd_req_sub(app,14,1);
							app.selAsk=(sbyte)(1);
							app.selOdr=1;
							app.mnuFlg|=0x80000;
						}
						else{
							if(app.selEqu!=i){
								app.selEqu=(sbyte)i;
								sel_ctrl_init(app,0,app.selEqu,5);
								snd_req_sub(app,KEY_DIR_1,1);

								app.itemIdx=0;
								app.itemIdxSta=0;
								soubi_list_set(app,app.scr_hensu[269+app.show_chr],app.selEqu);
								drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
							}
							else{
								if(app.show_equ_sel==0 && app.have_item_list_max>0){
									snd_req_sub(app,14,1);
									app.show_equ_sel=1;
								}
							}
						}
						rv=1;
					}
					else{
						if(app.show_equ_sel==0){
							// The on-screen arrows set au_ctrl to 2 or 3, which changes the
							// character the same way as joyCnt bits 192.
							if(((app.joyTrg&_KEY_DIR_SC_UP)!=0)){
								au_ctrl=2;
							}
							else if(((app.joyTrg&_KEY_DIR_SC_DN)!=0 )){
								au_ctrl=3;
							}
						}
					}
				}
		
				if(rv==0){
					if(((app.joy&_KEY_DIR_ANA_ALL3)!=0) && drag_button_stat_chk(0)==0){
						v=app.itemIdx-app.itemIdxSta;
						analog_item_start_idx_move(app,2,224,296,94,0,app.have_item_list_max,4,1,ref app.itemIdxSta);
						app.itemIdx=app.itemIdxSta+v;
						drag_button_idx_chk(0,app.itemIdxSta);
					}
					else if(((app.joyTrg&512L)!=0)){
						snd_req_sub(app,14,1);
						app.selAsk=(sbyte)(1);
						app.selOdr=1;
						app.mnuFlg|=0x80000;
						app.sftKeyChg2=0;
					}
					else{
						if(app.show_equ_sel==0){
							if(((app.joyCnt&192L)!=0) || au_ctrl>=2){
								if(app.player_max>1){
									snd_req_sub(app,KEY_DIR_1,1);
									// Moves to the previous character with wraparound; for
									// example, show_chr 0 with three members becomes 2. Slot 4 has
									// no list, so its count is zeroed rather than rebuilt. The
									// return skips the rest of the frame.
									if(((app.joyCnt&128L)!=0) || au_ctrl==2){
										app.show_chr--;
										if(app.show_chr<0){
											app.show_chr=(sbyte)(app.player_max-1);
										}
									}
									else{
										app.show_chr++;
										if(app.show_chr>=app.player_max){
											app.show_chr=(sbyte)(0);
										}
									}
									app.genCnt=0;
									app.itemIdx=0;
									app.itemIdxSta=0;
									if(app.selEqu==4){
										app.have_item_list_max=0;
									}
									else{
										soubi_list_set(app,app.scr_hensu[269+app.show_chr],app.selEqu);
										drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
									}
								}
								return;
							}
						}
						ctrl_flg=(((app.joyTrg&_KEY_DIR_SELECT)==0)?0:1);
						v=app.itemIdx;
						app.itemIdx=item_list_ctrl(app,app.itemIdx,app.itemIdxSta,0,4,0);
						if(((app.joyTrg&_KEY_DIR_SELECT)!=0) || au_ctrl==1){
							if(app.show_equ_sel==0){
								// Confirming slot 4 opens the auto-equip confirmation instead of a
								// list.
								if(app.selEqu==4){
									snd_req_sub(app,14,1);
									app.selAsk=(sbyte)(1);
									app.selOdr=1;
									app.mnuFlg|=0x80000;

								}
								else{
									if(app.have_item_list_max>0){
										if(ctrl_flg==0){
											snd_req_sub(app,KEY_DIR_1,1);
										}
										else{
											snd_req_sub(app,14,1);
										}
										app.show_equ_sel=1;
										drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
									}
								}
							}
							else{
								if(app.have_item_list_max>0){
									// For slot 0, a non-9999 entry is packed before equipping: the
									// low byte of scr_hensu[1699+entry] plus 70 goes in the low
									// bits, and the high byte goes into bits 16 and up. For
									// example, 0x0203 gives (2<<16)|73. The list is then rebuilt
									// and joy_wait is set to 5.
									if(app.have_item_list[app.itemIdx]==9999 || app.selEqu<4){
										snd_req_sub(app,14,1);
										i=app.have_item_list[app.itemIdx];
										if(app.selEqu==0 && i!=9999){
											i=(sbyte)(app.scr_hensu[1699+app.have_item_list[app.itemIdx]]&0xff);
											i=((((sbyte)((app.scr_hensu[1699+app.have_item_list[app.itemIdx]]>>8)&0xff))&0xff)<<16)|((i&0xff)+70);
										}
										item_soubi(app,app.selEqu,i,app.scr_hensu[269+app.show_chr],-1,0);
										soubi_list_set(app,app.scr_hensu[269+app.show_chr],app.selEqu);
										app.itemIdx=0;
										app.itemIdxSta=0;
										app.show_equ_sel=0;
										drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
										app.joy_wait=5;
									}
								}
							}
						}
						else{
							// Moving the cursor while choosing a slot enters the list directly.
							if((app.show_equ_sel==0) && (v!=app.itemIdx)){
								if(app.have_item_list_max>0){
									app.show_equ_sel=1;
									drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
								}
							}
							else{
								if(app.show_equ_sel==0){
									i=app.selEqu;
									app.selEqu=sel_ctrl(app);
									if(i!=app.selEqu){
										app.itemIdx=0;
										app.itemIdxSta=0;
										if(app.selEqu==4){
											app.have_item_list_max=0;
										}
										else{
											soubi_list_set(app,app.scr_hensu[269+app.show_chr],app.selEqu);
											drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
										}
									}
								}
								else{
									item_csr_ctrl(app,4,app.have_item_list_max,1);
									drag_button_idx_chk(0,app.itemIdxSta);
								}
							}
						}
					}
				}
			}
		}
		else{
			if(((app.joyCnt&1225L)==0)){
				if(app.selAsk==1){
					if(((app.joyTrg&1572864L)!=0)){
						// Subtracting 7 turns the two touch keys into selOdr 0 or 1.
						i=get_sc_key_idx(app.joyTrg&1572864L)-7;
						if(app.selOdr!=i){
							app.selOdr=(sbyte)i;
							if(touch_mode==0){
								snd_req_sub(app,KEY_DIR_1,1);
							}
							else{
								ctrl_flg=1;
							}
						}
						else{
							ctrl_flg=1;
						}
					}
				}
				else{
					if(((app.joyTrg&_KEY_DIR_9)!=0)){
						ctrl_flg=1;
					}
				}
			}

			if(((app.joyTrg&(_KEY_DIR_SELECT|_KEY_DIR_SOFT1))!=0) || ctrl_flg!=0){
				if(((app.joyTrg&_KEY_DIR_SELECT)!=0) || ctrl_flg!=0){
					snd_req_sub(app,14,1);
					if(app.selAsk==1){
						// A nonzero selOdr applies saikyou_soubi_set to every member counted by
						// player_num_get; zero applies it only to the shown character. selAsk 2
						// then shows the result and the list is refreshed.
						if(app.selOdr!=0){
							i=0;
							for(;i<player_num_get(app);i++){
								n=app.scr_hensu[269+i];
								saikyou_soubi_set(app,n,0);
							}
						}
						else{
							n=app.scr_hensu[269+app.show_chr];
							saikyou_soubi_set(app,n,0);
						}
		
						app.selAsk=2;
						app.itemIdx=0;
						app.itemIdxSta=0;
						app.item_use_mode=0;
						if(app.selEqu==4){
							app.have_item_list_max=0;
						}
						else{
							soubi_list_set(app,app.scr_hensu[269+app.show_chr],app.selEqu);
							drag_button_init(0,1,376,88,app.have_item_list_max,4,1,app.itemIdxSta);
						}
					}
					else if(app.selAsk==2){
						// A second confirm closes the dialog and sets sftKeyChg2 to 21.
						app.mnuFlg&=~0x80000;
						app.selAsk=0;
						app.selOdr=0;
						app.sftKeyChg2=21;
					}
				}
				else if(((app.joyTrg&_KEY_DIR_SOFT1)!=0)){
					// SOFT1 closes the dialog without applying anything.
					snd_req_sub(app,KEY_DIR_3,1);
					app.mnuFlg&=~0x80000;
				}
				app.cptDrw|=2;
			}
			else if(((app.joyCnt&9L)!=0) && app.selAsk==1){
				snd_req_sub(app,KEY_DIR_1,1);
				app.selOdr=(sbyte)((app.selOdr+1)&1);
			}
		}
	}
}
