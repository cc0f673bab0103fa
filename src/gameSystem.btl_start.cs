/*
 * Prepares a battle through a chain of phase handlers on gameSystem. Each handler receives the
 * shared GameLib state, does one stage of setup, stores the next phase number in app.gamPha and
 * redraws the black strip with its animated image. pha_btl_ini frees field graphics and loads or
 * deletes party models to match the party count, pha_btl_retry_ini resets those models for a
 * rematch, pha_btl_ini_map picks a battle field number and its lighting, and pha_btl_ini_map2
 * resets battle counters and copies party positions. pha_btl_ini2 then builds player and monster
 * combatants, places and possibly resizes monsters, scores a shortcut battle and rolls for a
 * preemptive or surprise start. The tables declared here are only read, and btl_retry_flg decides
 * in several places whether random choices are made again or earlier results are reused.
 */
using UnityEngine;
using System;

public partial class gameSystem
{


    /// <summary>
    /// Indexed by the character id px when a player combatant is made in pha_btl_ini2; each of the
    /// 28 entries equals its own index, so id 5 passes 5.
    /// </summary>
    short[] btl_ptn_start = {
        0, 1, 2, 3, 4, 5, 6, 7,
        8, 9, 10, 11, 12, 13, 14,
        15, 16, 17, 18, 19, 20, 21,
        22, 23, 24, 25, 26, 27
    };

    /// <summary>
    /// Rows are chosen by app.btl_mst_thk, which comes from a monster data column. Only column 0 is
    /// read here, and it selects the row of btl_mon_tag_thk_tbl used for the weighted draw. Rows
    /// differ in length.
    /// </summary>
    short[][] btl_mon_thk_tbl = {
        new short[] {  0,   1, 100, 100},
        new short[] {  2, -10, 100, 100},
        new short[] {  2,  10, 100, 100},
        new short[] { 10,  15,  50, 100, 100, 100},
        new short[] {  3,   1,  70, 100, 100, 100},
        new short[] {  3,  -5,  80, 100, 100, 100},
        new short[] {  3,  10,  40,  80, 100, 100},
        new short[] {  4,   1, 100, 100, 100, 100, 100},
        new short[] {  5,   2, 100, 100, 100, 100, 100, 100},
        new short[] {  6,  20, 100, 100, 100, 100, 100, 100, 100},
        new short[] {  3,   2,  75, 100, 100},
        new short[] {  4,  10,  50, 100, 100, 100, 100},
        new short[] {  7,  11, 100, 100, 100, 100, 100, 100, 100, 100},
        new short[] {  7,  12,  65, 100, 100, 100, 100, 100, 100, 100},
        new short[] {  7,  13,  30, 100, 100, 100, 100, 100, 100, 100},
        new short[] {  2,   3,  80,  80},
        new short[] {  3,   3,  72, 100, 100, 100},
        new short[] {  2,   4,  35, 100},
        new short[] {  3,   4,  45, 100, 100, 100},
        new short[] {  4,   5,  30,  60, 100, 100, 100},
        new short[] {  2,   5,  40,  80},
        new short[] {  0,  10, 100, 100},
        new short[] {  3,  14,  44, 100, 100, 100},
        new short[] {  7,  14,  30,  60, 100, 100, 100,  90, 100, 100},
        new short[] {  3,  13,  40,  80, 100, 100},
        new short[] { 11,   1,  40,  50,  60,  70,  80,  90, 100, 100},
        new short[] { 10,   3,  40,  50,  60,  70,  80, 100, 100},
        new short[] { 10,   2,  30,  40,  50,  60,  70,  80, 100, 100},
        new short[] {  8,   4,  20,  40,  50,  60,  70,  80, 100, 100, 100, 100},
        new short[] { 12,   4,  35,  40,  50,  60,  70,  80,  90, 100, 100, 100},
        new short[] { 12,   1,  20,  25,  30,  33,  40,  45,  50,  75, 100, 100},
        new short[] { 13,   1,  25,  35,  45,  55,  60,  70,  75,  80,  85, 100},
        new short[] { 14,   1,  15,  18,  22,  29,  38,  43,  50,  55,  60,  65,  80, 100},
        new short[] {  9,   1,  65, 100, 100, 100, 100, 100, 100, 100, 100, 100},
        new short[] { 15,   5,  30,  40,  50,  60,  80, 100, 100, 100},
        new short[] { 15,   6,  30,  50,  60,  70,  80, 100, 100, 100},
        new short[] { 16,   5,  20,  30,  40,  50,  65,  80, 100, 100},
        new short[] { 16,   6,  20,  25,  30,  35,  50,  65,  80, 100},
        new short[] { 17,   1,  16,  22,  25,  33,  36,  40,  44,  48,  52,  56,  60, 100},
        new short[] { 18,   1,  13,  16,  19,  22,  32,  38,  44,  50,  52,  56,  60,  64,  78, 100},
        new short[] { 11,   2,  22,  29,  36,  43,  50,  57,  64,  71, 100},
        new short[] { 19,   2,  25,  32,  40,  50,  55,  60,  65,  70,  75,  85, 100},
        new short[] { 20,   2,  20,  25,  28,  31,  34,  50,  55,  60,  65,  70,  75,  85, 100},
        new short[] { 21,   2,  15,  18,  24,  30,  45,  52,  58,  60,  64,  66,  68,  70,  75,  85, 100},
        new short[] { 19,   6,  25,  32,  45,  50,  55,  60,  65,  70,  75, 100},
        new short[] { 20,   7,  25,  38,  51,  55,  60,  65,  70,  75,  80, 100},
        new short[] { 21,   8,  25,  31,  37,  51,  56,  61,  66,  70,  75,  80,  85, 100},
        new short[] { 19,   9,  25,  44,  65,  70,  75,  80,  85, 100},
        new short[] { 20,  10,  15,  27,  39,  64,  70,  75,  80,  85,  90, 100},
        new short[] { 21,  11,  25,  32,  40,  70,  75,  80,  85,  90,  95, 100},
        new short[] { 22,   2,  10,  13,  16,  19,  22,  25,  28,  31,  34,  37,  43,  46,  49,  52,  55,  58,  61,  64,  67,  70, 100},
        new short[] { 22,   2,  10,  13,  16,  19,  22,  25,  28,  31,  34,  35,  36,  37,  43,  64,  70,  75,  80,  85, 100, 100},
        new short[] { 23,   2,  21,  24,  27,  30,  33,  36,  39,  42,  45,  48,  51,  54,  57,  60,  63,  66,  69,  72,  75, 100},
        new short[] { 23,   2,  21,  24,  27,  30,  33,  36,  39,  42,  45,  48,  51,  54,  57,  60,  63,  64,  65,  70,  85, 100},
        new short[] { 24,   2,  20,  25,  30,  35,  40,  45,  50,  55,  60,  65,  70, 100},
        new short[] { 24,   2,  20,  25,  30,  35,  40,  45,  50,  55,  60,  65,  70,  75,  80, 100}
    };

    /// <summary>
    /// Each row is a list of (threshold, value) pairs for a cumulative draw: pha_btl_ini2 takes
    /// srnd % 100 and walks the pairs until the draw is below a threshold, then keeps the value
    /// after it. With the first row, draws 0–2 give -20, 3–12 give -10, 13–47 give 45 and 48–99
    /// give 42. Every row ends with a 255 threshold, which any draw from 0 to 99 falls below.
    /// </summary>
    short[][] btl_mon_tag_thk_tbl = {
        new short[] { 3, -20, 13, -10, 48, 45, 100,  42, 200, 40, 255, 30 },
        new short[] { 3, -20, 13, -10, 52, 45, 100,  50, 200, 40, 255, 30 },

        new short[] { 3, -20, 13, -10, 67, 60, 100,  62, 200, 50, 255, 40 },
        new short[] { 3, -20, 13, -10, 16, 10,  40,  20,  92, 15, 255,  0 },
        new short[] { 3, -20, 13, -10, 15, 10,  91,  20, 174, 15, 255,  0 },
        new short[] { 3, -15, 13, -10, 52, 48, 103,  50, 196, 40, 255, 30 },
        new short[] { 3, -10, 13,  -5, 24, 20,  44,  20, 104, 10, 255,  0 },

        new short[] { 3,  -5, 13,   0, 18, 15,  35,  15,  81, 10, 255,  0 },
        new short[] { 3,  -30, 13, -20, 40, 35,  80,  30, 160, 20, 255, 10 },
        new short[] { 3,  -10, 13,  -5, 30, 25,  90,  0, 255, 10 },
        new short[] { 3,  -30, 13, -20, 52, 45,  96, 40, 136, 30, 255, 20 },

        new short[] { 3,  -30, 13, -20, 30, 25,  80, 20, 130, 10, 255,  0 },
        new short[] { 3,  -30, 13, -20, 40, 20,  76, 10, 150,  5, 255,  0 },
        new short[] { 3,  -20, 13, -10, 41, 40, 105, 39, 190, 30, 255, 20 },
        new short[] { 3, -30, 13, -20, 20, 10,  66, 5, 137, 0, 255, 0 },
        new short[] { 3,  -20, 13, -10, 40, 20,  76, 10, 150,  5, 255,  0 },

        new short[] { 3,  -20, 13, -10, 40, 35,  80, 30, 160, 20, 255, 10 },
        new short[] { 3,  -20, 7, -10, 40, 30,  71, 25, 150, 20, 255, 5 },
        new short[] { 3,  -20, 13, -10, 52, 48, 103, 50, 196, 40, 255, 30 },
        new short[] { 3,  -20, 13, -10, 42, 40, 107, 40, 198, 30, 255, 20 },
        new short[] { 3,  -20, 13, -10, 15, 10,  90, 5, 175, 0, 255, 0 },

        new short[] { 3,  -20, 13, -10, 50, 45, 125, 40, 160, 30, 255, 20 },
        new short[] { 3,  -20, 13, -10, 90, 50, 130, 45, 160, 10, 255, 8 },
        new short[] { 3,  -20, 13, -10, 50, 45, 129, 43, 198, 20, 255, 8 },
        new short[] { 3,  -20, 13, -10, 80, 70,  85, 60, 180, 50, 255, 40 },
        new short[] { 3,  -20, 13, -10, 50, 0, 150, 45, 255, 30, 255, 20 },

        new short[] { 3,  -30, 13, -20, 50, 45, 175, 40, 221, 30, 255, 20 },
        new short[] { 3,  -30, 13, -20, 30, 25,  82, 20, 160, 10, 255,  0 },
        new short[] { 3,  -30, 13, -20, 40, 30, 114, 20, 177, 10, 255, 5 },
        new short[] { 3,  -20, 13, -10, 50, 45, 100, 40, 200, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 35, 30, 100, 25, 200, 20, 255, 10 },

        new short[] { 3,  -30, 13, -20, 30, 25,  80, 20, 150, 15, 255, 10 },
        new short[] { 3,  -20, 13, -10, 20, 15, 102, 15, 200, 10, 255,  8 },
        new short[] { 3,  -30, 13, -20, 45, 35,  80, 30, 160, 20, 255, 10 },
        new short[] { 3,  -30, 13, -20, 30, 25,  82, 20, 160, 10, 255,  0 },
        new short[] { 3,  -30, 13, -20, 40, 30, 114, 20, 177, 10, 255, 5 },

        new short[] { 3,  -30, 13, -20, 40, 35,  80, 30, 160, 20, 255, 10 },
        new short[] { 3,  -30, 13, -20, 40, 35,  80, 30, 160, 20, 255, 10 },
        new short[] { 3,  -30, 13, -20, 24, 20,  50, 10, 150,  0, 255,  0 },
        new short[] { 3,  -30, 13, -20, 24, 20,  50, 10, 150,  0, 255,  0 },
        new short[] { 3,  -30, 13, -20, 14, 13,  83, 10, 95,  7, 255, 5 },

        new short[] { 3,  -30, 13, -20, 64, 51,  149, 45, 223, 35, 255, 24 },
        new short[] { 3,  -30, 13, -20,  8,  6,   84,  4, 167, 0, 255, 0 },
        new short[] { 3,  -20, 13, -10, 30, 25,  90, 20, 180, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 50, 45, 125, 40, 160, 30, 255, 20 },
        new short[] { 3,  -20, 13, -10, 90, 50, 130, 45, 160, 10, 255,  8 },

        new short[] { 3,  -20, 13, -10, 64, 38,  58, 30, 160, 20, 255, 10 },
        new short[] { 3,  -20, 13, -10, 20, 15, 102, 15, 200, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 30, 25,  90, 20, 180, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 20, 15, 102, 15, 200, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 64, 38,  58, 30, 160, 20, 255, 10 },

        new short[] { 3,  -20, 13, -10, 64, 44,  80, 39, 190, 30, 255, 20 },
        new short[] { 3,  -20, 13, -10, 90, 50, 130, 45, 160, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 64, 57,  53, 50, 160, 40, 255, 30 },
        new short[] { 3,  -20, 13, -10, 48, 45, 100,  42, 200, 40, 255, 30 },
        new short[] { 3,  -20, 13, -10, 64, 20,  66, 15, 140, 10, 255,  5 },

        new short[] { 3,  -20, 13, -10, 30, 25,  90, 20, 180, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 20, 15, 102, 15, 200, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 30, 25,  90, 20, 180, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10, 20, 15, 102, 15, 200, 10, 255,  8 },
        new short[] { 3,  -20, 13, -10,  64, 19,  66, 15, 140, 10, 255,  5 },

        new short[] { 3,  -20, 13, -10, 20, 15, 100, 15, 200, 10, 255,  8 }
    };


    /// <summary>
    /// Clip names paired by position with emy_anime_layer_tbl; the chest setup gives clip i the
    /// layer at index i for all nine, then plays the clip at index 1.
    /// </summary>
    string[] emy_anime_name_tbl = {
        "tatazumu01", "tatazumu02", "motionA", "motionB",
        "motionC", "motionD", "motionE", "motionF", "stop",
    };

    /// <summary>
    /// Layer numbers for the clips of emy_anime_name_tbl, in the same order and with the same
    /// count.
    /// </summary>
    short[] emy_anime_layer_tbl = {
        0, 1, 2, 5, 3, 6, 4, 5, 0
    };

    /// <summary>
    /// Rows are picked by a monster's battle area minus 4, and columns 3 to 5 are the rotation
    /// passed to M_postRotate2 for the chest model. Row 0 is all zeros.
    /// </summary>
    float[,] btl_mon_pos_dat = {
        { 0f, 0f, 0f, 0f, 0f, 0f }, /* 未 */
        { 0f, 0f, -8f, 1f, 400f, 200f }, /* 触 */
        { 8f, 8f, -3f, 1f, 360f, 105f }, /* 開 */
        { 0f, -8f, -20f, 1f, 430f, 270f }, /* 木 */
        { 12f, -5f, -8f, 1f, 370f, 250f }, /* 木 */
        { 2f, 0f, 0f, 1f, 260f, 215f } /* 赤 */
    };

    /// <summary>
    /// The outer index is party size minus one, and group n holds one six-value entry per party
    /// member, so a party of 3 reads the third group of three entries; pha_btl_ini_map2 copies the
    /// chosen group into app.btl_chr_pos_dat.
    /// </summary>
    float[][][] btl_chr_pos_dat_sub = {
        new float[][] { new float[] { 45, 2, 170, 0, 170, 0 } }, /* 未 */
        new float[][] { new float[] { 45, -45, 170, 0, 170, 0 }, new float[] { 45, 45, 170, 0, 170, 0 } }, /* 触 */
        new float[][] { new float[] { 30, -61, 170, 1, 130, 0 }, new float[] { 0, -41, 170, 0, 130, 0 }, new float[] { 30, 61, 170, 2, 80, 0 } }, /* 開 */
        new float[][] { new float[] { 20, -61, 170, -1, 110, 0 }, new float[] { -43, -64, 170, 2, 130, 0 }, new float[] { -43, 64, 200, 3, 130, 0 }, new float[] { 20, 61, 170, 3, 110, 0 } }, /* 木 */
        new float[][] { new float[] { 27, -49, 170, 2, 130, 0 }, new float[] { 0, -41, 170, 1, 130, 0 }, new float[] { 20, 49, 170, 0, 130, 0 }, new float[] { 20, 26, 170, 0, 70, 0 }, new float[] { 27, -25, 170, 0, 70, 0 } }, /* 木 */
        new float[][] { new float[] { 20, -61, 170, 2, 130, 0 }, new float[] { -43, -64, 170, 5, 130, 0 }, new float[] { -43, 64, 170, 0, 130, 0 }, new float[] { 31, 56, 140, 0, 70, 0 }, new float[] { 31, -62, 150, 0, 70, 0 } } /* 赤 */
    };

    /// <summary>
    /// Euler angles for the scene light, indexed by the battle field number chosen in
    /// pha_btl_ini_map, so that number must lie in 0–31.
    /// </summary>
    float[][] btl_light_rotate_tbl = {
        new float[] { 53, 236, 0 },
        new float[] { 59, 343, 0 },
        new float[] { 45, 42, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 45, 42, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 95, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 23, 20, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 23, 20, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 23, 20, 0 },
        new float[] { 53, 236, 0 },
        new float[] { 53, 236, 0 }
    };

    /// <summary>
    /// Shadow strength per battle field, with the same indexing as btl_light_rotate_tbl; it is
    /// applied only when app.shadow_use_flg is set.
    /// </summary>
    float[] btl_light_strength_tbl = {
        0.6f,
        0.5f,
        0.8f,
        0.6f,
        0.6f,
        0.8f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.7f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.6f,
        0.8f,
        0.6f,
        0.6f,
        0.8f,
        0.6f,
        0.8f,
        0.6f,
        0.6f
    };

    /// <summary>
    /// Percent multipliers indexed by the difficulty value app.scr_flg[140] (0–3). This one scales
    /// monster mca_atk and mca_agl, so difficulty 0 gives 180 and difficulty 3 gives 60.
    /// </summary>
    int[] game_lv_late = { 180, 140, 100, 60 };
    /// <summary>
    /// Percent of the strongest monster's level that is subtracted in the shortcut score, using the
    /// same difficulty index.
    /// </summary>
    int[] slv_late = { 25, 50, 75, 100 };

    /// <summary>
    /// Scales monster mca_def and mca_ame by the difficulty index.
    /// </summary>
    int[] game_lv_def_late = { 45, 65, 90, 40 };
    /// <summary>
    /// Scales monster mca_sp by the difficulty index.
    /// </summary>
    int[] game_lv_spd_late = { 60, 80, 100, 50 };

    /// <summary>
    /// Bonus added to par6 when the value at scr_hensu[522 + id] is 150 or more. The index is that
    /// value minus 150, so 153 adds 120, and the 16 entries cover 150–165.
    /// </summary>
    short[] amr_def_tbl = {
        0, 0, 50, 120, 250, 400, 500, 600, 750, 850, 900, 950, 1200, 1400, 1700, 1999,
    };

    /* 戦闘時の設定 */
    void pha_btl_ini(GameLib app)
    {
        // Loop counter for the model delete and load passes below.
        int i;

        /* ショートカットリストクリア */
        btl_chr_obj_layer_reset();

        GSYS.route_ctrl_init(1);

        ply_next_pos_init(app);
        shared_data.sys_window_flg |= KEY_DIR_20;
        shared_data.key_spr_not_draw = 1;
        app.kp_big_emy_flg = false;

        // 再戦用データ初期化
        btl_retry_data_init(app);

        ctl_img_free(app);              /* コントローラを消す */
        map_chr_img_free(app);          /* キャラマップ上のアイコンを消す */
        menu_bup_img_delete(app);       /* 上画面 モンスターステータス用画像削除 */
        keep_read_tex_name_reset();     // 事前読み込みしたテクスチャのファイル名リストリセット

        // Frees field-screen image slots before the battle loads its own; GSYS.res_unload_req_flg
        // below asks for resources to be unloaded.
        image_delete(app, 11);
        image_delete(app, KEY_DIR_MOVE);
        image_delete(app, KEY_DIR_27);
        image_delete(app, KEY_DIR_SHARP);
        menu_bup_sub_img_del(app);
        app_image_delate(app);

        app.map_op_del_flg = true;
        GSYS.res_unload_req_flg = 1;
        // A zoom other than 1 is kept in app.bk_layer_zoom before the layer is reset to 1. A zoom
        // already at 1 leaves bk_layer_zoom untouched.
        if(layer_zoom[1] != 1.0f)
        {
            app.bk_layer_zoom = layer_zoom[1];
            layer_zoom[1] = 1.0f;
        }

        // The black strip and its image are redrawn in every battle setup phase. The
        // second-to-last argument is app.sysTim % 8 times KEY_DIR_SC_DN, so it cycles through
        // eight values as the system timer advances.
        draw_ptn_sub2(app, 98, 622, 560+screen_ofy, 100, 100, 0, icade_col_par_get(), 100, 0, 0, 0, 0, 0, 0);                    // キャラクタが並ぶ黒矩形
        draw_ptn_sub2(app, 99, 564, 560+screen_ofy, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim%8*KEY_DIR_SC_DN, 0);              // キャラクタが並ぶ（さがす）画像

        // Sets the phase that runs next.
        app.gamPha = KEY_DIR_MOVE;

        // ゴミ回収
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();

        /* 表示オブジェクト 追加読み込み */
        if (app.def_chr_obj_num > app.sys_save[KEY_DIR_31])
        {
            for (i = app.sys_save[KEY_DIR_31]; i < app.def_chr_obj_num; i++)
            {
                // Slot i holds the character model and slot i + KEY_DIR_24 its shadow model, which
                // exists only when app.shadow_use_flg is false.
                deleteGameObjectRec(i + 0);
                if (!app.shadow_use_flg) { deleteGameObjectRec(i + KEY_DIR_24); }
            }
        }
        else if (app.def_chr_obj_num < app.sys_save[KEY_DIR_31])
        {
            for (i = app.def_chr_obj_num; i < app.sys_save[KEY_DIR_31]; i++)
            {
                // Temp GFX Workaround //
                if (i == 3 && !app.shadow_use_flg)
                {
                    GSYS.fbx_data_read(i + 0, "cha/k_cha0" + i);
                }
                else
                {
                    GSYS.fbx_data_read(i + 0, "cha/cha0" + i);
                }
                // Material and transform setup run on the object just read into slot i.
                btl_chr_material_set(i + 0);
                cha_btl_trans_obj_set(app, i, 0);
                if (!app.shadow_use_flg)
                {
                    // The shadow mesh "cha/S" goes into the companion slot and is attached to the
                    // character under the name "shadow".
                    GSYS.fbx_data_read(i + KEY_DIR_24, "cha/S");
                    GSYS.obj_parent_set(i + 0, i + KEY_DIR_24, "shadow");
                }
            }
        }
        // Records the new model count so the next battle compares against it.
        app.def_chr_obj_num = (short)app.sys_save[KEY_DIR_31];
    }

    /* 戦闘リトライ時のセット */
    void pha_btl_retry_ini(GameLib app)
    {
        int i;

        app.jidou_muki = -1;
        // scr_hensu[261] defaults to 2 while still zero; any other value is kept.
        if (app.scr_hensu[261] == 0) { app.scr_hensu[261] = 2; }
        app.scr_flg[59] = 0;
        app.snow_btl_map_flg = false;
        app.btl_pause_flg = 0;
        app.gamPha = KEY_DIR_21;
        app.sftKeyChg = 0;
        app.ply_stat_draw_flg = 1;

        // When btl_retry_flg is 0 the battle images are rebuilt; otherwise the existing ones are
        // reused.
        if (app.btl_retry_flg == 0)
        {
            btl_chr_img_init(app);
            menu_bup_img_delete(app);       /* 上画面 モンスターステータス用画像削除 */
        }

        draw_ptn_sub2(app, 98, 622, 560+screen_ofy, 100, 100, 0, icade_col_par_get(), 100, 0, 0, 0, 0, 0, 0);                    // キャラクタが並ぶ黒矩形
        draw_ptn_sub2(app, 99, 564, 560+screen_ofy, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim%8*KEY_DIR_SC_DN, 0);              // キャラクタが並ぶ（さがす）画像

        // Only party slots below sys_save[KEY_DIR_31] hold models, so the loop runs six times but
        // acts only up to the party count.
        for (i = 0; i < 6; i++)
        {
            if (i < app.sys_save[KEY_DIR_31])
            {
                // Each model's animations are stopped, its transform is cleared and a 3D delete
                // request is queued. Culling is then set to BasedOnRenderers, so Unity skips
                // animating the model while none of its renderers are visible.
                chr_btl_animation_all_stop(app, i, -1);
                GSYS.cobj_data_obj[i + 0].transform.rotation = new Quaternion(0, 0, 0, 0);
                GSYS.cobj_data_obj[i + 0].transform.position.Set (0, 0, 0);
                g3d_del_req(GSYS.cobj_data_obj[i + 0]);
                GSYS.cobj_data_obj[i + 0].animation.cullingType = AnimationCullingType.BasedOnRenderers;
            }
        }
        // Same double collection as in pha_btl_ini.
        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
    }

    /* 戦闘時のマップ設定(1) */
    void pha_btl_ini_map(GameLib app)
    {
        app.sftKeyChg2 = 0;
        if (app.btl_retry_flg != 0) { app.sftKeyChg2 = 0; }

        // loop holds the battle field number, not a loop count. It defaults to 1 and later indexes
        // the lighting tables.
        int loop = 1;

        // A negative app.scr_btl_field means no field was forced. The field then comes from
        // scr_hensu[299] if that is set, or else from the map square under the player.
        if (app.scr_btl_field < 0)
        {
            if (app.scr_hensu[299] == 0)
            {
                int x, y, sq;
                // Tile coordinates are pixel positions divided by 60, so a player at x 300, y 125
                // reads square [5][2]. Only the low 16 bits of that entry are used as the square
                // type.
                x = app.gchr_x[app.plyIdx] / 60;        /* 戦闘マップの種類を求める */
                y = app.gchr_y[app.plyIdx] / 60;
                sq = (int)app.map_data_put[x][y] & 0xffff;
                // Checks run in order and the first match wins: the script flag forces field 4,
                // then squares up to KEY_DIR_8 give 2, 77–84 give 1, KEY_DIR_ALL–69 give 3, and
                // anything else gives 1.
                if (app.scr_flg[KEY_DIR_25] == 1) { loop = 4; }
                else if (sq <= KEY_DIR_8) { loop = 2; }
                else if (sq >= 77 && sq <= 84) { loop = 1; }
                else if (sq >= KEY_DIR_ALL && sq <= 69) { loop = 3; }
                else { loop = 1; }
            }
            else
            {
                // scr_hensu[299] holds the argument for btl_map_num_set plus one; a value of 0
                // takes the branch above instead.
                loop = btl_map_num_set(app, app.scr_hensu[299] - 1) - 0;
            }
        }
        else
        {
            // A forced field is used once and then cleared to -1, so the next battle picks its
            // field again.
            loop = app.scr_btl_field - 0;
            app.scr_btl_field = -1;
        }
        app.keep_btl_field = (short)loop;

        // On a rematch the field images and lighting already set are kept.
        if (app.btl_retry_flg == 0)
        {
            btl_chr_img_init(app);
            btl_map_png_set(app, loop);

            // Light rotation and, when shadow use is on, shadow strength come from the field's row
            // in the two 32-entry tables.
            app.light_obj.transform.rotation = Quaternion.Euler(new Vector3(btl_light_rotate_tbl[loop][0], btl_light_rotate_tbl[loop][1], btl_light_rotate_tbl[loop][2]));
            if (app.shadow_use_flg)
            {
                app.d_light.shadowStrength = btl_light_strength_tbl[loop];
            }
        }

        app.gamPha = KEY_DIR_ANA_ALL3;

        draw_ptn_sub2(app, 98, 622, 560+screen_ofy, 100, 100, 0, icade_col_par_get(), 100, 0, 0, 0, 0, 0, 0);                    // キャラクタが並ぶ黒矩形
        draw_ptn_sub2(app, 99, 564, 560+screen_ofy, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim%8*KEY_DIR_SC_DN, 0);              // キャラクタが並ぶ（さがす）画像
    }

    /* 戦闘時のマップ設定(2) */
    void pha_btl_ini_map2(GameLib app)
    {
        // Effect request defaults: first index, normal speed and size, and no delay.
        req_efe_idx = 0;
        req_efe_speed = 1.0f;
        req_efe_delay = 0.0f;
        req_efe_size = 1.0f;

        app.now_def_cam_type = 0;   /* カメラポジセット */

        app.mnuFlg = 0;
        app.selMnu = 0;
        app.selBtl = 0;

        app.map_rewrite_flg = 1;                /* マップ再描画 */
        // This value is replaced by 75 further down before the method returns.
        app.gamPha = KEY_DIR_22;

        app.btl_pha = 0;

        app.joy_wait = 2;
        app.btl_mst_max = 0;
        app.efe_draw_flg = 0;
        app.worpWalk = 0;

        app.player_max = (sbyte)player_num_get(app);

        btl_init(app);
        app.btl_esc_flg = false;

        // btl_esc_flg is set when scr_hensu[276] is 0, or when scr_hensu[277] is neither 0 nor 2.
        // pha_btl_ini2 requires it for monster resizing, the shortcut score and the preemptive
        // roll.
        if (app.scr_hensu[276] == 0 || (app.scr_hensu[277] != 0 && app.scr_hensu[277] != 2))
        {
            app.btl_esc_flg = true;
        }

        // Copies six values per member from the group for this party size, so app.player_max must
        // be 1–6; for 2 players it reads btl_chr_pos_dat_sub[1][0] and [1][1].
        for (int loop_i = 0; loop_i < app.player_max; loop_i++)
        {
            for (int loop_j = 0; loop_j < 6; loop_j++)
            {
                app.btl_chr_pos_dat[loop_i, loop_j] = btl_chr_pos_dat_sub[app.player_max - 1][loop_i][loop_j];
            }
        }

        // Starts the shortcut score at zero; pha_btl_ini2 adds to it and subtracts from it.
        app.btl_short_cut_num = 0;
        app.gamPha = 75;
        app.ply_fbx_load_idx = 0;
        draw_ptn_sub2(app, 98, 622, 560+screen_ofy, 100, 100, 0, icade_col_par_get(), 100, 0, 0, 0, 0, 0, 0);                    // キャラクタが並ぶ黒矩形
        draw_ptn_sub2(app, 99, 564, 560+screen_ofy, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim%8*KEY_DIR_SC_DN, 0);              // キャラクタが並ぶ（さがす）画像
    }

    /* 戦闘判定 */
    void pha_btl_ini2(GameLib app)
    {
        // Locals are reused for several meanings. px is a character id in the player loop and a
        // monster slot later, and i, j, k and m change role between passes.
        int i, j, k, m, px, py, ps1, ps2, ana_bonus;
        int par0, par1, par2, par3, par4, par5, par6, par7, par8, par9;
        // Set once a monster has been enlarged or shrunk, so at most one resize happens per
        // battle.
        bool fug_flg = false;

        narabi_chk(app);

        // battle_flg stays false while players are built and is set after btl_brain_set.
        app.battle_flg = false;

        int plys;
        // At most four players are built, and the loop stops early at app.player_max.
        for (plys = 0; plys < 4; plys++)                    //プレーヤの準備
        {
            if (plys == app.player_max) { break; }

            ana_bonus = 0;
            // px is the character id in party slot plys; every stat below is read at a fixed base
            // plus that id.
            px = app.scr_hensu[269 + plys];

            // Each sum adds the same id across several stat blocks. par0, par1 and par3 start
            // equal, as do par4, par5 and par7, and also par6, par8 and par9.
            par3 = par1 = par0 = app.scr_hensu[474 + px] + app.scr_hensu[562 + px] + app.scr_hensu[928 + px] + app.scr_hensu[968 + px];
            par7 = par5 = par4 = app.scr_hensu[498 + px] + app.scr_hensu[586 + px] + app.scr_hensu[952 + px];
            par9 = par8 = par6 = app.scr_hensu[490 + px] + app.scr_hensu[570 + px] + app.scr_hensu[936 + px] + app.scr_hensu[976 + px];

            par2 = app.scr_hensu[506 + px] + app.scr_hensu[578 + px] + app.scr_hensu[944 + px];

            // Only par0, par4 and par6 are capped at 9999, and their copies keep the raw sum, so a
            // sum of 12000 gives par0 9999 and par1 12000.
            if (par6 > 9999) { par6 = 9999; }
            if (par0 > 9999) { par0 = 9999; }
            if (par4 > 9999) { par4 = 9999; }

            // The first item moves half of par6 into par0 and halves par6 and par8; par6 800 adds
            // 400 to par0 and leaves par6 at 400. The second item moves that half into par7 and
            // copies par7 to par4. Only one of the two applies.
            if (chr_soubi_chk(app, plys, 269) != 0)             //ディバインマシンガン  P
            {
                par0 += par6 / 2; par6 /= 2; par8 /= 2;
            }
            else if (chr_soubi_chk(app, plys, 270) != 0)        //ディバインマシンガン  H
            {
                par7 += par6 / 2; par4 = par7; par6 /= 2; par8 /= 2;
            }

            if (app.scr_hensu[514 + px] >= 70)                  //若干の攻撃力アップ
            {
                par0 += get_equ_wep_atk(app, px, 0);
            }

            if (app.scr_hensu[522 + px] >= 150)                 //魔法防御力アップ
            {
                par6 += amr_def_tbl[app.scr_hensu[522 + px] - 150];
            }

            ps1 = chr_para_get(app, px, 8);
            ps2 = chr_para_get(app, px, 6);

            // par3 and par5 are recomputed here, replacing their earlier values. par5 is read from
            // the slot that the plasma branch below writes SP back into.
            par3 = app.scr_hensu[418 + px] + app.scr_hensu[554 + px] + app.scr_hensu[730 + px];
            par5 = app.scr_hensu[410 + px];

            if (chr_soubi_chk(app, plys, 258) != 0)             //定額呪鍵 ボム    HP無限
            {
                par3 = 9999;
            }

            // Passes 0 to make a player combatant, with the negative id -(1 + px),
            // btl_ptn_start[px] and party slot plys.
            btl_chr_make(app, 0, ps1, ps2, par3, par5, par0, par1, par6, par8, par4, par7, par2,   //ここで戦闘キャラを作る
                -(1 + px), btl_ptn_start[px], app.scr_hensu[864 + px], 1, plys, app.scr_hensu[738 + px], 0);

            jskill_chk(app, plys);                          //JSキルチェック

            // Equipment checks after creation adjust the new combatant: a status, flag bits, a
            // counter or a stat boost.
            if (chr_soubi_chk(app, plys, 243) != 0)             //好感度アイコン ボム
            {
                kyoutuu_stat_set(app, plys, 14, 0, 200, 0, 0);
            }
            if (chr_soubi_chk(app, plys, 245) != 0)             //気弱アイコン   ボム
            {
                app.btl_chr_flg3[plys] |= KEY_DIR_4;
            }

            if (chr_soubi_chk(app, plys, 260) != 0)             //おくびょう者ボム 逃げ +50%
            {
                app.btl_chr_flg3[plys] |= 4;
            }
            if (chr_soubi_chk(app, plys, 229) != 0)             //ぼくのパパは科学者ボム
            {
                btl_chr_flg_set(app, plys, 0x4000);
                stat_counter_set(app, plys, 14, 4, 6);
            }

            // Item 197 and item 198 are checked in that order and only one applies. Item 198 fills
            // SP to its maximum and writes it back to scr_hensu[410 + id] so the stored value
            // matches.
            if (chr_soubi_chk(app, plys, 197) != 0)             //かなしばりのじゅつボム
            {
                para_all_up_set(app, plys, KEY_DIR_ANA_ALL, 0);
            }
            else if (chr_soubi_chk(app, plys, 198 /*"定額呪鍵 プラズマ"*/) != 0)     //プラズマ 通常モンスターはSP消費無し
            {
                app.btl_chr_sp[plys] = app.btl_chr_sp_write[plys] = app.btl_chr_sp_max[plys];
                app.scr_hensu[410 + app.scr_hensu[269 + plys]] = (short)app.btl_chr_sp[plys];   //スマブラモードでSPを回復したローカルデータをグローバルに反映(ルーンマスターの定額呪鍵のことを考えて)
            }

            // Every player starts at scale 0.7 on each axis. The _kp arrays keep a copy of each
            // combatant's starting scale.
            app.btl_chr_scale_kp[plys, 0] = app.btl_chr_scale[plys, 0] = 0.7f;
            app.btl_chr_scale_kp[plys, 1] = app.btl_chr_scale[plys, 1] = 0.7f;
            app.btl_chr_scale_kp[plys, 2] = app.btl_chr_scale[plys, 2] = 0.7f;
        }

        // Runs once all players exist.
        btl_brain_set(app);

        app.battle_flg = true;

        i = 0;
        m = 0;

        // scr_hensu[317] is the monster group number. Only a first attempt sets a new group with
        // now_monster_set, so a rematch fights the same one.
        i = app.scr_hensu[317];                                     //モンスターの種類を求める

        px = 0;
        if (app.btl_retry_flg == 0) { now_monster_set(app, i); }    // 再戦以外
        monster_set(app, i);
        btl_mon_name_get(app, i);

        area_data_del(app, -1);
        i = j = k = 0;

        // Counts monsters of type 4 or 6. k advances only on filled slots, so it indexes
        // monster_dat_tbl compactly and ends as the monster count passed to area_free_chk.
        app.wlong_emy_num = 0;                                      //遠隔マトのモンスター
        for (m = 0; m < 6; m++)
        {
            if (app.now_monster_group_tbl[m] != -1)
            {
                if (app.monster_dat_tbl[k][1] == 4 ||               //先制UPのモンスター
                    app.monster_dat_tbl[k][1] == 6) { app.wlong_emy_num++; }

                k++;
            }
        }

        m = j = 0;

        app.middle_emy_flg = false;
        app.big_emy_flg = app.emy_heni_flg = app.emy_taru_iwa_flg = false;
        // Placement pass: px walks the six group slots and i is the compact monster index used as
        // py.
        for (px = 0; px < 6; px++)
        {
            if (app.now_monster_group_tbl[px] >= 0)
            {
                py = i;
                // Groups below 60 choose areas at random on a first attempt and reuse
                // app.mon_set_area_tbl on a rematch; other groups take area 4 + px.
                if (app.scr_hensu[317] < 60)    //雑魚敵以外 ボスが切り替え戦い處の誰れにあたるか
                {
                    if (app.btl_retry_flg == 0)
                    {
                        // A zero result skips this monster, leaving it without an area.
                        ps2 = area_free_chk(app, app.monster_dat_tbl[py][1], k);    // 配置不可マップ

                        if (ps2 != 0)
                        {
                            if (app.monster_dat_tbl[py][1] == 4 ||  //前座の処理追加
                                app.monster_dat_tbl[py][1] == 6 || app.monster_dat_tbl[py][1] == 2)
                            {
                                // Types 4, 6 and 2 take area 4 or 6 and also need the area three
                                // above to be free; drawing 6 needs both 6 and 9 empty.
                                do {
                                    ps1 = 4 + (srnd(app) % 2) * 2;
                                } while (area_chr_chk(app, ps1, 1) != 0 || area_chr_chk(app, ps1 + 3, 1) != 0);
                            }
                            else if (app.monster_dat_tbl[py][1] == 1)   //触手でデバイス型は端
                            {
                                // Type 1 takes area 4 or 6 but checks only that area.
                                do {
                                    ps1 = 4 + (srnd(app) % 2) * 2;
                                } while (area_chr_chk(app, ps1, 1) != 0);
                            }
                            else if (i == 0)
                            {
                                // The first monster of any other type takes 4 or 6 without a
                                // check.
                                ps1 = 4 + (srnd(app) % 2) * 2;
                            }
                            else
                            {
                                // Later monsters draw from 4–9 until a free area comes up. 5 and 8
                                // are rejected because (ps1 - 4) % 3 is 1 for them.
                                do {
                                    ps1 = 4 + (srnd(app) % 6);
                                } while ((ps1 - 4) % 3 == 1 || area_chr_chk(app, ps1, 1) != 0);
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (app.mon_set_area_tbl[px] >= 0)
                        {
                            ps1 = app.mon_set_area_tbl[px];
                        }
                        else { continue; }
                    }
                }
                else
                {
                    ps1 = 4 + px;
                }

                if (ps1 < 7)                        //伝言オーバー防止
                {
                    if (app.monster_dat_tbl[py][1] >= 1 || (app.monster_dat_tbl[py][KEY_DIR_7] & 0x1000) != 0)
                    {
                        app.middle_emy_flg = true;  //メッセージスピードアップ命令 モンスターが並びを小さく1に設定
                    }
                }
                // m counts placed monsters; a count of 1 later moves a lone monster to a fixed
                // area.
                m++;                                //デバイス
                app.big_emy_flg = app.big_emy_flg2 = false;
                app.mon_set_area_tbl[px] = (short)ps1;

                //設定に保存した大きさと現在の大きさの比率可保存しない
                app.btl_chr_scale[py + app.btl_ply_max, 0] = app.monster_dat_tbl[py][2] * 0.8f / 100f;
                app.btl_chr_scale[py + app.btl_ply_max, 1] = app.monster_dat_tbl[py][2] * 0.8f / 100f;
                app.btl_chr_scale[py + app.btl_ply_max, 2] = app.monster_dat_tbl[py][2] * 0.8f / 100f;

                // Monster combatants follow the players, so the index is py + btl_ply_max.
                area_emy_idx_set(app, ps1, py + app.btl_ply_max, app.monster_dat_tbl[py][1]);

                if (app.btl_retry_flg == 0)
                {
                    // A first attempt clears the kept shrink flag; a rematch keeps it so the same
                    // resize happens again.
                    app.kp_small_emy_flg[py] = false;
                }

                // Resizing is tried only for the first slot, only when btl_esc_flg is set and four
                // or more players are present, and only once per battle.
                if (!fug_flg && app.btl_esc_flg && px == 0 && player_num_get(app) >= 4)
                {
                    // ジャンプ／胎児／いもむし／死の痕
                    ana_bonus = 0;
                    bool nami_jump = false;
                    bool nami_taiji = false;
                    // Bit 256 of the monster's flags sets ana_bonus to -1, which blocks resizing.
                    if ((app.monster_dat_tbl[py][KEY_DIR_7] & 256) != 0) { ana_bonus = -1; }

                    if (ana_bonus != -1)
                    {
                        if (app.btl_retry_flg == 0)
                        {
                            // Each unit returned by all_chr_soubi_chk adds 10 to the percent
                            // chance, so a result of 2 triggers on draws 0–19. The second roll
                            // runs only if the first fails.
                            if ((srnd(app) % 100) < (10 * (all_chr_soubi_chk(app, 221, 0))))
                            {
                                nami_jump = true;
                            }
                            else if ((srnd(app) % 100) < (10 * (all_chr_soubi_chk(app, 222, 0))))
                            {
                                nami_taiji = true;
                            }
                        }

                        // && binds tighter than ||. The test passes on a first attempt with srnd %
                        // KEY_DIR_3 at most ana_bonus (0 here), on a rematch where the enlarge or
                        // shrink flag was kept, or whenever either item roll hit.
                        if ((srnd(app) % KEY_DIR_3) <= ana_bonus && app.btl_retry_flg == 0 || (app.btl_retry_flg != 0 && (app.kp_big_emy_flg || app.kp_small_emy_flg[py]) || nami_jump || nami_taiji))
                        {
                            fug_flg = true;
                            // A 70 percent roll enlarges unless the monster was shrunk before or
                            // nami_taiji hit, and a kept enlarge or nami_jump always enlarges.
                            // Every other case shrinks.
                            if ((srnd(app) % 100) < 70 && app.kp_small_emy_flg[py] == false && nami_taiji == false || /*巨大化していた敵連続戦闘*/ app.kp_big_emy_flg || nami_jump /*ジャンプパンチに当たった敵*/ )
                            {
                                // Enlarging lowers the shortcut score by 10 and sets bit 0x400000
                                // on the monster.
                                app.btl_short_cut_num -= 10;
                                app.btl_chr_flg2[py + app.btl_ply_max] |= 0x400000;

                                // Growth depends on type. Type 1 doubles, types 4 and 6 double x
                                // and y and scale z by 1.25, type 2 uses 1.43, and all others
                                // triple, so a base of 1.0 becomes 3.0.
                                if (app.monster_dat_tbl[py][1] == 1)        //触手系の場合
                                {                                       //通常の2倍
                                    app.btl_chr_scale[py + app.btl_ply_max, 0] *= 2.0f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 1] *= 2.0f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 2] *= 2.0f;
                                }
                                else if (app.monster_dat_tbl[py][1] == 4 ||
                                         app.monster_dat_tbl[py][1] == 6)   //開かれた系
                                {                                       //通常の2.0*1.25
                                    app.btl_chr_scale[py + app.btl_ply_max, 0] *= 2.0f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 1] *= 2.0f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 2] *= 1.25f;
                                }
                                else if (app.monster_dat_tbl[py][1] == 2)   //胎児系
                                {                                       //エンロータの絵サイズ*1.43 (エンロータの絵サイズ*2倍とする)
                                    app.btl_chr_scale[py + app.btl_ply_max, 0] *= 1.43f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 1] *= 1.43f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 2] *= 1.43f;
                                }
                                else                                        //普通のモンスターは3倍
                                {
                                    app.btl_chr_scale[py + app.btl_ply_max, 0] *= 3.0f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 1] *= 3.0f;
                                    app.btl_chr_scale[py + app.btl_ply_max, 2] *= 3.0f;
                                }

                                // ボスは切り替え表現しない
                                for (j = 1; j < 6; j++)
                                    app.now_monster_group_tbl[j] = -1;

                                k = 1;

                                app.big_emy_flg = true;
                                app.emy_heni_flg = true;
                                app.middle_emy_flg = false; //原因がよく分からなかったが追加
                            }//胎児
                            else
                            {
                                // Shrinking sets bit 0x1000000, halves the scale and records
                                // kp_small_emy_flg for a rematch.
                                app.btl_chr_flg2[py + app.btl_ply_max] |= 0x1000000;
                                app.btl_chr_scale[py + app.btl_ply_max, 0] *= 0.5f;
                                app.btl_chr_scale[py + app.btl_ply_max, 1] *= 0.5f;
                                app.btl_chr_scale[py + app.btl_ply_max, 2] *= 0.5f;

                                app.kp_small_emy_flg[py] = true;
                                app.emy_heni_flg = true;
                            }
                        }
                    }
                }

                // The kept scale is copied after any resize, so it holds the resized values.
                app.btl_chr_scale_kp[py + app.btl_ply_max, 0] = app.btl_chr_scale[py + app.btl_ply_max, 0];
                app.btl_chr_scale_kp[py + app.btl_ply_max, 1] = app.btl_chr_scale[py + app.btl_ply_max, 1];
                app.btl_chr_scale_kp[py + app.btl_ply_max, 2] = app.btl_chr_scale[py + app.btl_ply_max, 2];

                // Raises j to this monster's level when that is higher; j feeds the shortcut
                // score.
                if (j < app.btl_emy_lv[i])
                {
                    j = app.btl_emy_lv[i];  //先制攻撃に使用
                }

                i++;
            }
        }

        app.takara_num = 0;

        // Adds the player count minus the placed monster count; 4 players and 2 monsters add 2.
        app.btl_short_cut_num += (short)(app.btl_ply_max - i);  //ショートカット戦闘の判定
        i = 0;

        // i becomes the sum over the party of the value at scr_hensu[738 + id], which is also
        // passed to btl_chr_make above.
        for (px = 0; px < app.btl_ply_max; px++)
        {
            i += app.scr_hensu[738 + app.scr_hensu[269 + px]];      //幸運度
        }

        // With btl_esc_flg and bit 0 of sys_save[KEY_DIR_SC_DN] set, the score gains the party
        // average minus j times the slv_late percent; average 40, j 20 and index 1 give 40 - 10 =
        // 30. Otherwise the score is zeroed, cancelling the earlier changes.
        if (app.btl_esc_flg && (app.sys_save[KEY_DIR_SC_DN] & 1) != 0)
        {
            app.btl_short_cut_num += (short)((i / app.btl_ply_max) - (j * slv_late[(int)app.scr_flg[140]]) / 100);
        }
        else
        {
            app.btl_short_cut_num = 0;
        }

        app.fast_emy_num = 0;

        // Build pass: only slots with both a group and an area become combatants.
        for (px = 0; px < 6; px++)                          //モンスターの準備
        {
            if (app.now_monster_group_tbl[px] >= 0 && app.mon_set_area_tbl[px] >= 0)
            {
                // py comes from btl_chr_max, which the code below reads at btl_chr_max - 1 as the
                // combatant just made, so each pass reads the next monster row.
                py = app.btl_chr_max - app.btl_ply_max;
                par4 = app.monster_dat_tbl[py][4];      //SP
                par5 = app.monster_dat_tbl[py][5];      //HP

                ps2 = app.monster_dat_tbl[py][10];      //素早さ master
                ps1 = app.mon_set_area_tbl[px];

                // With a single placed monster its area is replaced. Types 7, 4 and 6 use
                // KEY_DIR_5, type 2 uses KEY_DIR_12 and becomes a big enemy unless shrunk, and
                // others use 10.
                if (m <= 1)                             //雑魚敵の配置
                {
                    ps1 = 10;
                    if (app.monster_dat_tbl[py][1] == 7 ||
                        app.monster_dat_tbl[py][1] == 4 ||
                        app.monster_dat_tbl[py][1] == 6) { ps1 = KEY_DIR_5; }
                    else if (app.monster_dat_tbl[py][1] == 2)
                    {
                        ps1 = KEY_DIR_12;
                        if ((app.btl_chr_flg2[py + app.btl_ply_max] & 0x1000000) == 0)
                        {
                            app.big_emy_flg = app.big_emy_flg2 = true;  //ボス戦だったら 大きさ配置
                            app.middle_emy_flg = false;
                        }
                    }
                }

                // Groups below KEY_DIR_18 multiply both data values by 100, and flag bit 1
                // multiplies them by 10 more.
                if (app.now_monster_group_tbl[px] < KEY_DIR_18)         //カタールの逆怪獣
                {
                    par4 *= 100;
                    par5 *= 100;
                }

                if ((app.monster_dat_tbl[py][KEY_DIR_7] & 1) != 0)
                {
                    par4 *= 10;
                    par5 *= 10;            //全滅用タマゴ
                }

                // Percent multipliers, where 100 means unchanged.
                int lv_late = 100;
                int spd_late = 100;
                int mca_atk = 100;
                int mca_def = 100;
                int mca_ame = 100;
                int mca_agl = 100;
                int mca_sp = 100;

                // j now carries the monster type into btl_chr_make.
                j = app.monster_dat_tbl[py][1];

                // Difficulty 2 leaves atk, agl and sp at 100 and sets def and ame to 90.
                // Difficulty 0 gives atk and agl 180, sp 60, and def and ame 45.
                mca_agl = mca_agl * game_lv_late[(int)app.scr_flg[140]] / 100;
                mca_sp = mca_sp * game_lv_spd_late[(int)app.scr_flg[140]] / 100;       //難易度 順調 見なおして

                mca_atk = mca_atk * game_lv_late[(int)app.scr_flg[140]] / 100;
                mca_def = mca_def * game_lv_def_late[(int)app.scr_flg[140]] / 100;
                mca_ame = mca_ame * game_lv_def_late[(int)app.scr_flg[140]] / 100;

                mca_ame = mca_ame * 100 / 100;
                mca_def = mca_def * 100 / 100;

                // 0x1400000 combines the enlarged and shrunk bits. An enlarged monster gets fixed
                // multipliers in place of the difficulty ones and is passed as type 7, while a
                // shrunk one changes only def and sp.
                if ((app.btl_chr_flg2[py + app.btl_ply_max] & 0x1400000) != 0) //巨大化していた
                {
                    if ((app.btl_chr_flg2[py + app.btl_ply_max] & 0x400000) != 0)   //攻撃力防御力が通常の2倍となる。ロランデール
                    {
                        mca_agl = 150;
                        mca_sp = 75;
                        mca_atk = 800;
                        mca_def = 135;
                        mca_ame = 200;
                        j = 7;//普通のモンスターと同じ扱いになる
                    }
                    else
                    {
                        mca_def = 75;
                        mca_sp = 150;
                    }
                }


                // Monsters whose column 7 is -1 keep def at 100. Groups 97–100 reset most
                // multipliers to 100 and give a par4 of 0 the value 9999999.
                if (app.monster_dat_tbl[py][7] == -1)
                {
                    mca_def = 100;
                }
                else if (app.scr_hensu[317] == 97/*宇宙戦艦キャベツン*/ || app.scr_hensu[317] == 98/*ケストラ*/ || app.scr_hensu[317] == 99 || app.scr_hensu[317] == 100)
                {
                    mca_def = mca_sp = mca_agl = mca_atk = 100;
                    if (par4 == 0)
                    {
                        par4 = 9999999;
                    }/*SP 0対策*/
                }

                if (app.scr_flg[KEY_DIR_17] != 0 && app.scr_hensu[317] == 60)   /* カタール最後のボス戦 */
                {
                    mca_agl = 1000000;
                    mca_sp = 1000000;
                    mca_atk = 2000000;
                    mca_def = 10000;
                    mca_ame = 100000;
                }

                // Passes 1 to make a monster. Each stat is its base value times the matching
                // multiplier over 100, so a base of 5000 with mca_agl 180 becomes 9000.
                btl_chr_make(app, 1, (par4 * mca_atk) / 100, (par4 * mca_atk) / 100, (par5 * mca_agl) / 100,   //ここでモンスターを作る
                                 (par5 * mca_agl) / 100, (app.monster_dat_tbl[py][6] * mca_ame) / 100, (app.monster_dat_tbl[py][6] * mca_ame) / 100,
                                 (app.monster_dat_tbl[py][7] * mca_def) / 100, 0, (app.monster_dat_tbl[py][8] * mca_agl) / 100, (app.monster_dat_tbl[py][9] * mca_agl) / 100,
                                 (ps2 * mca_sp) / 100, app.monster_dat_tbl[py][0], 0, 0, j, ps1, 0, app.monster_dat_tbl[py][KEY_DIR_7]);

                // Enlarged monsters of type 1 get a fixed width, and those of type 2 get a fixed
                // width and height.
                if ((app.btl_chr_flg2[app.btl_chr_max - 1] & 0x400000) != 0)
                {
                    if (app.monster_dat_tbl[py][1] == 1) { app.btl_chr_width[app.btl_chr_max - 1] = 150; }
                    else if (app.monster_dat_tbl[py][1] == 2) { app.btl_chr_width[app.btl_chr_max - 1] = 225; app.btl_chr_height[app.btl_chr_max - 1] = 300; }
                }

                // Registers the area again, this time with the created combatant's index.
                area_emy_idx_set(app, ps1, app.btl_chr_max - 1, app.monster_dat_tbl[py][1]);

                app.btl_emy_no[py] = app.now_monster_group_tbl[px];
                // Column KEY_DIR_6 holds the skill set plus one, and 0 means no skills.
                j = app.monster_dat_tbl[py][KEY_DIR_6] - 1;
                if (app.monster_dat_tbl[py][KEY_DIR_6] != 0)
                {
                    monster_skill_tbl_set(app, py, j, 5); //スキル
                }

                // Chest monsters are narrowed to a third of their width. Group numbers below 130
                // get contents from get_kibako_item_set; others load a model into object
                // KEY_DIR_1, placed from the area and rotated by btl_mon_pos_dat.
                if ((app.monster_dat_tbl[py][KEY_DIR_7] & SYS_KEY_BUTTON_ON) != 0)        //宝箱
                {
                    app.btl_chr_width[app.btl_chr_max - 1] = (short)((int)app.btl_chr_width[app.btl_chr_max - 1] / 3);   //鉄箱だった時の小ささ

                    if (app.btl_emy_no[py] < 130)//宝箱
                    {
                        get_kibako_item_set(app, py);                                               //宝箱の中身を決める
                    }
                    else //鉄箱
                    {
                        btl_mon_fbx_road(app, KEY_DIR_7, app.btl_chr_col_no[app.btl_chr_max - 1], 5, -2);
                        M_postTranslate2(KEY_DIR_1, emy_pos_get(app, app.btl_chr_max - 1, app.btl_chr_area[app.btl_chr_max - 1] - 4, 0),
                                                     emy_pos_get(app, app.btl_chr_max - 1, app.btl_chr_area[app.btl_chr_max - 1] - 4, 1),
                                                     emy_pos_get(app, app.btl_chr_max - 1, app.btl_chr_area[app.btl_chr_max - 1] - 4, 2));

                        M_postRotate2(KEY_DIR_1, btl_mon_pos_dat[app.btl_chr_area[app.btl_chr_max - 1] - 4, 3],
                                                 btl_mon_pos_dat[app.btl_chr_area[app.btl_chr_max - 1] - 4, 4],
                                                 btl_mon_pos_dat[app.btl_chr_area[app.btl_chr_max - 1] - 4, 5]);

                        g3d_col_set(KEY_DIR_1, new Color(1, 1, 1, 1));
                        if (GSYS.cobj_data_obj[KEY_DIR_1] != null)
                        {
                            GSYS.cobj_data_obj[KEY_DIR_1].animation.playAutomatically = false;
                            GSYS.cobj_data_obj[KEY_DIR_1].animation.Stop(anime_name_tbl[0]);
                            // Each of the nine clips gets its layer before clip 1 starts.
                            for (i = 0; i < 9; i++)
                            {
                                GSYS.cobj_data_obj[KEY_DIR_1].animation[emy_anime_name_tbl[i]].layer = emy_anime_layer_tbl[i];
                            }
                            GSYS.cobj_data_obj[KEY_DIR_1].animation.Play(emy_anime_name_tbl[1]);
                        }
                    }
                    // The chest's agility is saved in app.takara_spd and then zeroed on the
                    // combatant.
                    app.takara_spd = app.btl_chr_agl[app.btl_chr_max - 1];                      //行動が飛ばせなかったら +1 にする
                    app.btl_chr_agl[app.btl_chr_max - 1] = 0;
                    app.takara_num++;
                    app.emy_taru_iwa_flg = true;
                }

                app.btl_mst_thk[py] = (short)app.monster_dat_tbl[py][KEY_DIR_5];    //モンスターのオブジェが設定される

                j = 0;

                // Weighted draw as described at btl_mon_tag_thk_tbl: j steps over the thresholds
                // in pairs, and the value at j + 1 is kept.
                while (true)
                {
                    k = btl_mon_tag_thk_tbl[btl_mon_thk_tbl[app.btl_mst_thk[py]][0]][j];

                    if ((srnd(app) % 100) < k) { break; }

                    j += 2;
                }
                app.btl_mst_tag_thk[py] = btl_mon_tag_thk_tbl[(int)btl_mon_thk_tbl[(int)app.btl_mst_thk[py]][0]][j + 1];
                app.btl_mst_zoku[py] = (sbyte)app.monster_dat_tbl[py][11];
                jskill_chk(app, py + app.btl_ply_max);
                app.btl_mst_max++;

                app.fast_emy_num++;
            }
        }

        // Groups 87 and 94 get extra transform setup.
        if (app.scr_hensu[317] == 87 || app.scr_hensu[317] == 94)
        {
            lboss_btl_trans_obj_set(app);
        }

        // Positions, sizes and camera transparency are set after every combatant exists.
        btl_chr_pos_set(app);
        obj_size_set(app);

        btl_cam_alpha_tra_reset(app, 0);

        que_tbl_fset(app, 0, 0, app.btl_chr_max);

        // The start time is the mean agility of the first and last queue entries, so 30 and 10
        // give 20; each counter then starts at that value times KEY_DIR_8.
        app.btl_act_stn_time = ((short)((app.btl_chr_agl[app.btl_act_que_tbl[0]] + app.btl_chr_agl[app.btl_act_que_tbl[app.btl_chr_max - 1]]) / 2));

        for (px = 0; px < app.btl_chr_max; px++)
        {
            app.btl_act_que_time_cnt[px] = app.btl_act_stn_time * KEY_DIR_8;
        }

        //ここに先制攻撃かどうか
        srnd(app); srnd(app);
        i = (srnd(app) % 100);

        // On a first attempt with btl_esc_flg set and a score below KEY_DIR_4, k is 10, so a roll
        // of 0–9 is preemptive, and a hit on an item roll sets k to i + 1 to force it. Otherwise k
        // is -200, so a roll of 0–99 gives a normal start.
        if (app.btl_esc_flg && app.btl_retry_flg == 0 && app.btl_short_cut_num < KEY_DIR_4)       // 再戦ではない
        {
            k = 10;
            if ((srnd(app) % 100 < KEY_DIR_3 * all_chr_soubi_chk(app, 117/*猫じゃらし*/, 1)))
            {
                k = i + 1;
            }
            else if ((srnd(app) % 100 < KEY_DIR_3 * all_chr_soubi_chk(app, 187/*魔王の契約書*/, 1)))
            {
                k = i + 1;
            }
            else if ((srnd(app) % 100 < (KEY_DIR_3 * all_chr_soubi_chk(app, 242/*察知Lv2*/, 1))))
            {
                k = i + 1;
            }
        }
        else
        {
            k = -200;
        }

        /* 再戦の際の先制・不意打ち反転 */
        if (app.btl_retry_flg != 0)
        {
            // A rematch repeats the last start. Preemptive sets i to k - 1 and surprise sets it to
            // k + 1; with k at -200 these are -201 and -199.
            if (app.sensei_flg == true) { i = k-1; } else if (app.fuiuchi_flg == true) { i = k+1; }
        }

        // i below k gives a preemptive start. i equal to k or k + 1 gives a surprise start unless
        // a big enemy is present or item 188 is equipped; with k at 10, those are rolls 10 and 11.
        if (i < k)
        {
            btl_que_tbl_set(app, 1);    //先制攻撃
            if (japan) { btl_msg_log_set(app, string.Empty, "先制攻撃！", KEY_DIR_8); }
            else { btl_msg_log_set(app, string.Empty, "Preemptive strike!", KEY_DIR_8); }
            app.sensei_flg = true;
        }
        else if (i < k + 2 && !app.big_emy_flg)
        {
            if (all_chr_soubi_chk(app, 188/*奇襲の勇者*/, 1) != 0)
            {
                btl_que_tbl_set(app, 0);
            }
            else
            {
                btl_que_tbl_set(app, 2);    //不意打ち
                if (japan) { btl_msg_log_set(app, string.Empty, "不意をつかれた！", KEY_DIR_8); }
                else { btl_msg_log_set(app, string.Empty, "Caught off guard!", KEY_DIR_8); }
                app.fuiuchi_flg = true;
            }
        }
        else
        {
            btl_que_tbl_set(app, 0);
        }

        act_tbl_copy(app);     //先行されているキャラクタも1行動する予約

        for (px = 0; px < app.btl_ply_max; px++)
        {
            // Item 267 zeroes that player's counter after the queue is built.
            if (chr_soubi_chk(app, px, 267) != 0/*ボクと契約して!*/)
            {
                app.btl_act_que_time_cnt[px] = 0;
            }
        }

        app.result_start_flg = false;
        app.btl_pha = 0;

        // A score of KEY_DIR_4 or more ends the battle at once: every monster is killed, messages
        // are cleared, reward rates are set to 1 and btl_pha becomes 5.
        if (app.btl_short_cut_num >= KEY_DIR_4)             // ショートカット戦闘
        {
            btl_data_ini(app);                              //CTキャラを一応初期化する

            for (py = app.btl_ply_max; py < app.btl_chr_max; py++)
            {
                btl_death_set(app, py, 1);                  //モンスターは瞬殺

                // Clears bit 0x20 on each killed monster.
                app.btl_chr_flg[py] &= ~0x20;
            }

            app.btldeathTime = 0;
            shared_data.btl_scr_ofs_x = 0;
            shared_data.btl_scr_ofs_spd = 0;
            app.btl_pha = 5;

            btl_msg_log_clear(app);

            app.kibako_set_flg = false;                 //必勝宝箱セット用フラグ
            app.kibako_open_flg = false;                //宝箱開けた用フラグ
            app.takara_num = 0;

            app.sftKeyChg2 = 0;

            app.get_gold_late = app.get_exp_late = app.get_exp_late2 = app.get_gold_late2 = 1;
        }

        app.sync_time = 80;
        app.command_ini_wait_time = 3;

        GSYS.res_unload_req_flg = 1;

        app.gamPha = 77;

        // Fills the whole 960 by 640 screen with colour 0 before redrawing the strip.
        __setColor(app, 0);
        _fillRect(0, 0, 960, 640);
        draw_ptn_sub2(app, 98, 622, 560+screen_ofy, 100, 100, 0, icade_col_par_get(), 100, 0, 0, 0, 0, 0, 0);                    // キャラクタが並ぶ黒矩形
        draw_ptn_sub2(app, 99, 564, 560+screen_ofy, 100, 100, 0, 100, 100, 0, 0, 0, 0, app.sysTim%8*KEY_DIR_SC_DN, 0);              // キャラクタが並ぶ（さがす）画像
    }
}
