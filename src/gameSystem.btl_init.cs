/*
 * Sets up and tears down battle state on the shared GameLib: btl_init zeroes or marks empty every
 * per-battle table and counter, and btl_chr_make then appends one combatant at a time into slot
 * btl_chr_max. Players must be made before enemies, because enemy model, shadow and texture slots
 * are numbered by bano minus btl_ply_max. btl_chr_pos_set assigns front or back rows from the
 * areas btl_chr_make stored, and btl_chr_img_init destroys the models, textures and effect objects
 * the battle created. btl_chr_img_set caches up to six enemy images, and btl_attack_dat_set primes
 * the timing and phase values for a normal attack by the character at the head of the action
 * queue.
 */
using UnityEngine;

public partial class gameSystem : MonoBehaviour {
    /// <summary>
    /// Rows are screen anchors picked by an index derived from a combatant's area and size in
    /// btl_chr_make; column 0 is the centre x and column 1 the centre y.
    /// </summary>
    private short[][] btl_chr_cen_pos_tbl;

    /// <summary>
    /// Runs once per battle before any btl_chr_make call, since it zeroes btl_chr_max, btl_ply_max
    /// and btl_emy_max, which btl_chr_make uses as its append index. Loop bounds follow table
    /// sizes: 12 combatant slots, 8 effect slots, 4 party slots, 6 enemy slots.
    /// </summary>
    private void btl_init(gameSystem.GameLib app){
        int i;

        for(i=0;i<12;i++){
            // Pattern values of -1 mark a slot as having no drawable character; btl_chr_pos_set
            // treats an enemy with a negative pattern as back row.
            app.btl_chr_ptn[i]=-1;
            app.btl_chr_hp_max[i]=0;
            app.btl_chr_hp[i]=0;
            app.btl_chr_hp_write[i]=0;
            app.btl_chr_sp[i]=0;
            app.btl_chr_sp_write[i]=0;
            app.btl_chr_sp_max[i]=0;
            app.btl_chr_str[i]=0;
            app.btl_chr_str2[i]=0;
            app.btl_chr_atk2[i]=0;
            app.btl_chr_def[i]=0;
            app.btl_chr_def2[i]=0;
            app.btl_chr_agl[i]=0;
            app.btl_chr_agl2[i]=0;
            app.btl_chr_mnd[i]=0;
            app.btl_chr_mnd2[i]=0;
            app.btl_chr_mdef[i]=0;
            app.btl_chr_mdef2[i]=0;
            app.btl_chr_str_keep[i]=0;
            app.btl_chr_def_keep[i]=0;
            app.btl_chr_mnd_keep[i]=0;
            app.btl_chr_mdef_keep[i]=0;
            app.btl_chr_agl_keep[i]=0;
            app.btl_chr_stat[i]=0;
            app.btl_chr_size[i]=0;
            app.btl_chr_area[i]=0;
            app.btl_chr_pos[i]=0;
            app.btl_chr_ptn_chg[i]=-1;
            app.btl_act_que_time_cnt[i]=0;
            app.btl_act_que_tbl[i]=0;
            app.btl_chr_turn[i]=0;
            app.btl_ref_draw_time[i]=0;
            app.btl_chr_vector[i]=0;
            app.over_kill_num[i]=0;
            app.renkei_atk_chr_idx[i]=0;
            app.btl_chr_lv[i]=0;
            app.btl_chr_ptn_chg_req[i]=-1;

            btl_chr_clear(app, i);

            app.btl_chr_flg2[i]=0;
            app.btl_chr_flg3[i]=0;
            app.nor_atk_hit_flg[i]=false;
            app.nor_atk_cri_flg[i]=false;
            app.renkei_atk_hit_flg[i]=false;
            app.renkei_atk_clr_flg[i]=false;
            app.action_two_flg[i]=false;
            app.buki_kouka_chk_flg[i]=false;
            app.btl_chr_drain_damage[i]=0;
            app.btl_chr_stat_chg_flg[i]=0;
            app.btl_chr_rijene_per[i]=0;
            app.btl_chr_mrijene_per[i]=0;
            // Colour multipliers start at 1.0 for red, green and blue, and btl_chr_make passes
            // these values on to g3d_col_set_chr.
            app.btl_chr_col[i,0]=1.0f;
            app.btl_chr_col[i,1]=1.0f;
            app.btl_chr_col[i,2]=1.0f;
            app.btl_chr_nor_atk_plus[i]=0;
        }
        for(i=0;i<8;i++){
            app.btl_efe_obj_id[i]=null;
            app.btl_efe_obj_id_ijou[i]=null;
        }
        for(i=0;i<4;i++){
            app.lvup_cnt[0][i]=0;
            app.lvup_cnt[1][i]=0;
            app.lvup_cnt[2][i]=0;
            app.lvup_ani[0][i]=0;
            app.lvup_ani[1][i]=0;
            app.lvup_ani[2][i]=0;
            // The party order is copied from script variables 269 to 272, the same table that
            // btl_chr_make and btl_chr_pos_set index by slot to find which party member occupies
            // it.
            app.keep_chr_narabi[i]=(sbyte)app.scr_hensu[269+i];
            app.btl_chr_ofs_y[i]=0;
            app.btl_chr_ofs_x[i]=0;
            app.btl_chr_ptn_cancel_cnt[i] =0;
            app.death_dam_req_flg[i]=false;
            app.brain_action_time[i]=0;
            app.auto_brain_hosei_chk[i]=0;
        }
        for(i=0;i<6;i++){
            // Each of the five enemy skill entries starts at -120 rather than 0, so an unset entry
            // can be told apart from a real value of zero.
            app.btl_emy_skill[i][0]=-120;
            app.btl_emy_skill[i][1]=-120;
            app.btl_emy_skill[i][2]=-120;
            app.btl_emy_skill[i][3]=-120;
            app.btl_emy_skill[i][4]=-120;
            app.btl_mst_skl_tbl_no[i]=0;
            app.btl_chr_death_turn[i]=0;
            app.skill_fore_use_flg[i]=0;
            app.btl_emy_atk_tag[i]=0;
            app.dam_bar_write_flg[i]=false;
            app.steal_end_chk[i][0]=false;
            app.steal_end_chk[i][1]=false;
            app.steal_end_chk[i][2]=false;
            app.btl_mon_name[i]="";
            app.stat_icon_draw_time[i]=0;
            app.area_emy_idx_tbl[i]=-1;
            app.tokkou_exec_idx[i]=-1;
            app.btl_efe_obj_id_emy[i]=null;
        }
        // On a retry, the boss glow object and the ten tag effect objects are kept, so they are
        // neither nulled nor leaked; btl_chr_img_init is where they get destroyed.
        if(app.btl_retry_flg==0){
            app.lboss_gokou_id=null;
            for(i=0;i<10;i++){
                app.btl_efe_obj_id_tag[i]=null;
            }
        }
        for(i=0;i<20;i++){
            for(int j=0;j<6;j++){
                app.btl_mon_ev_cnt[j][i]=0;
                app.btl_mon_ev_chk[j][i]=false;
            }
        }

        get_skill_tbl_clear(app);

        for(i=0;i<20;i++){
            for(int j=0;j<6;j++){
                app.monster_dat_tbl[j][i]=0;
            }
        }


        // The damage request table has 180 entries; fields 0, 3 and 6 use -1 as empty and the
        // others start at 0, and each entry has six damage digit records with -1 for both position
        // fields.
        for(i=0;i<180;i++){
            app.req_dam_tbl[i][0]=-1;
            app.req_dam_tbl_num[i]=0;
            app.req_dam_tbl[i][2]=0;
            app.req_dam_tbl[i][3]=-1;
            app.req_dam_tbl[i][6]=-1;
            app.req_dam_tbl[i][4]=0;
            app.req_dam_tbl[i][5]=0;
            app.req_dam_tbl[i][7]=0;
            app.btl_tag_set_tbl[i]=-1;
            for(int j=0;j<6;j++){
                app.btl_dam_moji[i][j][0]=-1;
                app.btl_dam_moji[i][j][1]=-1;
                app.btl_dam_moji[i][j][2]=0;
            }
        }
        for(i=0;i<50;i++){
            app.btl_obj_ani_req[i]=null;
            // Fresh request objects are allocated here because btl_chr_img_init sets all 50
            // entries to null; any use of btl_obj_ani_req after teardown and before this reinit
            // would dereference null.
            app.btl_obj_ani_req[i]=new ObjAniReq();
            app.btl_obj_ani_req[i].obj_idx=-1;
            app.btl_obj_ani_req[i].mode=0;
            app.btl_obj_ani_req[i].wait=0;
            app.btl_obj_ani_req[i].fade_time=0;
            app.btl_obj_ani_req[i].ani_name="";
            app.obj_ani_end_req_dat[i, 0]=-1;
            app.obj_ani_end_req_dat[i, 1]=0;
            app.obj_ani_end_req_name[i]="";
            app.chr_ani_end_req[i, 0]=-1;
            app.chr_ani_end_req[i, 1]=0;
            app.chr_ani_end_req[i, 2]=0;
        }
        // The alpha, colour and scale request queues hold 30 rows each; every field is set to -1
        // so no row reads as a pending request.
        for(i=0;i<30;i++){
            for(int j=0;j<5;j++){
                app.btl_chr_alpha_req[i, j]=-1;
            }
        }
        for(i=0;i<30;i++){
            for(int j=0;j<7;j++){
                app.btl_chr_color_req[i, j]=-1;
            }
        }
        for(i=0;i<30;i++){
            for(int j=0;j<6;j++){
                app.btl_chr_scale_req[i, j]=-1;
            }
        }
        for(i=0;i<10;i++){
            app.draw_2d_req_efe_tbl[i][0]=-1;
            app.draw_2d_req_efe_tbl[i][1]=-1;
            app.draw_2d_req_efe_tbl[i][2]=-1;
        }

        mov_rol_req_reset(app);
        btl_msg_log_clear(app);
        efe_all_reset(0, 0);
        app.req_sound[0]=-1;
        app.req_sound[1]=0;
        app.btl_ply_max=0;
        app.btl_emy_max=0;
        app.btl_chr_max=0;
        app.btl_mst_max=0;
        app.btl_chr_death=0;
        app.btl_ply_death=0;
        app.btlemyTime=0;
        app.btlaniTime=0;
        app.btldeathTime=0;
        app.btl_moji_flg=0;
        // The action station time and the attack damage rate start at 1, not 0, unlike most
        // counters reset here.
        app.btl_act_stn_time=1;
        app.btl_damage_point=0;
        app.forward_cnt=0;
        app.back_cnt=0;
        app.other_flg=0;
        app.Attack_Target=0;
        app.get_item_cnt=0;
        app.efe_draw_flg=0;
        app.battle_efe_idx=-1;
        app.moji_time=0;
        app.dam_ani_time=0;
        app.loop_exp_point=0;
        app.rare_percentage_up=0;
        shared_data.alpha_mode =0;
        app.dam_draw_position=0;
        app.reflect_cnt=0;
        app.reflect_cnt_keep=0;
        app.btl_get_exp=0;
        app.btl_get_gold=0;
        app.btl_get_skill_point=0;
        app.btl_get_exp_bonus=app.btl_get_gold_bonus=app.btl_get_skill_point_bonus=0;
        app.keep_get_sp=0;
        app.skl_combo_num=0;
        app.skl_combo_draw_num=app.skl_combo_draw_num_sub=0;
        app.double_atk_death_time=-1;
        app.atk_dam_late=1;
        app.result_wait=0;
        app.get_item_wait=0;
        app.kakuri_chr_idx=0;
        app.btl_warp_flg=0;
        app.btl_all_trun=0;
        app.use_zoku_max=0;
        shared_data.btl_scr_ofs_x =0;
        shared_data.btl_scr_ofs_spd =0;
        shared_data.btl_scr_ofs_x_sub =0;
        app.btl_scr_mode=0;
        app.keep_bgm_wait=0;
        app.get_bskill_num=-1;
        app.dam_req_idx_max=app.tag_set_idx_max=app.snd_set_idx_max=0;
        // Draw alpha starts at 100, which reads as fully opaque if it is a percentage like the
        // enemy draw rate used in btl_chr_make.
        app.draw_req_alpha=100;
        app.skl_combo_draw_num_max=0;
        app.result_phase=0;
        app.takara_op_ani_wait=0;
        app.takara_op_end=false;
        app.btl_menu_flg=false;
        app.btl_esc_flg=false;
        app.btl_all_esc_flg=false;
        app.btl_end_flg=false;
        app.back_draw=false;
        app.ncall_flg=false;
        shared_data.back_shake =0;
        app.attack_hit_flg=false;
        app.draw_dam_num_chk=false;
        app.battle_flg=true;
        app.btl_auto_flg=app.btl_auto_flg_keep=false;
        app.battle_end_flg=false;
        shared_data.now_effect_draw_flg=0;
        app.chr_move_flg=false;
        app.flash_req_flg=false;
        app.btl_ranaway_flg=false;
        app.btl_auto_flg_chg_chk_flg=false;
        app.kaiwa_flg=false;
        app.auto_moji_non_kasoku_flg=false;
        // The preemptive and surprise attack flags survive a retry, so a retried battle keeps the
        // same opening condition.
        if(app.btl_retry_flg==0){
            app.sensei_flg=app.fuiuchi_flg=false;
        }
        app.kakuri_chk_flg=false;
        app.act_chr_flg=false;
        app.btl_result_flg=false;
        app.res_bonus_end_flg=false;
        app.btl_skl_msg_flg=false;
        app.bcombo_ply_flg=false;
        app.hoshoku_flg=false;
        app.repeat_flg=false;
        app.repeat_end_flg=false;
        app.zenmetu_flg=false;
        app.skill_eisyou_flg=false;
        app.time_stop_flg=0;
        app.time_stop_idx_max=0;
        // All eight time stop entries use -1 in both fields to mark them unused, and the count of
        // used entries starts at 0.
        for(i=0;i<8;i++){
            app.time_stop_data[i][0]=-1;
            app.time_stop_data[i][1]=-1;
        }
        app.tag_cur_pos_max=0;
        app.dam_ref_cnt=0;
        app.turn_command_ret_flg=0;
        app.auto_lock_flg=false;
        app.turn_end_flg=0;
        app.skill_dam_up_flg=false;
        app.atk_critical_flg=false;
        app.btl_turn_cnt=0;
        app.command_ini_wait_time=0;
        app.btl_act_chr_idx=-1;
        app.turn_command_idx=0;
        app.turn_stat_chk_cnt=0;
        app.ncall_idx=0;
        app.btl_counter_use_idx=-1;
        app.btl_emy_sum_damage=0;
        app.btl_skill_idx_bak=-1;
        app.btl_exp_up_flg=false;
        app.btl_gold_up_flg=false;
        app.btl_sp_up_flg=false;
        app.btl_emy_efe_idx=-1;
        app.emy_draw_add_cnt=0;
        app.yell_chr_del_flg=true;
        app.ambient_light_chg_tim=0;
        app.skl_effect_on=false;
        app.boss_cam_flg=false;
        app.boss_ring_roll_num=app.boss_ring_roll_num2=1.0f;
        app.bcombo_num_idx=0;
        app.btl_shouhi_agp_num=0;
        app.b_menu_act_time=app.b_menu_act_time_now=0;
        GSYS.emy_tex_png_flg=false;
        app.effect_set_flg=false;
        app.stan_button_draw_time=0;
        app.stan_button_ani_time=0;
        app.btl_total_dam=0;
        app.btl_toppa_klv=0;
        app.btl_get_kp=0;
        app.motion_chg_wait=0;
        app.chr_hanten_reset_flg=false;
        app.stan_moji_draw_flg=false;
        app.stan_button_draw_flg=false;
        app.non_tex_load_flg=false;
    }
    /// <summary>
    /// Appends a combatant at index btl_chr_max and advances that counter at the end, so the caller
    /// controls the slot layout by call order. chr_flg of 0 makes a player and any other value
    /// makes an enemy; img carries the image number in bits 0 to 7 and a colour number in bits 8 to
    /// 15, or is negative for no model.
    /// </summary>
    private void btl_chr_make(
        gameSystem.GameLib app,
        int chr_flg,
        int hpmax,
        int hp,
        int spmax, 
        int sp,
        int str,
        int str2,
        int def,
        int vit,
        int mnd,
        int mdef,
        int agl,
        int img,
        int ptn,
        int stat,
        int size,
        int area,
        int lv,
        int flg //未使用
    ){
        int i;
        int j;
        int bano;

        bano=app.btl_chr_max;

        if(chr_flg == 0)app.btl_ply_max++;
        else            app.btl_emy_max++;

        // Stats are clamped so none is below 1 or above 32000, which lets each one fit in a short.
        // def is raised only when it equals 0, so a negative def passes through unchanged. HP is
        // capped at 99999999 but has no lower limit.
        if(agl < 1)     agl = 1;
        if(str < 1)     str = 1;
        if(def == 0)    def = 1;
        if(vit < 1)     vit = 1;
        if(mnd < 1)     mnd = 1;
        if(mdef < 1)    mdef = 1;

        if(agl >= 32000)agl = 32000;
        if(str >= 32000)str = 32000;
        if(def >= 32000)def = 32000;
        if(vit >= 32000)vit = 32000;
        if(mnd >= 32000)mnd = 32000;
        if(mdef >= 32000)mdef = 32000;
        if(hpmax >= 99999999)hpmax = 99999999;
        if(hp >= 99999999)hp = 99999999;
        if(spmax >= 32000)spmax = 32000;
        if(sp >= 32000)sp = 32000;

        app.btl_chr_ptn[bano]=ptn;
        app.btl_chr_hp_max[bano]=hpmax;
        app.btl_chr_hp[bano]=hp;
        app.btl_chr_hp_write[bano]=hp;
        app.btl_chr_sp_max[bano]=spmax;
        app.btl_chr_sp[bano]=sp;
        app.btl_chr_sp_write[bano]=sp;
        app.btl_chr_str[bano]=(short)str;
        app.btl_chr_str2[bano]=(short)str2;
        app.btl_chr_def[bano]=(short)def;
        app.btl_chr_vit[bano]=(short)vit;
        app.btl_chr_mnd[bano]=(short)mnd;
        app.btl_chr_mdef[bano]=(short)mdef;
        app.btl_chr_agl[bano]=(short)agl;

        // The keep copies record the clamped base values before any buffs, so later stat changes
        // can be measured against or restored from them.
        app.btl_chr_str_keep[bano]=app.btl_chr_str[bano];
        app.btl_chr_def_keep[bano]=app.btl_chr_def[bano];
        app.btl_chr_mnd_keep[bano]=app.btl_chr_mnd[bano];
        app.btl_chr_mdef_keep[bano]=app.btl_chr_mdef[bano];
        app.btl_chr_agl_keep[bano]=app.btl_chr_agl[bano];

        app.btl_chr_size[bano]=(short)size;
        app.btl_chr_area[bano]=(short)area;
        app.btl_chr_lv[bano]=(sbyte)lv;

        // btl_chr_stat is written after btl_chr_clear, so whatever the clear does to this slot
        // cannot discard the status passed in.
        btl_chr_clear(app, bano);

        app.btl_chr_stat[bano]=(short)stat;

        // The status bits 0x0200 and 0x0400 apply only to players; each sets up a status counter
        // and then overwrites counter 1 or 2 with a script variable for that party member, read
        // from 920 or 960 plus the member number. For example, member 2 with bit 0x0400 set reads
        // variable 962.
        if(chr_flg==0){
            if((app.btl_chr_stat[bano]&0x0200)!=0){
                stat_counter_set(app, bano, 1,3,5);
                app.btl_chr_stat_counter[bano][1]=(sbyte)app.scr_hensu[920+app.scr_hensu[269+bano]];
            }
            if((app.btl_chr_stat[bano]&0x0400)!=0){
                stat_counter_set(app, bano, 2,3,5);
                app.btl_chr_stat_counter[bano][2]=(sbyte)app.scr_hensu[960+app.scr_hensu[269+bano]];
            }

            if((app.btl_chr_stat[bano]&0x8000)!=0){
                app.btl_chr_flg2[bano]|=0x04; //フラグ拒否系
            }
        }

        // For example, img 0x0305 gives image number 5 and colour 3, while img -1 gives image
        // number -1 and the shifted colour bits of a negative value.
        app.btl_chr_img_no[bano]=(short)(img>=0?(img&0x00FF):-1);
        app.btl_chr_col_no[bano]=(short)((img>>8)&0x00FF);
        if(img<0){
            app.btl_chr_img_idx[bano]=(short)img;
        }else if(app.btl_short_cut_num<16){
            app.btl_chr_img_idx[bano]=btl_chr_img_set(app, img, 0, bano);
            app.btl_chr_ptn[bano]=(short)(493+(app.btl_chr_img_idx[bano]-23));

            // The object slot is 8 plus the enemy's own index, so the first enemy after three
            // players uses object 8 and shadow 44.
            btl_mon_fbx_road(app, app.btl_chr_img_no[bano], app.btl_chr_col_no[bano], bano-app.btl_ply_max, area-4);
            // No shadow is loaded when script variable 317 equals 87 or 94, or when shadow_use_flg
            // is set; btl_chr_img_init follows shadow_use_flg when deciding whether to free
            // objects 44 to 49.
            if(app.scr_hensu[317]!=87 && app.scr_hensu[317]!=94 && !app.shadow_use_flg){
                GSYS.fbx_data_read(44+(bano-app.btl_ply_max), "cha/S");
                GSYS.obj_parent_set(8+(bano-app.btl_ply_max), 44+(bano-app.btl_ply_max), "shadow");
            }
            g3d_col_set_chr(app, bano, app.btl_chr_col[bano,0], app.btl_chr_col[bano,1], app.btl_chr_col[bano,2], 1.0f, 0);

            if(GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)]!=null){
                GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)].animation.playAutomatically=false;
                GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)].animation.Stop(anime_name_tbl[0]);
            }
            
            if(GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)]!=null){
                // Image numbers 21 and 29 use all 15 entries of the animation layer table, while
                // every other enemy model uses only the first 9.
                if(app.btl_chr_img_no[bano]==21 || app.btl_chr_img_no[bano]==29){
                    for(j=0;j<15;j++){
                        GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)].animation[emy_anime_name_tbl[j]].layer = emy_anime_layer_tbl[j];
                    }
                }else{
                    for(j=0;j<9;j++){
                        GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)].animation[emy_anime_name_tbl[j]].layer = emy_anime_layer_tbl[j];
                    }
                }
            }
            if(GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)]!=null){
                GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)].animation.Play(emy_anime_name_tbl[1]);
                GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)].animation.Stop(emy_anime_name_tbl[5]);
            }
            if(GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)]!=null){
                // The idle clip starts at a random offset so enemies sharing a model do not
                // animate in step; with a non-negative srnd the offset is between 0.00 and 0.19
                // seconds.
                AnimationState state = GSYS.cobj_data_obj[8+(bano-app.btl_ply_max)].animation["wait00"];
                state.time = (srnd(app)%20) / 100.0f;
            }
        }
        // The position index starts from the area passed in, before the area of 10 or more is
        // stored as 4 and the edge width flag 0x04000000 is set.
        i=area;
        if(area>=10){
            app.btl_chr_area[bano]=4;
            app.btl_chr_flg2[bano]|=0x04000000; //端の横幅評価
        }

        // Enemy size shifts the index into the position table: size 1 in area 5 gives 5-4+14 = 15;
        // sizes 2, 4 and 6 add 37, so size 2 in area 6 gives 43 and is drawn 225 by 300; size 7 in
        // area 10 keeps index 10; size 8 adds 55.
        if(chr_flg != 0){
            app.btl_chr_width[bano]=70;
            app.btl_chr_height[bano]=150;
            app.btl_chr_pos_ofsz[bano]=0;
            if(app.btl_chr_size[bano]==1){
                app.btl_chr_width[bano]=150;
                i=i-4+14;
            }else if(app.btl_chr_size[bano]==4 || app.btl_chr_size[bano]==6 || app.btl_chr_size[bano]==2){
                i=i-4+41;
                if(app.btl_chr_size[bano]==2){
                    app.btl_chr_width[bano]=225;
                    app.btl_chr_height[bano]=300;
                }
            }else if(app.btl_chr_size[bano]==7){
                if(area != 10){
                    i=i-4+14;
                }
            }else if(app.btl_chr_size[bano]==8){
                i=i-4+59;
            }
        }else{
            app.btl_chr_width[bano]=70;
            app.btl_chr_height[bano]=203;
            app.btl_chr_pos_ofsz[bano]=0;
        }

        // The foot y is the centre y plus half the height. For a player, height 203 gives 203>>1 =
        // 101 below the centre. For an enemy the half height is scaled by emy_draw_rate_get as a
        // percent, so height 150 at rate 80 gives 75*80/100 = 60, and the top y is set the same
        // distance above the centre.
        if(chr_flg == 0){
            app.btl_chr_down_x[bano]=btl_chr_cen_pos_tbl[i][0];
            app.btl_chr_down_y[bano]=(short)(btl_chr_cen_pos_tbl[i][1]+(app.btl_chr_height[bano]>>1));
            app.btl_chr_cen_x[bano]=btl_chr_cen_pos_tbl[i][0];
            app.btl_chr_cen_y[bano]=btl_chr_cen_pos_tbl[i][1];
        }else{
            app.btl_chr_down_x[bano]=btl_chr_cen_pos_tbl[i][0];
            app.btl_chr_down_y[bano]=(short)(btl_chr_cen_pos_tbl[i][1]+((app.btl_chr_height[bano]>>1)*emy_draw_rate_get(app, bano)/100));
            app.btl_chr_top_y[bano]=(short)(btl_chr_cen_pos_tbl[i][1]-((app.btl_chr_height[bano]>>1)*emy_draw_rate_get(app, bano)/100));
            app.btl_chr_cen_x[bano]=btl_chr_cen_pos_tbl[i][0];
            app.btl_chr_cen_y[bano]=btl_chr_cen_pos_tbl[i][1];
        }
        app.btl_chr_max++;
    }
    /// <summary>
    /// Must run after every btl_chr_make call and only once per battle, because forward_cnt and
    /// back_cnt are only increased here and are zeroed by btl_init. Row 0 is front and row 1 is
    /// back.
    /// </summary>
    private void btl_chr_pos_set(gameSystem.GameLib app){
        short i;
        
        // Enemies in areas up to 6, or 10 and above, count as forward; others, and any enemy with
        // a negative pattern, count as back.
        for(i=0;i<app.btl_emy_max;i++){
            if(app.btl_chr_ptn[(i+app.btl_ply_max)] >= 0){
                if(app.btl_chr_area[i+app.btl_ply_max]<=6 || app.btl_chr_area[i+app.btl_ply_max]>=10){
                    app.forward_cnt++;
                }else{
                    app.back_cnt++;
                }
            }else{
                app.back_cnt++;
            }
        }
        
        for(i=0;i<app.btl_ply_max;i++){
            // A player's row comes from script variable 538 plus the member number, where 0 means
            // front and any other value means back.
            if(app.scr_hensu[538+app.scr_hensu[269+i]]==0){
                app.btl_chr_pos[i]=0;
            }else{
                app.btl_chr_pos[i]=1;
            }
        }
        for(i=0;i<app.btl_emy_max;i++){
            if(app.btl_chr_ptn[i+app.btl_ply_max]>=0){
                if(app.btl_chr_area[i+app.btl_ply_max]<=6 || app.btl_chr_area[i+app. btl_ply_max]>=10){
                    app.btl_chr_pos[i+app.btl_ply_max]=0;
                }else{
                    // If no enemy is forward, back area enemies are placed in row 0, so the enemy
                    // side always has a front row. Enemies with a negative pattern get no row here
                    // and keep the 0 set by btl_init.
                    if(app.forward_cnt==0){
                        app.btl_chr_pos[i+app.btl_ply_max]=0;
                    }else{
                        app.btl_chr_pos[i+app.btl_ply_max]=1;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Frees what the battle loaded, undoing btl_chr_make and btl_init. It empties the enemy image
    /// cache by setting mst_img_tbl back to -1, which btl_chr_img_set reads as free. It also
    /// destroys every effect object still held, including those a retry kept alive.
    /// </summary>
    private void btl_chr_img_init(gameSystem.GameLib app){
        int     i;

        image_delete(app, 17);
        image_delete(app, 18);
        image_delete(app, 32);
        image_delete(app, 7);
        image_delete(app, 37);
        for(i=0;i<6;i++){
            image_delete(app, 23+i);
        }
        for(i=0;i<6;i++){
            app.mst_img_tbl[i]=-1;
        }
        for(i=0;i<6;i++){
            // Character objects 0 to 5, 14 to 19 and shadows 36 to 41 are deleted only for slots
            // at or above sys_save[43], so lower slots keep their objects.
            if(i>=app.sys_save[43]){
                deleteGameObjectRec(0+i);
                deleteGameObjectRec(14+i);
                if(!app.shadow_use_flg){
                    deleteGameObjectRec(36+i);
                }
            }
        }
        deleteTexRec(145);
        if(app.btl_short_cut_num<16){
            for(i=0;i<6;i++){
                deleteGameObjectRec(8+i);
                if(!app.shadow_use_flg){
                    deleteGameObjectRec(44+i);
                }
                deleteTexRec(108+i);
            }
        }
        deleteGameObjectRec(27);

        // Only the references are dropped here; btl_init must allocate new request objects before
        // the next battle uses them.
        for(i=0;i<50;i++){
            app.btl_obj_ani_req[i]=null;
        }
        if(app.lboss_gokou_id!=null){
            Destroy(app.lboss_gokou_id);
            app.lboss_gokou_id=null;
        }
        for(i=0;i<10;i++){
            if(app.btl_efe_obj_id_tag[i]!=null){
                Destroy(app.btl_efe_obj_id_tag[i]);
                app.btl_efe_obj_id_tag[i]=null;
            }
        }
        for(i=0;i<8;i++){
            if(app.btl_efe_obj_id[i]!=null){
                Destroy(app.btl_efe_obj_id[i]);
                app.btl_efe_obj_id[i]=null;
            }
            if(app.btl_efe_obj_id_ijou[i]!=null){
                Destroy(app.btl_efe_obj_id_ijou[i]);
                app.btl_efe_obj_id_ijou[i]=null;
            }
        }
        for(i=0;i<6;i++){
            if(app.btl_efe_obj_id_emy[i]!=null){
                Destroy(app.btl_efe_obj_id_emy[i]);
            	app.btl_efe_obj_id_emy[i]=null;
            }
        }
    }
    /// <summary>
    /// Returns the image slot for an enemy image and reserves one if needed. The result is 17 for a
    /// negative image, 23+j for cache slot j, or -1 when all six slots are taken. A nonzero pal_flg
    /// skips the lookup and always takes a new slot. The key is the full img value from
    /// btl_chr_make, so the same image with another colour byte uses a separate slot.
    /// </summary>
    private short btl_chr_img_set(
        gameSystem.GameLib app, 
        int img_no, 
        int pal_flg, 
        int idx
    ){
        int j;
        int i = 0;
        int k;
        short ret=-1;

        if(img_no<0){
            ret=17;
        }else{
            j=0;
            if(pal_flg==0){
                for(j=0;j<6;j++){
                    if(app.mst_img_tbl[j]==img_no)
                    break;
                }
            }else{
                j=6;
            }
            k=6;
            // The matched branch adds pal_flg*6, but it is reached only when pal_flg is 0, so it
            // always returns 23+j.
            if(j<k){
                ret=(short)(23+j+pal_flg*6);
            }else{
                // A new slot is the first entry still -1; its four all_ptn values for pattern
                // 493+j are zeroed so the new image starts with no leftover pattern data.
                for(j=0;j<6;j++){
                    if(app.mst_img_tbl[j]<0)
                    break;
                }
                if(j<6){
                    app.mst_img_tbl[j]=(short)(img_no);
                    app.all_ptn[(493+(j*1))*4+0]=0;
                    app.all_ptn[(493+(j*1))*4+1]=0;
                    app.all_ptn[(493+(j*1))*4+2]=0;
                    app.all_ptn[(493+(j*1))*4+3]=0;

                    ret=(short)(23+j);
                }
                
            }
        }
        return ret;
    }
    /// <summary>
    /// Prepares a normal attack for the character at the head of the action queue,
    /// btl_act_que_tbl[0], and sets btl_pha to 4 for player action. It also marks that character's
    /// damage as already reset with flag 0x02.
    /// </summary>
    private void btl_attack_dat_set(gameSystem.GameLib app){
        int item_no;
        int item_atr;
        int ch_item;

        item_atr = item_no = -1;
        // The equipped item is script variable 514 plus the party member number; numbers of 70 and
        // above read field 1 of item_dat_tbl.
        ch_item = app.scr_hensu[269+app.btl_act_que_tbl[0]];
        if(app.scr_hensu[514+app.scr_hensu[269+app.btl_act_que_tbl[0]]]>=70){
            item_atr = item_dat_tbl[app.scr_hensu[514+ch_item]][1];
        }
        app.skillIdxSta = 0;
        app.startbtlaniTime = (sbyte)(app.btlaniTime = 8);
        app.atk_btl_wait = 5;
        // Auto battle shortens the animation: start time 4, animation time 2 and no attack wait,
        // instead of 8, 8 and 5 in manual play.
        if(app.btl_auto_flg){
            app.startbtlaniTime = 4;
            app.btlaniTime = 2;
            app.atk_btl_wait = 0;
            app.atk_auto_flg = true;
        }else{
            app.atk_auto_flg = false;
        }


        app.selBtl=5;
        app.btl_com_dat=1;
        app.btl_effect=13;
        app.btl_pha=4;//プレイヤー行動
        app.btl_chr_flg[app.btl_act_que_tbl[0]]|=0x02;//ダメージリセット済
    }
}
