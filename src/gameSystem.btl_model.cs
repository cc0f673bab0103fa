/*
 * Battle-side model handling for gameSystem: tables of animation names and per-model layers, chart
 * popup triggers, camera rows and attack timing, plus the routines that use them. A chart popup is
 * armed by btl_chart_draw_chk, which saves the current battle phase and switches to KEY_DIR_26;
 * btl_chart_draw then runs each frame until a key press restores that phase. btl_fbx_tex_release
 * and btl_fbx_tex_reset form a pair: the release sets GSYS.btl_release_tex_flg, and the reset
 * checks that flag to reload party and monster models and textures. btl_chr_fbx_road,
 * btl_chr_fbx_road_idx and btl_mon_fbx_road load models into GSYS slots, and obj_size_set reads
 * their bounds back into app.btl_chr_obj_size.
 */
using UnityEngine;

public partial class gameSystem {

    //////////////////////////////////////////////////////////////////
    //      Variable
    //////////////////////////////////////////////////////////////////




    private float[] monster_b_box_size;

    //  animation data
    private string[] anime_name_tbl = new string[]{
	    "cha_m_wait_01","cha_m_ready_01","cha_m_wait_01",
	    "cha_m_att_01",	"cha_m_damage_01",	"cha_m_dead_01",
	    "cha_c_att_01",	"cha_c_big_attack","cha_c_cast_01",
	    "cha_c_damage_01",	"cha_c_defence_01",	"cha_c_dodge_01",
	    "cha_c_ready2_01",
	    "c_cin_01","c_cin_02","c_cin_03","c_cin_04","c_cin_05","c_cin_06","c_cin_07","c_cin_08",
	    "c_cin_09","c_cin_10","c_cin_11","c_cin_12","c_cin_13","c_cin_14","c_cin_15","c_cin_16",
	    "c_cin_17","c_cin_18","c_cin_19","c_cin_20","c_cin_21","c_cin_6vic"};
    /// <summary>
    /// Four entries per anime_name_tbl entry, one per party model index 0-3, read as
    /// anime_layer_tbl[i * 4 + chr]. There must be a row for each anime_name_tbl entry.
    /// </summary>
    private short[] anime_layer_tbl = new short[] {
	0,2,1,3,
	0,2,1,3,
	0,2,2,1,
	0,1,1,3,
	0,2,2,3,
	0,2,2,3,
	0,1,2,3,
	0,3,2,2,
	0,3,1,3,
	0,1,1,3,
	0,2,2,3,
	0,2,2,3,
	0,1,1,3,
	0,3,1,2,
	0,1,2,3,
	0,1,3,3,
	0,1,1,1,
	0,2,2,1,
	0,3,1,2,
	0,3,3,2,
	0,1,2,3,
	0,1,2,0,
	0,1,2,2,
	0,1,2,3,
	0,2,1,3,
	0,1,2,2,
	0,3,1,2,
	0,1,1,2,
	0,3,1,2,
	0,2,1,3,
	0,1,2,1,
	0,3,2,2,
	0,3,2,1,
	0,3,2,2,
	0,3,1,1,
	0,2,2,2,
	0,0,0,0};

    //btl_chart_draw用
 private int[][] chart_chk_tbl = new int[GScript.CHK_CHART_MAX][]{
    	new int[3] {GSW.GSW_EVE_TALK_MR,1,0},
    	new int[3] {GSW.GSW_EVE_TALK_BEEL,1,49},
    	new int[3] {GSW.GSW_EVE_TALK_JINOH,1,69},
    	new int[3] {GSW.GSW_EVE_TALK_PAPI,1,64},
    	new int[3] {GSW.GSW_EVE_TALK_DOBACHI,1,120},
    	new int[3] {GSW.GSW_EVE_TALK_YUUHI,1,85},
    	new int[3] {GSW.GSW_EVE_TALK_AYCUBE,1,93},
    	new int[3] {GSW.GSW_EVE_TALK_AIE,1,61},
    	new int[3] {GSW.GSW_EVE_TALK_MINI,1,52},
    	new int[3] {GSW.GSW_EVE_TALK_SHIYUMU,1,45},
    	new int[3] {GSW.GSW_EVE_TALK_BON,1,74},
    	new int[3] {GSW.GSW_EVE_TALK_ZAGU,1,88},
    	new int[3] {GSW.GSW_EVE_TALK_MIMI,1,57},
    	new int[3] {GSW.GSW_EVE_TALK_MIMI,0,58}
    };

    /*
    バトルカメラのパラメータ
    ボス戦以外、ＮＯＲＭＡＬ、逃げ
    カメラ位置、カメラ角度、
    */
    private float[,] btl_cam_dat = new float[3,6]{
	{1.0f,2.4f, 5, 5, 180, 0},	//ＮＯＲＭＡＬ
	{0,10f, -11f, 46f, 0, 0},	//強揺れ
	{0, 1.6f, 5, 4, 180, 0}	//15 通常位置
    };

    /// <summary>
    /// Pairs of animation names, read by btl_chr_ani_ctrl as c_ani_name[mode * 2] (the state whose
    /// time is checked) and c_ani_name[mode * 2 + 1] (the state that must not be playing). With 24
    /// entries, mode must be 0 to 11.
    /// </summary>
    string[] c_ani_name = new string[24] {	//		戦闘時　構え　基本          投げ
	"chr_wait_01",	"chr_wait",
	"chr_att_1",	"none",
	"chr_damage",	"none",
	"chr_dead_02",	"none",
	"chr_att_1",	"none",
	"skl_up",	"none",
	"m_i12_motion10c",	"none",
	"chr_damage2",	"none",
	"m_def",    "none",
	"m_step1",  "none",
	"m_weak",	"none",
	"0",	"none",		
    };



    /// <summary>
    /// One row per model index from scr_hensu[269 + idx], read by btl_atk_snd_flg_set. Column 0 is
    /// the attack animation time that raises atk_hit_draw_flg, and column 1 is the time that raises
    /// atk_hit_draw_flg2; a -1 in column 1 turns off the second check for that row.
    /// </summary>
    private float[,] btl_atk_snd_req_tbl = new float[GData.CHR_NUM,2] {
        //主
	{0.3f,-1},
	{0.3f,-1},
	{0.3f,-1},
	{0.3f,-1},
        //敵
        {0.3f,-1},//01
        {0.3f,-1},
        {0.3f,-1},
        {0.3f,-1},//04
        {0.3f,-1},
        {0.3f,-1},
        {0.3f,-1},//07
        {0.3f,-1},//08

        {0.3f,-1},//09
        {0.3f,-1},
        {0.3f,-1},//11
        {0.3f,-1},
        {0.3f,-1},
        {0.3f,-1},
	{0.3f,-1},

	{0.3f,-1},	//17
    {0.3f,-1},	//18
	{0.3f,-1},
	{0.3f,-1},
	{0.3f,-1},	//21
    {0.3f,-1},	//22
	{0.3f,-1},

	{0.3f,-1},	//24	炎の巨人(ボス)
	{0.3f,-1},	//里親
	{0.3f,-1},	//親バーニンガイア
	{0.3f,-1},	//子１
	{0.3f,-1},	//子２
    {0.3f,-1},	//レア
    {0.3f,-1},

    {0.3f,-1},	//31
    {0.3f,-1},	//32

    {0.3f,-1},	//33	雷の巨人
    {0.3f,-1},	//34	本体
    {0.3f,-1},	//35	コア
    {0.3f,-1},	//36	レア
    {0.3f,-1},

    {0.3f,-1},	//37	氷の巨人
    {0.3f,-1},	//38	レア
    {0.3f,-1},

    {0.3f,-1},	//39	光の巨人
    {0.3f,-1},	//40	レア
    {0.3f,-1},

	{0.3f,-1},	//41	フチウオナーガ
	{0.3f,-1},	//42	レア
	{0.3f,-1},
    /////////////
    {-1,-1}
};


    //////////////////////////////////////////////////////////////////
    //      Global Function
    //////////////////////////////////////////////////////////////////

     /* ----------------------------------------------------------------
     *      バトルエフェクトサイズ取得
     * ----------------------------------------------------------------
     */

    float btl_efe_size_get(GameLib app,int idx)
    {
        // Party members (idx below btl_ply_max) keep a scale of 1. Enemies are scaled by their
        // btl_chr_size code, then capped at 3.5.
        float efe_scale = 1;
        if (idx >= app.btl_ply_max)
        {
            // Size code 2 gives 5.0 here, but the cap at the end always brings it down to 3.5.
            if (app.btl_chr_size[idx] == 2)
            {
                efe_scale = 5.0f;
            }
            else if (app.btl_chr_size[idx] == 4 || app.btl_chr_size[idx] == 6)
            {
                efe_scale = 2.0f;
            }
            else if (app.btl_chr_size[idx] == 1)
            {
                efe_scale = 2.0f;
            }
            // A big-enemy battle multiplies again, by a factor that depends on the code. Worked
            // results after the cap: codes 1, 4 and 6 give 2*2=4 and code 2 gives 5*1.6=8, all
            // capped to 3.5; any other code gives 1*3=3.
            if (app.big_emy_flg)
            {
                if (app.btl_chr_size[idx] == 1)
                {
                    efe_scale *= 2.0f;
                }
                else if (app.btl_chr_size[idx] == 4 || app.btl_chr_size[idx] == 6)
                {
                    efe_scale *= 2.0f;
                }
                else if (app.btl_chr_size[idx] == 2)
                {
                    efe_scale *= 1.6f;
                }
                else
                {
                    // Size codes not listed above start at 1, so they end at exactly 3.0 here.
                    efe_scale *= 3.0f;
                }
            }
            // The cap also applies outside big-enemy battles, where only code 2 (5.0) goes over
            // it.
            if (efe_scale > 3.5f)
            {
                efe_scale = 3.5f;
            }
        }
        return (efe_scale);
    }

    /* ----------------------------------------------------------------
     *      バトルチャート煽り複数箇所
     * ----------------------------------------------------------------
     */

    int btl_chart_draw_chk(GameLib app,int chk_no)
    {
        int ret = 0;
        // Each chart_chk_tbl row holds a scr_flg index, the value that flag must have, and the
        // pattern number to show. Two rows share GSW_EVE_TALK_MIMI, one matching 1 and one
        // matching 0.
        if (app.scr_flg[chart_chk_tbl[chk_no][0]] == chart_chk_tbl[chk_no][1])
        {
            // The current phase is saved in kepp_btl_pha so btl_chart_draw can restore it when the
            // player confirms.
            app.kepp_btl_pha = app.btl_pha;
            app.btl_pha = gameSystem.KEY_DIR_26;
            // The countdown starts at 5, and btl_chart_draw lowers it by one per call before it
            // accepts input.
            app.btl_chart_draw_cnt = 5;
            // Setting the flag to 2 matches neither 0 nor 1, so no row for this flag fires a
            // second time. That includes both GSW_EVE_TALK_MIMI rows.
            app.scr_flg[chart_chk_tbl[chk_no][0]] = 2;
	image_ptn_set_name_pngE(app,"set",gameSystem.KEY_DIR_18,null,-1,chart_chk_tbl[chk_no][2],gameSystem.KEY_ALL_WORK_IDX);
            // Returns 1 when the popup was armed and the phase changed, and 0 when the flag did
            // not match and nothing was changed.
            ret = 1;
        }
        return (ret);
    }

    /* ----------------------------------------------------------------
     *		バトルチャート煽り画面
     * ----------------------------------------------------------------
     */
    void btl_chart_draw(GameLib app)
    {
        int rate, rate2, rate3;

        // The zoom percentage grows as btl_chart_draw_cnt counts down, and reaches 100 when the
        // count is 0.
        rate = 100 - gameSystem.KEY_DIR_8 * app.btl_chart_draw_cnt;

        // The 1024x512 image is scaled to rate percent and centred on (480,320). At rate 100 it is
        // drawn at (-32, 64), because 480-512 = -32 and 320-256 = 64.
        rate2 = 1024 * rate / 100;
        rate3 = 512 * rate / 100;

        SprReq(shared_data.all_img[gameSystem.KEY_DIR_18], 480 - rate2 / 2, 320 - rate3 / 2, -1, -1, -1, -1, 0, 0, rate, rate, 0, -1, 0);

        // Input is only accepted after the zoom has finished, that is, when the counter has
        // reached 0.
        if (app.btl_chart_draw_cnt != 0)
        {
            app.btl_chart_draw_cnt--;
        }
        else
        {
            sys_key_req(gameSystem.KEY_DIR_0, -screen_ofx, -screen_ofy, screen_width, screen_height, 1, 2);
	// The prompt pattern 279 sits near the image's lower-right corner. It bobs 0 to 4 pixels
	// vertically as sysTim/4 cycles modulo 5.
	draw_ptn(app,279,480+(rate2/2) - 88,320+(rate3/2) - 70 + (app.sysTim / 4 % 5));
	// 決定
            if ((app.joyTrg & 5120L) != 0)
            {
                image_delete(app, gameSystem.KEY_DIR_18);
                // Puts back the phase saved by btl_chart_draw_chk and frees the chart image loaded
                // there under KEY_DIR_18.
                app.btl_pha = app.kepp_btl_pha;
                app.not_flip_cnt = 1;
            }
        }
    }
    /* ----------------------------------------------------------------
     *      バトルカメラパラメータセット
     * ----------------------------------------------------------------
     */

    int btl_default_cam_type_get(GameLib app,int mode)
    {
        int cam_type;
        // The boss camera takes priority. cam_type is 0, KEY_DIR_14, KEY_DIR_15 or KEY_DIR_0, and
        // set_3d_camera picks its row of btl_cam_dat (1 for KEY_DIR_14, 2 for KEY_DIR_15, else 0).
        if (app.boss_cam_flg)
        {
            cam_type = gameSystem.KEY_DIR_14; //btl_cam_datのインデックス
        }
        else if (!app.big_emy_flg)
        {
            cam_type = 0;
            // Outside boss and big-enemy battles, the KEY_DIR_15 row is used only while back_cnt
            // is zero or negative; otherwise row 0 is used.
            if (app.back_cnt <= 0)
                cam_type = gameSystem.KEY_DIR_15;
        }
        else
        {
            cam_type = gameSystem.KEY_DIR_0;
        }

        // With mode 0 the type is only recorded, not applied. Because now_def_cam_type is still
        // updated, a later call with the same type and a nonzero mode will not reapply the camera.
        if (app.now_def_cam_type != cam_type && mode != 0)
        {
            set_3d_camera(app, cam_type, 0, 0, 0);
        }
        app.now_def_cam_type = cam_type;
        return (cam_type);
    }

    /* ----------------------------------------------------------------
     *      バトル背景のリリース処理
     * ----------------------------------------------------------------
     */

    public void btl_fbx_tex_release(GameLib app)
    {
        int img_wk;

        // In battle, the release frees the textures and extra objects loaded for the battle, then
        // sets btl_release_tex_flg so btl_fbx_tex_reset knows to reload them. Outside battle, only
        // the party model slots are torn down.
        if (GSYS.game_btl_flg)
        {
            // non_tex_load_flg is set by btl_mon_fbx_road when a boss texture was not loaded. In
            // that case the texture slots are left untouched.
            if (!app.non_tex_load_flg)
            {
                // Slots 108 and up hold monster textures, which btl_mon_fbx_road writes at 108 +
                // enemy number.
                for (img_wk = 108; img_wk < 114; img_wk++)
                {
                    if (tex_tbl[img_wk] != null)
                    {
                        // Each slot is unloaded only when filled and is nulled afterward, so a
                        // repeat release skips it.
                        Resources.UnloadAsset(tex_tbl[img_wk]);

                        tex_tbl[img_wk] = null;
                    }
                }
                for (img_wk = 114; img_wk < 122; img_wk++)
                {
                    if (tex_tbl[img_wk] != null)
                    {
                        Resources.UnloadAsset(tex_tbl[img_wk]);
                        tex_tbl[img_wk] = null;
                    }
                }
                for (img_wk = 151; img_wk < 153; img_wk++)
                {
                    if (tex_tbl[img_wk] != null)
                    {
                        Resources.UnloadAsset(tex_tbl[img_wk]);
                        tex_tbl[img_wk] = null;
                    }
                }
                // Shadow objects exist in slots KEY_DIR_SC_UP through KEY_DIR_MOVE (inclusive)
                // only when shadow_use_flg is false, which is the same condition btl_fbx_tex_reset
                // uses to create them.
                if (!app.shadow_use_flg)
                {
                    for (img_wk = KEY_DIR_SC_UP; img_wk <= KEY_DIR_MOVE; img_wk++)
                    {
                        GSYS.gobj3d_tbl[img_wk] = null;
                        if (GSYS.cobj_data_obj[img_wk] != null)
                        {
                            Object.Destroy(GSYS.cobj_data_obj[img_wk]);
                            GSYS.cobj_data_obj[img_wk] = null;
                        }
                        // Clearing the remembered file name for the slot goes along with
                        // destroying its object.
                        GSYS.keep_read_fbx_name[img_wk] = "\0";
                    }

                }
            }

            // Slot KEY_DIR_15 is cleared on every in-battle release, whatever the texture and
            // shadow flags are.
            if (GSYS.gobj3d_tbl[KEY_DIR_15] != null)
            {
                GSYS.gobj3d_tbl[KEY_DIR_15] = null;
            }
            if (GSYS.cobj_data_obj[KEY_DIR_15] != null)
            {
                Object.Destroy(GSYS.cobj_data_obj[KEY_DIR_15]);
                GSYS.cobj_data_obj[KEY_DIR_15] = null;
            }
            GSYS.keep_read_fbx_name[KEY_DIR_15] = "\0";

            keep_read_tex_name_reset();

            // btl_fbx_tex_reset reads this flag to choose its full reload path, and then clears
            // it.
            GSYS.btl_release_tex_flg = true;
            GSYS.btl_release_tex_flg2 = false;
            GSYS.emy_tex_png_flg = false;

            //メモリリーク対策
            Resources.UnloadUnusedAssets();
            // Resources.UnloadUnusedAssets starts freeing assets that are no longer referenced.
            // The second GC.Collect reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }
        else
        {

            // sys_save[KEY_DIR_31] sets how many party slots to clear. Each slot n has a matching
            // object at n + 14, and both are destroyed here.
            for (img_wk = 0; img_wk < app.sys_save[KEY_DIR_31]; img_wk++)
            {
                GSYS.gobj3d_tbl[img_wk + 0] = null;
                if (GSYS.cobj_data_obj[img_wk + 0] != null)
                {
                    Object.Destroy(GSYS.cobj_data_obj[img_wk + 0]);
                    GSYS.cobj_data_obj[img_wk + 0] = null;
                }
                GSYS.gobj3d_tbl[img_wk + 14] = null;
                if (GSYS.cobj_data_obj[img_wk + 14] != null)
                {
                    Object.Destroy(GSYS.cobj_data_obj[img_wk + 14]);
                    GSYS.cobj_data_obj[img_wk + 14] = null;
                }

                GSYS.keep_read_fbx_name[img_wk + 0] = "\0";
                GSYS.keep_read_fbx_name[img_wk + 14] = "\0";
                // The stored motion name is emptied together with the model in the slot.
                GSYS.cobj_ply_motion_name[img_wk + 0] = string.Empty;
                if (!app.shadow_use_flg)
                {
                    GSYS.keep_read_fbx_name[img_wk] = "\0";
                }
            }

            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }
    }

    /* ----------------------------------------------------------------
     *      バトル背景のリセット処理
     * ----------------------------------------------------------------
     */

    public void btl_fbx_tex_reset(GameLib app)
    {
        int img_wk;

        // This path runs only after an in-battle btl_fbx_tex_release. It rebuilds party colours,
        // enemy textures and shadows, and the field map, then clears the flag.
        if (GSYS.btl_release_tex_flg)
        {
            //メモリリーク対策
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            // Mode 1 loads no party files. It only resets rotations when retrying and reapplies
            // each member's saved colour.
            btl_chr_fbx_road(app, 1);

            for (img_wk = 0; img_wk < app.btl_ply_max; img_wk++)
            {
                g3d_col_set_chr(app, img_wk, app.btl_chr_col[img_wk, 0], app.btl_chr_col[img_wk, 1], app.btl_chr_col[img_wk, 2], app.btl_chr_alpha_now[img_wk], 0);
            }
            // For scr_hensu[317] values 87 and 94, enemy models are not rebuilt. This matches
            // btl_mon_fbx_road, which skips boss textures for the same values.
            if (app.scr_hensu[317] != 87 && app.scr_hensu[317] != 94)
            {
                for (img_wk = app.btl_ply_max; img_wk < app.btl_chr_max; img_wk++)
                {

                    // Passing pos -1 makes btl_mon_fbx_road skip reading the model file and
                    // placing it. It reloads only the texture, with read_mode 1.
                    btl_mon_fbx_road(app, app.btl_chr_img_no[img_wk], app.btl_chr_col_no[img_wk], img_wk - app.btl_ply_max, -1);
                    if (!app.shadow_use_flg)
                    {
                        // The shadow for enemy n is read into KEY_DIR_SC_UP + n and parented to
                        // monster slot 8 + n, which are the slots btl_fbx_tex_release destroys.
                        GSYS.fbx_data_read(KEY_DIR_SC_UP + (img_wk - app.btl_ply_max), "cha/S");
                        GSYS.obj_parent_set(8 + (img_wk - app.btl_ply_max), KEY_DIR_SC_UP + (img_wk - app.btl_ply_max), "shadow");
                    }

                    // Enemies numbered 130 to 134 also get a texture in slot 113, which the
                    // release loop over slots 114 and below has already freed.
                    if (app.btl_emy_no[img_wk - app.btl_ply_max] >= 130 && app.btl_emy_no[img_wk - app.btl_ply_max] < 135)
                    {
                        makeTexture_png_sub(KEY_DIR_1, 113, "mon/mon" + string.Format("{0:D2}", KEY_DIR_7) + "p" + app.btl_chr_col_no[img_wk], 0, 1, 1);
                    }
                    g3d_col_set_chr(app, img_wk, app.btl_chr_col[img_wk, 0], app.btl_chr_col[img_wk, 1], app.btl_chr_col[img_wk, 2], app.btl_chr_alpha_now[img_wk], 0);
                }
            }
            btl_map_png_set(app, app.keep_btl_field);

            GSYS.btl_release_tex_flg = false;

        }
        else
        {

            // Outside battle, each party slot is reloaded from its cha/cha0N file with material,
            // transform and (when shadows are not in use) a shadow object. Slot 3 uses the k_ file
            // when shadow_use_flg is false.
            for (img_wk = 0; img_wk < app.sys_save[KEY_DIR_31]; img_wk++)
            {
                if (img_wk == 3 && !app.shadow_use_flg)
                {
                    GSYS.fbx_data_read(0 + img_wk, "cha/k_cha0" + img_wk);
                }
                else
                {
                    GSYS.fbx_data_read(0 + img_wk, "cha/cha0" + img_wk);
                }
                btl_chr_material_set(0 + img_wk);

                cha_btl_trans_obj_set(app, img_wk, 0);
                if (!app.shadow_use_flg)
                {
                    GSYS.fbx_data_read(KEY_DIR_24 + img_wk, "cha/S");
                    GSYS.obj_parent_set(0 + img_wk, KEY_DIR_24 + img_wk, "shadow");
                }
            }

        }

    }

    /// <summary>
    /// Loads and sets up the party models for the six positions held in scr_hensu[269..274], where
    /// -1 marks an empty position. Mode 0 does a full load, placement and animation setup; any
    /// other mode only reapplies the saved colours.
    /// </summary>
    private void btl_chr_fbx_road(GameLib app,int mode)
    {
        int cha, chr;
        for (cha = 0; cha < 6; cha++)
        {
            if (app.scr_hensu[269 + cha] != -1)
            {
                short wk = app.scr_hensu[269 + cha];
                int i;
                // chr is the model index and picks the GSYS object slot and the anime_layer_tbl
                // column. cha is the position and picks placement, colour and alpha.
                chr = wk;
                if (app.btl_retry_flg == 0)
                {
                    if (mode == 0)
                    {
                        if (chr == 3 && !app.shadow_use_flg)
                        {
                            GSYS.fbx_data_read(0 + chr, "cha/k_cha0" + wk);
                        }
                        else
                        {
                            GSYS.fbx_data_read(0 + chr, "cha/cha0" + wk);
                        }

                        btl_chr_material_set(0 + chr);

                        cha_btl_trans_obj_set(app, chr, 0);

                    }
                }
                else
                {
                    // When retrying, the model already exists, so only its rotation is overwritten
                    // and no file is read.
                    if (GSYS.cobj_data_obj[0 + chr] != null)
                    {
                        GSYS.cobj_data_obj[0 + chr].transform.rotation = new Quaternion(0, 0, 0, 0);
                    }
                }

                if (mode == 0)
                {
                    // Positions 0 to 3 are offset by half of btl_chr_pos, while positions 4 and 5
                    // stay at the origin. Both use scale 0.7.
                    if (cha < 4)
                    {
                        btl_chr_pos_reset(app, cha, 0, app.btl_chr_pos[cha] * 0.5f, 0.7f, 0.7f, 0.7f);
                    }
                    else
                    {
                        btl_chr_pos_reset(app, cha, 0, 0, 0.7f, 0.7f, 0.7f);
                    }
                }

                if (mode == 0)
                {
                    g3d_col_set_chr(app, cha, 1, 1, 1, 1, 6);

                    if (GSYS.cobj_data_obj[0 + chr] != null)
                    {
                        GSYS.cobj_data_obj[0 + chr].animation.playAutomatically = false;
                        GSYS.cobj_data_obj[0 + chr].animation.Stop(anime_name_tbl[0]);

                        // Each animation's layer comes from anime_layer_tbl[i * 4 + chr]. chr must
                        // be 0 to 3 to stay within the row for animation i. Example: i = 2, chr =
                        // 3 reads entry 11, which is 1.
                        for (i = 0; i < anime_name_tbl.Length; i++)
                        {
                            GSYS.cobj_data_obj[0 + chr].animation[anime_name_tbl[i]].layer = (int)anime_layer_tbl[(i * 4) + chr];
                        }
                    }
                    // Positions 4 and 5 get g3d_del_req, and their animation stops updating when
                    // their renderers are not visible.
                    if (cha >= 4)
                    {
                        g3d_del_req(GSYS.cobj_data_obj[0 + chr]);
                        GSYS.cobj_data_obj[0 + chr].animation.cullingType = AnimationCullingType.BasedOnRenderers;
                    }
                    else
                    {
                        app.btl_chr_alpha_now[cha] = 1;
                        // On retry the standby motion from motion_chg_chk is played directly and
                        // recorded in cobj_ani_type, and the KEY_DIR_5 animation is stopped.
                        // Otherwise the motion goes through btl_animation_req.
                        if (app.btl_retry_flg != 0)
                        {
                            cobj_ani_type[0 + chr] = (byte)motion_chg_chk(app, (int)cha, 1);

                            if (GSYS.cobj_data_obj[0 + chr] != null)
                            {
                                GSYS.cobj_data_obj[0 + chr].animation.Play(anime_name_tbl[motion_chg_chk(app, cha, 1)]);
                                GSYS.cobj_data_obj[0 + chr].animation.Stop(anime_name_tbl[KEY_DIR_5]);
                            }
                        }
                        else
                        {
                            btl_animation_req(chr, motion_chg_chk(app, cha, 1), 0, 3);
                        }
                        if (GSYS.cobj_data_obj[0 + chr] != null)
                        {
                            // AlwaysAnimate keeps the party's animation updating even when it is
                            // off-screen.
                            GSYS.cobj_data_obj[0 + chr].animation.cullingType = AnimationCullingType.AlwaysAnimate;
                        }
                    }
                }
                else
                {
                    g3d_col_set_chr(app, cha, app.btl_chr_col[cha, 0], app.btl_chr_col[cha, 1], app.btl_chr_col[cha, 2], app.btl_chr_alpha_now[cha], 2);

                }
            }
        }

    }


    /// <summary>
    /// Single-position form of btl_chr_fbx_road that also handles the shadow. read_mode 1 skips all
    /// loading, read_mode 0 skips placement and animation setup, and any other value does both.
    /// </summary>
    private void btl_chr_fbx_road_idx(GameLib app, int mode, int idx, int read_mode)
    {
        int cha = idx;
        if (app.scr_hensu[269 + cha] != -1)
        {
            short wk = app.scr_hensu[269 + cha];
            int i;
            int chr = wk;
            if (app.btl_retry_flg == 0)
            {
                // Material and transform are set up whenever loading is not skipped. The file read
                // and the shadow creation happen only in mode 0.
                if (read_mode != 1)
                {
                    if (mode == 0)
                    {
                        if (chr == 3 && !app.shadow_use_flg)
                        {
                            GSYS.fbx_data_read(0 + chr, "cha/k_cha0" + wk);
                        }
                        else
                        {
                            GSYS.fbx_data_read(0 + chr, "cha/cha0" + wk);
                        }
                    }
                    btl_chr_material_set(0 + chr);

                    cha_btl_trans_obj_set(app, chr, 0);

                    if (!app.shadow_use_flg)
                    {
                        if (mode == 0)
                        {
                            GSYS.fbx_data_read(KEY_DIR_24 + chr, "cha/S");
                        }
                        if (mode == 0)
                        {
                            GSYS.obj_parent_set(0 + chr, KEY_DIR_24 + chr, "shadow");
                        }
                    }
                }
            }
            else
            {
                if (GSYS.cobj_data_obj[0 + chr] != null)
                {
                    GSYS.cobj_data_obj[0 + chr].transform.rotation = new Quaternion(0, 0, 0, 0);
                }
            }

            // This block mirrors the setup in btl_chr_fbx_road. It carries the same rule that chr
            // must be 0 to 3 for the layer lookup.
            if (read_mode != 0)
            {
                if (mode == 0)
                {
                    if (cha < 4)
                    {
                        btl_chr_pos_reset(app, cha, 0, app.btl_chr_pos[cha] * 0.5f, 0.7f, 0.7f, 0.7f);
                    }
                    else
                    {
                        btl_chr_pos_reset(app, cha, 0, 0, 0.7f, 0.7f, 0.7f);
                    }
                }

                if (mode == 0)
                {
                    g3d_col_set_chr(app, cha, 1, 1, 1, 1, 6);

                    if (GSYS.cobj_data_obj[0 + chr] != null)
                    {
                        GSYS.cobj_data_obj[0 + chr].animation.playAutomatically = false;
                        GSYS.cobj_data_obj[0 + chr].animation.Stop(anime_name_tbl[0]);

                        for (i = 0; i < anime_name_tbl.Length; i++)
                        {
                            GSYS.cobj_data_obj[0 + chr].animation[anime_name_tbl[i]].layer = (int)anime_layer_tbl[(i * 4) + chr];
                        }
                    }
                    if (cha >= 4)
                    {
                        g3d_del_req(GSYS.cobj_data_obj[0 + chr]);
                        GSYS.cobj_data_obj[0 + chr].animation.cullingType = AnimationCullingType.BasedOnRenderers;
                    }
                    else
                    {
                        app.btl_chr_alpha_now[cha] = 1;
                        if (app.btl_retry_flg != 0)
                        {
                            cobj_ani_type[0 + chr] = (byte)motion_chg_chk(app, (int)cha, 1);

                            if (GSYS.cobj_data_obj[0 + chr] != null)
                            {
                                GSYS.cobj_data_obj[0 + chr].animation.Play(anime_name_tbl[motion_chg_chk(app, cha, 1)]);
                                GSYS.cobj_data_obj[0 + chr].animation.Stop(anime_name_tbl[KEY_DIR_5]);
                            }
                        }
                        else
                        {
                            btl_animation_req(chr, motion_chg_chk(app, cha, 1), 0, 3);
                        }
                        if (GSYS.cobj_data_obj[0 + chr] != null)
                        {
                            GSYS.cobj_data_obj[0 + chr].animation.cullingType = AnimationCullingType.AlwaysAnimate;
                        }
                    }
                }
                else
                {
                    g3d_col_set_chr(app, cha, app.btl_chr_col[cha, 0], app.btl_chr_col[cha, 1], app.btl_chr_col[cha, 2], app.btl_chr_alpha_now[cha], 2);
                }
            }
        }
        // The unload request is raised on every call, including when the position is empty.
        GSYS.res_unload_req_flg = 1;
    }

    /// <summary>
    /// Loads monster number no into object slot 8 + no and texture slot 108 + no. A pos of -1
    /// reloads only the texture; pos &gt;= 0 also reads the model and places it at enemy position
    /// pos.
    /// </summary>
    private void btl_mon_fbx_road(GameLib app,int img_no,int col,int no,int pos)
    {
        int j;
        int read_mode;
        read_mode = 0;
        // read_mode 1 is passed to makeTexture_png_sub for texture-only reloads, or while
        // btl_release_tex_flg2 is set.
        if (pos == -1 || GSYS.btl_release_tex_flg2)
        {
            read_mode = 1;
        }
        // Image numbers below KEY_DIR_9 are regular monsters with the file name mon/monNN. Larger
        // numbers are bosses with the name mon/bossNN, where NN is img_no - KEY_DIR_9. Example:
        // img_no = KEY_DIR_9 + 2 and col 1 gives mon/boss02p1.
        if (img_no < KEY_DIR_9)
        {
            if (pos != -1)
            {
                GSYS.fbx_data_read(8 + no, "mon/mon" + string.Format("{0:D2}", img_no));
            }
            j = img_no;

            // Image number KEY_DIR_8 uses the texture file of the image number one below it.
            if (j == KEY_DIR_8)
            {
                makeTexture_png_sub(8 + no, 108 + no, "mon/mon" + string.Format("{0:D2}", (img_no - 1)) + "p" + col, 0, 1, read_mode);
            }
            else
            {
                makeTexture_png_sub(8 + no, 108 + no, "mon/mon" + string.Format("{0:D2}", img_no) + "p" + col, 0, 1, read_mode);
            }
        }
        else
        {
            if (pos != -1)
            {
                GSYS.fbx_data_read(8 + no, "mon/boss" + string.Format("{0:D2}", (img_no - KEY_DIR_9)));
            }
            // Boss indexes 3 to 7, and battles where scr_hensu[317] is 87 or 94, get no texture.
            // Instead they set non_tex_load_flg, which makes btl_fbx_tex_release skip its texture
            // unloads.
            if (img_no - KEY_DIR_9 != 3
                && img_no - KEY_DIR_9 != 4
                && img_no - KEY_DIR_9 != 5
                && img_no - KEY_DIR_9 != 6
                && img_no - KEY_DIR_9 != 7
                && app.scr_hensu[317] != 87
                && app.scr_hensu[317] != 94
            )
            {
                makeTexture_png_sub(8 + no, 108 + no, "mon/boss" + string.Format("{0:D2}", (img_no - KEY_DIR_9)) + "p" + col, 0, 1, read_mode);
            }
            else
            {
                app.non_tex_load_flg = true;
            }
        }
        if (pos >= 0)
        {
            // A random starting frame, taken as srnd modulo KEY_DIR_18, keeps several monsters of
            // the same kind from animating in step.
            M_animate2_sub(8 + no, srnd(app) % gameSystem.KEY_DIR_18, true);
            cobj_ani_type[8 + no] = 1;

            // emy_pos_get components 0 to 2 are the translation and 3 to 5 the rotation for this
            // enemy at position pos. The scale comes from btl_chr_scale for the enemy's index (no
            // + btl_ply_max).
            M_postTranslate2(8 + no, emy_pos_get(app, (int)(no + app.btl_ply_max), pos, 0), emy_pos_get(app, (int)(no + app.btl_ply_max), pos, 1), emy_pos_get(app, (int)(no + app.btl_ply_max), pos, 2));
            M_postRotate2(8 + no, emy_pos_get(app, (int)(no + app.btl_ply_max), pos, 3), emy_pos_get(app, (int)(no + app.btl_ply_max), pos, 4), emy_pos_get(app, (int)(no + app.btl_ply_max), pos, 5));
            M_postScale(8 + no, app.btl_chr_scale[(int)(no + app.btl_ply_max), 0], app.btl_chr_scale[(int)(no + app.btl_ply_max), 1], app.btl_chr_scale[(int)(no + app.btl_ply_max), 2]);
            if (GSYS.cobj_data_obj[8 + no] != null)
            {
                GSYS.cobj_data_obj[8 + no].animation.cullingType = AnimationCullingType.AlwaysAnimate;
            }
        }
    }

    /// <summary>
    /// Fills btl_chr_obj_size for every battler. Party sizes come from the first renderer's
    /// world-space bounds. Enemy sizes come either from renderer bounds or from monster_b_box_size
    /// scaled by btl_chr_scale.
    /// </summary>
    private void obj_size_set(GameLib app)
    {
	int idx;
        Renderer[] rs;
        for (idx = 0; idx < app.btl_chr_max;idx++)
        {
            if (idx < app.btl_ply_max)
            {
                // A party member's object slot is its model index from scr_hensu, not its
                // position.
                if (GSYS.cobj_data_obj[0 + app.scr_hensu[269 + idx]] != null)
                {
                    rs = GSYS.cobj_data_obj[0 + app.scr_hensu[269 + idx]].GetComponentsInChildren<Renderer>();
                    app.btl_chr_obj_size[idx] = rs[0].bounds.size;

                }
            }
            else
            {
                // Enemy sizes are updated only while btl_short_cut_num is below KEY_DIR_4.
                if (app.btl_short_cut_num < KEY_DIR_4)
                {
                    // monster_b_box_size holds three floats per image number. A zero x value means
                    // no preset, so the renderer bounds are used instead.
                    if (monster_b_box_size[app.btl_chr_img_no[idx] * 3] == 0)
                    {
                        if (GSYS.cobj_data_obj[8 + idx - app.btl_ply_max] != null)
                        {
                            rs = GSYS.cobj_data_obj[8 + idx - app.btl_ply_max].GetComponentsInChildren<Renderer>();
                            app.btl_chr_obj_size[idx] = rs[0].bounds.size;

                        }
                    }
                    else
                    {
                        // Example: a preset of (1, 2, 1) with scale (0.5, 0.5, 0.5) gives a size
                        // of (0.5, 1, 0.5).
                        app.btl_chr_obj_size[idx].Set(monster_b_box_size[app.btl_chr_img_no[idx] * 3] * app.btl_chr_scale[idx, 0],
                            monster_b_box_size[app.btl_chr_img_no[idx] * 3 + 1] * app.btl_chr_scale[idx, 1],
                            monster_b_box_size[app.btl_chr_img_no[idx] * 3 + 2] * app.btl_chr_scale[idx, 2]);
                    }
                }
            }
        }
    }

    private void btl_emy_ani_ctrl(GameLib app, int emy_idx, int type)
    {

    }

    /// <summary>
    /// Calls g3d_del_req on the four party slots 0 to 3 and on their matching slots 14 to 17,
    /// wherever an object exists.
    /// </summary>
    private void btl_chr_obj_layer_reset()
    {
        int idx;
        for (idx = 0; idx < 4; idx++)
        {
            if (GSYS.cobj_data_obj[0 + idx] != null)
            {
                g3d_del_req(GSYS.cobj_data_obj[0 + idx]);
            }
            if (GSYS.cobj_data_obj[14 + idx] != null)
            {
                g3d_del_req(GSYS.cobj_data_obj[14 + idx]);
            }
        }
    }

    /// <summary>
    /// Returns the playback time of the named animation state, or 0 when the slot has no object.
    /// </summary>
    private float obj_ani_time_get(int obj_idx, string ani_name)
    {
	    if(GSYS.cobj_data_obj[obj_idx] != null)
	    {
            AnimationState ani_state = GSYS.cobj_data_obj[obj_idx].animation[ani_name];
            return (ani_state.time);
	    }
        return 0;
    }

    /// <summary>
    /// Idle variation for party model cha. When the model is in its standby motion and the
    /// c_ani_name[mode * 2] state has reached its length, the state is rewound to 0 and
    /// occasionally switched to motion type 2.
    /// </summary>
    private void btl_chr_ani_ctrl(GameLib app, int cha, int mode)
    {
        if (GSYS.cobj_data_obj[0 + cha] != null)
        {
            AnimationState ani_state = GSYS.cobj_data_obj[0 + cha].animation[c_ani_name[mode * 2]];
            // btl_narabi_idx_get maps the model index back to its position, because motion_chg_chk
            // works per position.
            if (cobj_ani_type[0 + cha] == motion_chg_chk(app, btl_narabi_idx_get(app, cha), 1) && ani_state.time >= ani_state.length)
            {
                ani_state.time = 0;
                // The change happens with probability KEY_DIR_3 percent, since srnd % 100 gives 0
                // to 99. It only happens when the paired c_ani_name entry is not already playing.
                if (!GSYS.cobj_data_obj[0 + cha].animation.IsPlaying(c_ani_name[mode * 2 + 1]) && srnd(app) % 100 < KEY_DIR_3)
                {
                    btl_animation_req(cha, motion_chg_chk(app, btl_narabi_idx_get(app, cha), 2), 0.1f, 1);
                }
            }
        }
    }

    /// <summary>
    /// Sets the hit-display flags once the attack animation anime_name_tbl[3] of the model at
    /// position idx passes the times in btl_atk_snd_req_tbl.
    /// </summary>
    private void btl_atk_snd_flg_set(GameLib app, int idx)
    {
        int atk_snd_req;
	    float timer_tmp = 1;
        if (app.btl_auto_flg)
        {
            // In auto battle the thresholds are halved. Example: 0.3 becomes a trigger at time
            // 0.15.
            timer_tmp = 2;
        }
        atk_snd_req = app.scr_hensu[269 + idx];
        float time = obj_ani_time_get(0 + atk_snd_req, anime_name_tbl[3]);
        //btl_atk_snd_req_tbl[キャラ][0開始1終了]
        if (btl_atk_snd_req_tbl[atk_snd_req, 1] != -1 && !app.atk_hit_draw_flg_chk2)
        {
            if (time >= (btl_atk_snd_req_tbl[atk_snd_req, 1] / timer_tmp))
            {
                app.atk_hit_draw_flg_chk2 = app.atk_hit_draw_flg2 = true;
            }
        }
        // atk_hit_draw_flg_chk works the same way for the first flag: once set, later calls leave
        // both it and atk_hit_draw_flg unchanged.
        if (!app.atk_hit_draw_flg_chk)
        {
            if (time >= (btl_atk_snd_req_tbl[atk_snd_req, 0] / timer_tmp))
            {
                app.atk_hit_draw_flg_chk = app.atk_hit_draw_flg = true;
            }
        }
    }
}
