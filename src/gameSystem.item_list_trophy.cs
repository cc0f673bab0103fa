/*
 * Keeps shared game state in `app` up to date for map character images, owned-item and skill
 * lists, capped progress counters with their trophy levels, placeholder names in text, and the
 * timed message rows drawn at the top of the screen. Item ownership is read from `app.scr_flg`:
 * ids 0–271 use the flags from 660, and ids 272 and up use the flags from 600. The saved
 * owned-item list lives in `scr_hensu[1158..]`, with its length in `scr_hensu[1157]`.
 * `Update_Counter` writes a counter and then calls `trophy_data_chk`. That method runs init, req,
 * a level-flag update and exec for each counter, passing state through the shared
 * `trppy_data_ana_ach_*` fields, so the call order matters.
 */
using System.Text;
using UnityEngine;

public partial class gameSystem
{
    /// <summary>
    /// Fills up to six map character placements from the `map_mon_png_tbl` row for `map_num`, and
    /// shares at most three loaded image slots among them. Placements that reuse the same image and
    /// palette point at the same slot.
    /// </summary>
    private void map_chr_img_set(gameSystem.GameLib app, int map_num) {
        image_ptn_set_name_png(app, "set", 0, null, -1, 2, KEY_ALL_WORK_IDX);
        image_ptn_set_name_png(app, "set1", KEY_DIR_0, null, -1, KEY_DIR_8, KEY_ALL_WORK_IDX);
        
        // マップキャラ画像配置初期化
        int mon_wk = 0;
        // 9999 in column 0 marks a placement as unused, so any placement the table row does not
        // fill stays empty.
        for (mon_wk = 0; mon_wk < 6; mon_wk++) {
            app.map_mon_put_dat[mon_wk][0] = 9999;
        }
        
        // マップキャラ画像使用初期化
        mon_wk = 0;
        // 9999 marks an image slot as free. A used slot holds the table's image id in the low 8
        // bits and the palette key shifted left by 8.
        for (; mon_wk < 3; mon_wk++) {
            app.map_mon_use_img[mon_wk] = 9999;
        }
        
        // マップキャラ画像配置取得
        mon_wk = 0;
        // The table row is read as triples of image id, placement value and palette. `mon_wk`
        // steps by 3, so at most six triples are read, and a -1 image id ends the row early.
        while (mon_wk / 3 < 6 && map_mon_png_tbl[map_num][mon_wk] != -1) {
            int pal_num_wk; // パレット番号
            int paln_num;

            // 9999 is added here and subtracted again wherever the table's image id is needed, so
            // `img_no - 9999` always equals the raw table value.
            int img_no = 9999 + map_mon_png_tbl[map_num][mon_wk]; // 画像番号
            pal_num_wk = map_mon_png_tbl[map_num][mon_wk + 2];

            // The palette key is 0 for `KEY_ALL_WORK_IDX` and the palette plus one otherwise, so
            // palette 0 and that value never share a key. For example, image 5 with palette 2 is
            // keyed as 5 | (3 << 8) = 773.
            if (pal_num_wk == KEY_ALL_WORK_IDX) {
                paln_num = 0;
            } else {
                paln_num = pal_num_wk + 1;
            }

            int wk;
            // Takes the first slot that is free or already holds the same image and palette key. A
            // free slot earlier in the list wins over a matching slot later in it.
            for (wk = 0; wk < 3; wk++) {
                if (app.map_mon_use_img[wk] == 9999 ||
                    app.map_mon_use_img[wk] == (map_mon_png_tbl[map_num][mon_wk] | (paln_num << 8))) {
                    break;
                }
            }

            // If all three slots hold other images, the loop stops, and the remaining triples in
            // the row get no placement.
            if (wk < 3) {
                if (pal_num_wk != KEY_ALL_WORK_IDX) {
                    // The real palette number depends on the image id range. Below `KEY_DIR_9` it
                    // is the image id plus palette times `KEY_DIR_4`. Below `KEY_DIR_17` it comes
                    // from `bos_pal_num_get`, with -1 mapped to `KEY_ALL_WORK_IDX`. Higher ids use
                    // `KEY_ALL_WORK_IDX`.
                    if (map_mon_png_tbl[map_num][mon_wk] < KEY_DIR_9) {
                        pal_num_wk = (int)(0 + (img_no - 9999) + pal_num_wk * KEY_DIR_4); // パレット番号取得
                    } else if (map_mon_png_tbl[map_num][mon_wk] < KEY_DIR_17) {
                        pal_num_wk = bos_pal_num_get(app, map_mon_png_tbl[map_num][mon_wk] - KEY_DIR_9, pal_num_wk); // パレット番号取得
                        if (pal_num_wk == -1) {
                            pal_num_wk = KEY_ALL_WORK_IDX;
                        }
                    } else {
                        pal_num_wk = KEY_ALL_WORK_IDX;
                    }
                }
                // The image is loaded only into a free slot. A matching slot is reused as it is,
                // so the palette worked out above is used only on first load.
                if (app.map_mon_use_img[wk] == 9999) {
                    image_ptn_set_name(app, "set", 14 + wk, null, -1, img_no, pal_num_wk);
                    app.map_mon_use_img[wk] = (short)(map_mon_png_tbl[map_num][mon_wk] | (paln_num << 8));
                }
                // The placement gets the slot's image index (14 + slot) and the table's second
                // value from the triple.
                app.map_mon_put_dat[mon_wk / 3][0] = (short)((short)(14 + wk));
                app.map_mon_put_dat[mon_wk / 3][1] = (short)(map_mon_png_tbl[map_num][mon_wk + 1]);

                // Resets the slot's pattern row, keeping only the two values `get_mon_image_size`
                // returns for selectors 0 and 1 of the raw image id.
                app.map_mon_pat_tbl[wk][0] = 0;
                app.map_mon_pat_tbl[wk][1] = 0;
                app.map_mon_pat_tbl[wk][2] = (short)(get_mon_image_size(img_no - 9999, 0));
                app.map_mon_pat_tbl[wk][3] = (short)(get_mon_image_size(img_no - 9999, 1));
                app.map_mon_pat_tbl[wk][4] = 0;
                app.map_mon_pat_tbl[wk][5] = 0;

                mon_wk += 3;
            } else {
                break;
            }
        }
    }

    // 今もっているアイテム
    private void have_item_list_init(gameSystem.GameLib app) {
        // Rebuilds the saved owned list from scratch. It first adds item ids whose flag is set and
        // whose `item_dat_tbl` first column has any bit of 0xb0, then adds the extra entries as
        // ids 272 and up. The count in `scr_hensu[1157]` and the local `list_num` rise together.
        int list_num, idx;
        app.scr_hensu[1157] = (short)((list_num = 0));
        for (int item_idx = 0; item_idx < 272; item_idx++) {
            if (app.scr_flg[660 + item_idx] != 0 &&
                (item_dat_tbl[item_idx][0] & 0xb0) != 0) {
                app.scr_hensu[1158 + list_num] = (short)(item_idx);
                app.scr_hensu[1157] += 1;
                list_num++;
            }
        }
        // Extra entries come from the flags at 600 and are stored offset by 272, so one list can
        // hold both kinds.
        for (int imi_idx = 0; imi_idx < KEY_DIR_28; imi_idx++) {
            if (app.scr_flg[600 + imi_idx] != 0) {
                app.scr_hensu[1158 + list_num] = (short)(imi_idx + 272);
                app.scr_hensu[1157] += 1;
                list_num++;
            }
        }
    }
    /// <summary>
    /// Linear search over the first `scr_hensu[1157]` entries. Returns 1 at the first match and 0
    /// if the item is not in the list, including when the list is empty.
    /// </summary>
    private int have_item_list_chk(gameSystem.GameLib app, int item_no) {
        int wk;
        int ret = 0;
        for (wk = 0; wk < app.scr_hensu[1157]; wk++) {
            if (app.scr_hensu[1158 + wk] == item_no) {
                ret = 1;
                break;
            }
        }
        return ret;
    }
    /// <summary>
    /// Appends without checking for duplicates. Once 450 entries are stored, further items are
    /// silently dropped.
    /// </summary>
    private void have_item_list_add(gameSystem.GameLib app, int item_no) {
        if (app.scr_hensu[1157] < 450) {
            int list_num = (int)app.scr_hensu[1157];
            app.scr_hensu[1158 + list_num] = (short)(item_no);
            app.scr_hensu[1157]++;
        }
    }
    /// <summary>
    /// Compacts the saved list in place, keeping, in their original order, only the entries whose
    /// ownership flag is still above zero, then sets the count to the number kept.
    /// </summary>
    private void have_item_list_reset(gameSystem.GameLib app) {
        short[] list = new short[450];
        int list_num1, wk, idx;
        list_num1 = 0;
        int i;
        for (i = 0; i < app.scr_hensu[1157]; i++) {
            // アイテムチェック
            if (app.scr_hensu[1158 + i] < 272) {
                // Ids below 272 map to flag 660 + id. Higher ids map back to flag 600 + (id −
                // 272); for example, id 275 checks `scr_flg[603]`.
                idx = (int)(app.scr_hensu[1158 + i]);
                wk = (int)app.scr_flg[660 + idx];
            } else {
                idx = (int)(app.scr_hensu[1158 + i] - (short)(270 + 2));
                wk = (int)app.scr_flg[600 + idx];
            }
            if (wk > 0) {
                list[list_num1] = (short)(app.scr_hensu[1158 + i]);
                list_num1++;
            }
        }
        // リストを再構築
        for (i = 0; i < list_num1; i++) {
            // Only the first `list_num1` entries are rewritten. Slots beyond the new count keep
            // their old values but fall outside the count.
            app.scr_hensu[1158 + i] = list[i];
        }
        app.scr_hensu[1157] = (short)(list_num1);
    }
    /// <summary>
    /// Builds `app.have_item_list` for one group and sets `have_item_list_max` to its length. It
    /// then fills `shop_price_list` with one marker per entry. For the weapon group,
    /// `shop_item_list` is used as scratch space.
    /// </summary>
    private void item_list_make(gameSystem.GameLib app, int item_grp) {
        int item_num, up, item_max;
        app.have_item_list_max = 0;
        int item_idx;
        short list_num;
        if (item_grp == 0) { // 全てのアイテム
            // Group 0 scans only item ids 0–69.
            for (item_idx = 0; item_idx < 70; item_idx++) {
                if (app.scr_flg[660 + item_idx] > 0) {
                    app.have_item_list[list_num = app.have_item_list_max] = (short)(item_idx);
                    app.have_item_list_max++;
                }
            }
        } else if (item_grp == 4) { // イミダス
            for (item_idx = 0; item_idx < KEY_DIR_28; item_idx++) {
                if (app.scr_flg[600 + item_idx] != 0) {
                    app.have_item_list[list_num = app.have_item_list_max] = (short)(item_idx + 272);
                    app.have_item_list_max++;
                }
            }
        } else if (item_grp == 3) { // 装備品
            // Group 3 scans item ids 202–271, the last ids of the flag range at 660.
            for (item_idx = 70 + 132; item_idx < 272; item_idx++) {
                if (app.scr_flg[660 + item_idx] > 0) {
                    app.have_item_list[list_num = app.have_item_list_max] = (short)(item_idx);
                    app.have_item_list_max++;
                }
            }
        } else if (item_grp == 1) { // 武器
            // Weapons come from the 100 words at `scr_hensu[1699..]`. Negative words are skipped,
            // and the indexes of the rest are collected so `wep_sort_list` can reorder them before
            // they become item ids.
            for (item_idx = 0; item_idx < 100; item_idx++) {
                if (app.scr_hensu[1699 + item_idx] >= 0) {
                    app.shop_item_list[list_num = app.have_item_list_max] = (short)(item_idx);
                    app.have_item_list_max++;
                }
            }
            wep_sort_list(app, app.shop_item_list, 0, app.have_item_list_max);
            for (item_idx = 0; item_idx < app.have_item_list_max; item_idx++) {
                // The low byte of each sorted weapon word, read as a signed byte, plus 70 gives
                // the item id; for example, a low byte of 5 gives item 75.
                app.have_item_list[item_idx] = (short)((sbyte)(app.scr_hensu[1699 + app.shop_item_list[item_idx]] & 0xff) + 70);
            }
        } else {
            // Any other group takes the id range from `item_base_tbl[item_grp]` up to, but not
            // including, `item_base_tbl[item_grp + 1]`.
            int j = item_base_tbl[item_grp];
            int job_e = item_base_tbl[item_grp + 1];
            for (item_idx = j; item_idx < job_e; item_idx++) {
                if (app.scr_flg[660 + item_idx] != 0) {
                    app.have_item_list[app.have_item_list_max] = (short)(item_idx);
                    app.have_item_list_max++;
                }
            }
        }

        // The marker is 1 when `byte_bit_get` returns 0 for bit id + 1 in the `scr_flg` region it
        // reads with 1152 and 58, and 0 otherwise.
        for (item_idx = 0; item_idx < app.have_item_list_max; item_idx++) {
            app.shop_price_list[item_idx] = 0;
            if (byte_bit_get(app, app.scr_flg, 1152, 58, app.have_item_list[item_idx] + 1) == 0) {
                app.shop_price_list[item_idx] = 1;
            }
        }
    }

    /// <summary>
    /// Updates one counter by its `scr_hensu` index, then always runs the trophy check for that
    /// index. An index not handled here changes nothing, and its trophy check finds no match.
    /// </summary>
    private void Update_Counter(gameSystem.GameLib app, int idx, int data) {
        switch (idx)
        {
            case 1097: //G値
                // Totals kept through `sint_add`/`sint_get` are capped at 99999999 after the
                // addition.
                sint_add(app, app.scr_hensu, 1097, data);
                int wk, max;
                wk = sint_get(app, app.scr_hensu, 1097);
                if (wk >= 99999999)
                {
                    sint_set(app, app.scr_hensu, 1097, 99999999);
                }
                break;
            case 1099: //被撃破数
                sint_add(app, app.scr_hensu, 1099, data);
                wk = sint_get(app, app.scr_hensu, 1099);
                if (wk >= 99999999)
                {
                    sint_set(app, app.scr_hensu, 1099, 99999999);
                }
                break;
            case 1101: //撃破数
                sint_add(app, app.scr_hensu, 1101, data);
                wk = sint_get(app, app.scr_hensu, 1101);
                if (wk >= 99999999)
                {
                    sint_set(app, app.scr_hensu, 1101, 99999999);
                }
                break;
            case 1003: //経験値
                // Stores `data` as the new value instead of adding it, then applies the same cap.
                sint_set(app, app.scr_hensu, 1003, data);
                wk = sint_get(app, app.scr_hensu, 1003);
                if (wk >= 99999999)
                {
                    sint_set(app, app.scr_hensu, 1003, 99999999);
                }
                break;
            case 1007: //累積経験値
                sint_add(app, app.scr_hensu, 1007, data);
                wk = sint_get(app, app.scr_hensu, 1007);
                if (wk >= 99999999)
                {
                    sint_set(app, app.scr_hensu, 1007, 99999999);
                }
                break;
            case 1012: //連続戦闘ヘンスウ
                // Keeps a record high: the stored value changes only when `data` is larger. For
                // example, with 12 stored, `data` 8 leaves it at 12. Values at or over 9999 are
                // held at 9999.
                if (data > (int)app.scr_hensu[1012])
                {
                    app.scr_hensu[1012] = (short)(data);
                    if (app.scr_hensu[1012] >= 9999)
                    {
                        app.scr_hensu[1012] = 9999;
                    }
                }
                break;
            case 1009: //一戦闘の累積獲得eta
                if (data > (int)app.scr_hensu[1009])
                {
                    app.scr_hensu[1009] = (short)(data);
                    if (app.scr_hensu[1009] >= 9999)
                    {
                        app.scr_hensu[1009] = 9999;
                    }
                }
                break;
            case 1085: //l回の戦闘ダメージ累計
                sint_add(app, app.scr_hensu, 1085, data);
                wk = sint_get(app, app.scr_hensu, 1085);
                if (wk >= 99999999)
                {
                    sint_set(app, app.scr_hensu, 1085, 99999999);
                }
                break;
            case 1103: //l回の戦闘Gｃｏｕｎｔ
                // The incoming value is capped at 999999 first and then kept only if it beats the
                // stored record, so the record never goes down here.
                if (data > 999999)
                {
                    data = 999999;
                }
                wk = sint_get(app, app.scr_hensu, 1103);
                if (data > (int)wk)
                {
                    sint_set(app, app.scr_hensu, 1103, data);
                }
                break;
            case 1010: //一戦闘の獲得ETAｃｏｕｎｔ
                if (data > 999999)
                {
                    data = 999999;
                }
                if (data > (int)sint_get(app, app.scr_hensu, 1010))
                {
                    sint_set(app, app.scr_hensu, 1010, data);
                }
                break;
            case 1105: //山分けしてる
                // Adds directly to the stored short and holds the result at 9999 or below.
                app.scr_hensu[1105] += (short)(data);
                if (app.scr_hensu[1105] >= 9999)
                {
                    app.scr_hensu[1105] = 9999;
                }
                break;
        }

        // Runs for every index, after the value has been written, so the check sees the updated
        // number.
        trophy_data_chk(app, idx);
    }
    /// <summary>
    /// For one counter index, or for all 13 when `idx` is -1, maps the current value to a level
    /// flag in `scr_flg`, then reports analytics and unlocks trophies. Passing -1 sets `rechk` to
    /// 1, which makes the unlock step recheck levels even when nothing changed.
    /// </summary>
    private void trophy_data_chk(gameSystem.GameLib app, int idx) {
        int wk, itmp;
        long ltmp;
        int rechk, list_cnt;
        int nen, moji, tame;

        list_cnt = 1;
        rechk = 0;
        // The 13 counters checked when `idx` is -1, in check order. Each one must have a matching
        // case below and an entry in both trophy lists.
        int[] item_list = new int[]{
            1097, // G値
            1099, //被撃破数
            1101, //撃破数
            1003, //経験値
            1012, //連続戦闘ヘンスウ
            1009, //一戦闘の累積獲得eta
            1085, //l回の戦闘ダメージ累計
            1103, //l回の戦闘Gｃｏｕｎｔ
            1010, //一戦闘の獲得ETAｃｏｕｎｔ
            1105, //山分けしてる
            1079, //GM3の保存所
            1005, //累積連続乗り換えべた
            1078, //最大隊員数
        };
        if (idx == -1)
        {
            list_cnt = (int)(item_list.Length);
            rechk = 1;
        }

        for (wk = 0; wk < list_cnt; wk++)
        {
            if (idx == -1)
            {
                itmp = (int)(item_list[wk]);
            }
            else
            {
                itmp = (int)(idx);
            }
            // Clears the shared request state before each counter. If the switch has no case for
            // `itmp`, `hidx` stays -1 and the exec call does nothing.
            tropy_data_analytics_achivement_init(app);
            switch (itmp)
            {
                case 1097: //G値
                    ltmp = (long)sint_get(app, app.scr_hensu, 1097);
                    // `req` must run before the flag is written so that it records the old level
                    // for change detection.
                    tropy_data_analytics_achivement_req(app, itmp, 160);
                    // Levels come from the highest threshold reached. For example, 120000 fails
                    // 250000 but passes 100000, so the flag becomes 2. A value under the lowest
                    // threshold leaves the flag as it was.
                    if (ltmp >= (long)(250000))
	                {
		                app.scr_flg[160] = 3;
	                }
	                else if (ltmp >= (long)(100000))
	                {
		                app.scr_flg[160] = 2;
	                }
	                else if (ltmp >= (long)(10000))
	                {
		                app.scr_flg[160] = 1;
	                }
	                break;
                case 1099: //被撃破数
                    ltmp = (long)sint_get(app, app.scr_hensu, 1099);
                    tropy_data_analytics_achivement_req(app, itmp, 161);
                    if (ltmp >= (long)(3000))
	                {
		                app.scr_flg[161] = 3;
	                }
	                else if (ltmp >= (long)(1500))
	                {
		                app.scr_flg[161] = 2;
	                }
	                else if (ltmp >= (long)(100))
	                {
		                app.scr_flg[161] = 1;
	                }
	                break;
                case 1101: //撃破数
                    ltmp = (long)sint_get(app, app.scr_hensu, 1101);
                    tropy_data_analytics_achivement_req(app, itmp, 162);
                    if (ltmp >= (long)(2000))
	                {
		                app.scr_flg[162] = 3;
	                }
	                else if (ltmp >= (long)(1000))
	                {
		                app.scr_flg[162] = 2;
	                }
	                else if (ltmp >= (long)(100))
	                {
		                app.scr_flg[162] = 1;
	                }
	                break;
                case 1003: //経験値
                    ltmp = (long)sint_get(app, app.scr_hensu, 1003);
                    tropy_data_analytics_achivement_req(app, itmp, 171);
                    if (ltmp >= (long)(200))
                    {
                        app.scr_flg[171] = 3;
                    }
                    else if (ltmp >= (long)(100))
                    {
                        app.scr_flg[171] = 2;
                    }
                    else if (ltmp >= (long)(30))
                    {
                        app.scr_flg[171] = 1;
                    }
                    break;
                case 1012: //連続戦闘ヘンスウ
                    ltmp = (long)(app.scr_hensu[1012]);
                    tropy_data_analytics_achivement_req(app, itmp, 166);
                    if (ltmp >= (long)(200))
	                {
		                app.scr_flg[166] = 3;
	                }
	                else if (ltmp >= (long)(50))
	                {
		                app.scr_flg[166] = 2;
	                }
	                else if (ltmp >= (long)(10))
	                {
		                app.scr_flg[166] = 1;
	                }
	                break;
                case 1009: //一戦闘の累積獲得eta
                    ltmp = (long)(app.scr_hensu[1009]);
                    tropy_data_analytics_achivement_req(app, itmp, 167);
                    if (ltmp >= (long)(30))
	                {
		                app.scr_flg[167] = 3;
	                }
	                else if (ltmp >= (long)(15))
	                {
		                app.scr_flg[167] = 2;
	                }
	                else if (ltmp >= (long)(5))
	                {
		                app.scr_flg[167] = 1;
	                }
	                break;
                case 1085: //l回の戦闘ダメージ累計
                    ltmp = (long)sint_get(app, app.scr_hensu, 1085);
                    tropy_data_analytics_achivement_req(app, itmp, 163);
                    if (ltmp >= (long)(200))
	                {
		                app.scr_flg[163] = 3;
	                }
	                else if (ltmp >= (long)(100))
	                {
		                app.scr_flg[163] = 2;
	                }
	                else if (ltmp >= (long)(50))
	                {
		                app.scr_flg[163] = 1;
	                }
	                break;
                case 1103: //l回の戦闘Gｃｏｕｎｔ
                    ltmp = (long)sint_get(app, app.scr_hensu, 1103);
                    tropy_data_analytics_achivement_req(app, itmp, 164);
                    if (ltmp >= (long)(999999))
                    {
                        app.scr_flg[164] = 3;
                    }
                    else if (ltmp >= (long)(100000))
                    {
                        app.scr_flg[164] = 2;
                    }
                    else if (ltmp >= (long)(10000))
                    {
                        app.scr_flg[164] = 1;
                    }
                    break;
                case 1010: //一戦闘の獲得ETAｃｏｕｎｔ
                    ltmp = (long)sint_get(app, app.scr_hensu, 1010);
                    tropy_data_analytics_achivement_req(app, itmp, 165);
                    if (ltmp >= (long)(100000))
	                {
		                app.scr_flg[165] = 3;
	                }
	                else if (ltmp >= (long)(20000))
	                {
		                app.scr_flg[165] = 2;
	                }
	                else if (ltmp >= (long)(5000))
	                {
		                app.scr_flg[165] = 1;
	                }
	                break;
                case 1105: //山分けしてる
                    ltmp = (long)(app.scr_hensu[1105]);
                    tropy_data_analytics_achivement_req(app, itmp, 172);
                    // 取得できるアイテムの数を調べる
                    int max = 0;
                    // The top level for this counter is the sum of all positive entries in
                    // `map_item_max_tbl`, recomputed on every call. If there are none, the sum is
                    // 0 and any value reaches level 3.
                    for (int t = 0; t < map_item_max_tbl.Length; t++)
                    {
                        for (int p = 0; p < map_item_max_tbl[t].Length; p++)
                        {
                            if (map_item_max_tbl[t][p] > 0)
                            {
                                max += map_item_max_tbl[t][p];
                            }
                        }
                    }
                    if (ltmp >= max)
                    {
                        app.scr_flg[172] = 3;
                    }
                    else if (ltmp >= 100)
                    {
                        app.scr_flg[172] = 2;
                    }
                    else if (ltmp >= 50)
                    {
                        app.scr_flg[172] = 1;
                    }
                    break;
                case 1079: //GM3の保存所
                    // This counter is read through `sint_get2` from the three words at 1079, 1080
                    // and 1081.
                    ltmp = (long)sint_get2(app, app.scr_hensu, 1079, 1080, 1081);
                    tropy_data_analytics_achivement_req(app, itmp, 170);
                    if (ltmp >= (long)(300000000))
                    {
                        app.scr_flg[170] = 3;
                    }
                    else if (ltmp >= (long)(100000000))
                    {
                        app.scr_flg[170] = 2;
                    }
                    else if (ltmp >= (long)(50000000))
                    {
                        app.scr_flg[170] = 1;
                    }
                    break;
                case 1005: //累積連続乗り換えべた
                    ltmp = (long)sint_get(app, app.scr_hensu, 1005);
                    tropy_data_analytics_achivement_req(app, itmp, 168);
                    if (ltmp >= (long)(20000000))
                    {
                        app.scr_flg[168] = 3;
                    }
                    else if (ltmp >= (long)(5000000))
                    {
                        app.scr_flg[168] = 2;
                    }
                    else if (ltmp >= (long)(500000))
                    {
                        app.scr_flg[168] = 1;
                    }
                    break;
                case 1078: //最大隊員数
                    ltmp = (long)(app.scr_hensu[1078]);
                    tropy_data_analytics_achivement_req(app, itmp, 169);
                    if (ltmp >= (long)(999))
                    {
                        app.scr_flg[169] = 3;
                    }
                    else if (ltmp >= (long)(100))
                    {
                        app.scr_flg[169] = 2;
                    }
                    else if (ltmp >= (long)(10))
                    {
                        app.scr_flg[169] = 1;
                    }
                    break;
            }
            // Runs after the flag update, so exec compares the new flag with the level `req`
            // saved.
            tropy_data_analytics_achivement_exec(app, rechk);
        }
    }

    /// <summary>
    /// Marks that no counter is requested and that no old level is saved. `trppy_data_ana_ach_fidx`
    /// is left as it was.
    /// </summary>
    private void tropy_data_analytics_achivement_init(gameSystem.GameLib app) {
        trppy_data_ana_ach_hidx = -1;
        trppy_data_ana_ach_fmem = -1;
    }
    /// <summary>
    /// Saves the counter index, its flag index and the low 8 bits of that flag, which is the level
    /// before the check updates it.
    /// </summary>
    private void tropy_data_analytics_achivement_req(gameSystem.GameLib app, int hidx, int fidx) {
        trppy_data_ana_ach_hidx = hidx;
        trppy_data_ana_ach_fidx = fidx;
        trppy_data_ana_ach_fmem = app.scr_flg[fidx] & 0xff;
    }
    /// <summary>
    /// Sends analytics first and then unlocks trophies. Both read the same saved request.
    /// </summary>
    private void tropy_data_analytics_achivement_exec(gameSystem.GameLib app, int rechk) {
        tropy_data_analytics_exec(app);
        tropy_data_achivement_exec(app, (int)rechk);
    }
    /// <summary>
    /// When the requested counter's level changed to a value above zero, sends one analytics event.
    /// The event index is the counter's base index plus the level minus one. For example, a rise
    /// from level 1 to 3 sends only base + 2, not base + 1.
    /// </summary>
    private void tropy_data_analytics_exec(gameSystem.GameLib app) {
        // 解析トロフィー
        int[,] list = new int[,] {
            {1097, 9}, //G値
            {1099, KEY_DIR_0}, //被撃破数
            {1101, KEY_DIR_3}, //撃破数
            {1085, KEY_DIR_6}, //l回の戦闘ダメージ累計
            {1103, KEY_DIR_9}, //l回の戦闘Gｃｏｕｎｔ
            {1010, KEY_DIR_12}, //一戦闘の獲得ETAｃｏｕｎｔ
            {1012, KEY_DIR_15}, //連続戦闘ヘンスウ
            {1009, KEY_DIR_18}, //一戦闘の累積獲得eta
            {1005, KEY_DIR_21}, //累積連続乗り換えべた
            {1078, KEY_DIR_24}, //最大隊員数
            {1079, KEY_DIR_27}, //GM3の保存所
            {1003, KEY_DIR_30}, //経験値
            {1105, KEY_DIR_SC_DN}, //山分けしてる
        };
        // Does nothing when `init` ran but no case called `req`.
        if (trppy_data_ana_ach_hidx != -1) {
            int lvl;
            for (int i = 0; i < list.GetLength(0); i++) {
                if (list[i, 0] == trppy_data_ana_ach_hidx) {
                    lvl = app.scr_flg[trppy_data_ana_ach_fidx] & 0xff;
                    if (trppy_data_ana_ach_fmem != lvl && lvl > 0) {
                        int list_wk = list[i, 1] + lvl - 1;
                        analytics_send_idx(app, list_wk, 1L);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Unlocks trophies for the requested counter when its level changed, or on every call when
    /// `rechk` is set. Each counter has a base index, and level n maps to base + n − 1.
    /// </summary>
    private void tropy_data_achivement_exec(gameSystem.GameLib app, int rechk) {
        // 解除トロフィー
        int[,] list = new int[,] {
            {1097, 9}, //G値
            {1099, KEY_DIR_0}, //被撃破数
            {1101, KEY_DIR_3}, //撃破数
            {1085, KEY_DIR_6}, //l回の戦闘ダメージ累計
            {1103, KEY_DIR_9}, //l回の戦闘Gｃｏｕｎｔ
            {1010, KEY_DIR_12}, //一戦闘の獲得ETAｃｏｕｎｔ
            {1012, KEY_DIR_15}, //連続戦闘ヘンスウ
            {1009, KEY_DIR_18}, //一戦闘の累積獲得eta
            {1005, KEY_DIR_21}, //累積連続乗り換えべた
            {1078, KEY_DIR_24}, //最大隊員数
            {1079, KEY_DIR_27}, //GM3の保存所
            {1003, KEY_DIR_30}, //経験値
            {1105, KEY_DIR_SC_DN}, //山分けしてる
        };
        // ★トロフィーを解除する
        if (trppy_data_ana_ach_hidx != -1) {
            // Lower levels are filled in first, but only those not yet recorded in
            // `game_center_save`. The current level is set only on a normal check, not on a
            // recheck. For example, at level 3 on a normal check, base and base + 1 are set if
            // missing, then base + 2 is set.
            int lvl;
            for (int i = 0; i < list.GetLength(0); i++) {
                if (list[i, 0] == trppy_data_ana_ach_hidx) {
                    lvl = app.scr_flg[trppy_data_ana_ach_fidx] & 0xff;
                    if (trppy_data_ana_ach_fmem != lvl || rechk != 0) {
                        if (lvl > 0) {
                            int list_wk = list[i, 1] + lvl - 1;

                            for (int j = 0; j < lvl - 1; j++) {
                                if (bit_data_get(game_center_save, list[i, 1] + j, KEY_DIR_SHARP) == 0) {
                                    scr_trophy_set(app, 0, list[i, 1] + j);
                                }
                            }

                            if (rechk == 0) {
                                scr_trophy_set(app, 0, list_wk);
                            }

                            //解除トロフィーリストの処理を終了
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Lists skill ids for character `chr` into `have_item_list`. A negative `chr` leaves the list
    /// empty. Skill t counts as learned when `sint_bit_get` returns nonzero for bit t + 1 of the
    /// `KEY_DIR_3`-word field at `scr_hensu[602 + chr * KEY_DIR_3]`. The mode then filters by
    /// `skill_data_tbl` columns and by the skill's position t mod `KEY_DIR_18`.
    /// </summary>
    private void use_skill_list_set(gameSystem.GameLib app, int zoku, int chr, int mode) {
        app.have_item_list_max = 0;
        if (chr >= 0) {
            int t;
            short use_cnt;
            if (mode <= 2) {
                for (t = 0; t < KEY_ALL_WORK_IDX; t++) {
                    if (sint_bit_get(app, app.scr_hensu, 602 + chr * KEY_DIR_3, KEY_DIR_3, t + 1) != 0) {
                        // Mode 2 keeps every learned skill. Mode 1 keeps those whose column 2 is
                        // below 11. Mode 0 keeps skills whose column 2 is 9 or 11 and whose
                        // columns 8 and 9 both differ from `KEY_DIR_ANA_ALL3`, and also any skill
                        // with 79 in column 8 or 9.
                        if (mode == 2 || (mode == 1 && skill_data_tbl[t][2] < 11) ||
                            (mode == 0 && ((skill_data_tbl[t][2] == 9 || skill_data_tbl[t][2] == 11) &&
                                (skill_data_tbl[t][8] != KEY_DIR_ANA_ALL3 && skill_data_tbl[t][9] != KEY_DIR_ANA_ALL3) ||
                                (skill_data_tbl[t][8] == 79 || skill_data_tbl[t][9] == 79)))) {
                            app.have_item_list[app.have_item_list_max] = (short)(t);
                            app.have_item_list_max++;
                        }
                    }
                }
            } else if (mode == 4 || mode == 6) {
                for (t = 0; t < KEY_ALL_WORK_IDX; t++) {
                    // Modes 4 and 6 take skills with column 2 below 11 whose position is below
                    // `KEY_DIR_14`. Mode 6 further limits the position to below `KEY_DIR_6`.
                    if (sint_bit_get(app, app.scr_hensu, 602 + chr * KEY_DIR_3, KEY_DIR_3, t + 1) != 0 && skill_data_tbl[t][2] < 11 && t % KEY_DIR_18 < KEY_DIR_14) {
                        if (mode != 6 || t % KEY_DIR_18 < KEY_DIR_6) {
                            app.have_item_list[app.have_item_list_max] = (short)(t);
                            app.have_item_list_max++;
                        }
                    }
                }
            } else if (mode == 5) {
                for (t = 0; t < KEY_ALL_WORK_IDX; t++) {
                    // Mode 5 takes positions from `KEY_DIR_14` up. It drops position `KEY_DIR_17`
                    // when bit 0x10000 of the character's `btl_chr_flg3` entry is clear, and drops
                    // `KEY_DIR_16` when that bit is set.
                    if (sint_bit_get(app, app.scr_hensu, 602 + chr * KEY_DIR_3, KEY_DIR_3, t + 1) != 0 && skill_data_tbl[t][2] < 11 && t % KEY_DIR_18 >= KEY_DIR_14) {
                        if ((app.btl_chr_flg3[btl_narabi_idx_get(app, chr)] & 0x10000) == 0) {
                            if (t % KEY_DIR_18 != KEY_DIR_17) {
                                app.have_item_list[app.have_item_list_max] = (short)(t);
                                app.have_item_list_max++;
                            }
                        } else if (t % KEY_DIR_18 != KEY_DIR_16) {
                            app.have_item_list[app.have_item_list_max] = (short)(t);
                            app.have_item_list_max++;
                        }
                    }
                }
            } else {
                // Mode 3 and any mode above 6 list every learned skill without filtering.
                for (t = 0; t < KEY_ALL_WORK_IDX; t++) {
                    if (sint_bit_get(app, app.scr_hensu, 602 + chr * KEY_DIR_3, KEY_DIR_3, t + 1) != 0) {
                        app.have_item_list[app.have_item_list_max] = (short)(t);
                        app.have_item_list_max++;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Copies `name` one character at a time and replaces placeholders. "%P" plus a digit n below 4
    /// becomes `ply_name_tbl[n]`. "%I" plus a digit n below `player_max` becomes the name of the
    /// character in slot n, which is `scr_hensu[269 + n]`. For example, "%P1 joins" gives
    /// `ply_name_tbl[1]` + " joins". Only one digit is read.
    /// </summary>
    private string get_pname_chg(gameSystem.GameLib app, string name) {
        string ret = string.Empty;
        string wkstr;
        int wk = -1;

        if (name != string.Empty)
        {
            int len = name.Length;
            for (int i = 0; i < len; i++)
            {
                wkstr = name.Substring(i, 1);
                if (wkstr == "%")
                {
                    i++;
                    switch (name[i])
                    {
                        case 'P':
                            i++;
                            wk = int.Parse(name.Substring(i, 1));
                            // When the digit is out of range, `wkstr` is still "%", so only "%" is
                            // emitted and the letter and digit are dropped.
                            if (wk < 4)
                            {
                                wkstr = app.ply_name_tbl[wk];
                            }
                            break;
                        case 'I':
                            i++;
                            wk = int.Parse(name.Substring(i, 1));
                            if (wk < (int)(app.player_max))
                            {
                                wk = (int)(app.scr_hensu[269 + wk]);
                                wkstr = app.ply_name_tbl[wk];
                            }
                            break;
                        default:
                            // For any other letter after "%", the "%" is kept and the index steps
                            // back so that letter is copied normally on the next pass.
                            i--;
                            break;
                    }
                }

                ret = ret + wkstr;
            }
        }
        return (string)(ret);
    }
    /// <summary>
    /// Ids below 6 use the player name table directly. Other ids use the Japanese or the
    /// other-language table and then expand placeholders, so a table name can refer to a player by
    /// "%P" or "%I".
    /// </summary>
    private string get_chr_name(gameSystem.GameLib app, int chr_no) {
        if (chr_no < 6)
        {
            return (string)(app.ply_name_tbl[chr_no]);
        }
        string chr_name;
        if (japan)
        {
            chr_name = get_pname_chg(app, chr_name_tbl[chr_no]);
        }
        else
        {
            chr_name = get_pname_chg(app, e_chr_name_tbl[chr_no]);
        }
        return (string)(chr_name);
    }
    /// <summary>
    /// Returns the text unchanged.
    /// </summary>
    private string get_quest_setumei_chg(gameSystem.GameLib app, string name) {
        return name;
    }
    /// <summary>
    /// Expands "&amp;P" plus a digit n to `ply_name_tbl[n]` only when `title_jump` is 0, n is at
    /// most `scr_hensu[KEY_DIR_19]`, and n is below 4. Otherwise it emits "？？？" or "???" depending
    /// on language. For example, "&amp;P2" with a stored value of 1 gives "???". The character
    /// after "&amp;" is consumed even if it is not "P", in which case the previous digit (initially
    /// 0) is reused.
    /// </summary>
    private string get_tut_pname_chg(gameSystem.GameLib app, string name) {
        string ret = string.Empty;
        StringBuilder sb = new StringBuilder();
        string wkstr;
        int wk = 0;
        
        if (name != string.Empty)
        {
            int len = name.Length;
            for (int i = 0; i < len; i++)
            {
                wkstr = name.Substring(i, 1);
                if (wkstr == "&")
                {
                    i++;
                    if (name[i] == 'P')
                    {
                        i++;
                        wk = int.Parse(name.Substring(i, 1));
                    }
                    if (app.title_jump == 0 && wk <= (int)(app.scr_hensu[KEY_DIR_19]))
                    {
                        if (wk < 4)
                        {
                            wkstr = app.ply_name_tbl[wk];
                        }
                        else
                        {
                            if (japan)
                            {
                                wkstr = "？？？";
                            }
                            else
                            {
                                wkstr = "???";
                            }
                        }
                    }
                    else
                    {
                        if (japan)
                        {
                            wkstr = "？？？";
                        }
                        else
                        {
                            wkstr = "???";
                        }
                    }
                }
                sb.Append(wkstr);
            }
            ret = sb.ToString();
        }
        return (string)(ret);
    }
    /// <summary>
    /// Has an empty body, so calls have no effect.
    /// </summary>
    private void mini_map_point_set(gameSystem.GameLib app, int x, int y, int size_x, int size_y, int mode) {

    }
    /// <summary>
    /// `img_no` selects the step and scale from two three-entry arrays, so it must be 0, 1 or 2.
    /// </summary>
    private void minus_draw(gameSystem.GameLib app, int x, int y, int num, int col, int img_no) {
        int[] img_size = { 14, KEY_DIR_0, KEY_DIR_4 };
        int[] img_scale = { KEY_DIR_MENU, KEY_DIR_30, KEY_DIR_ANA_ALL2 };
        minus_draw_sub(app, (int)(x), y, num, col, img_no, (int)(img_scale[img_no]), img_size[img_no]);
    }
    /// <summary>
    /// Draws `num` copies of pattern 11 + `ptn_top_tbl[col]` at the same scale on both axes. The
    /// first is at x and each next one is `img_size` further left; for example, `num` 3 with step
    /// 14 draws at x, x − 14 and x − 28.
    /// </summary>
    private void minus_draw_sub(gameSystem.GameLib app, int x, int y, int num, int col, int img_no, int scale, int img_size) {
        int i;
        int img_wk = img_tbl[img_no];
        for (i = 0; i < num; i++) {
            draw_ptn_sub(app, 11 + ptn_top_tbl[col], x - img_size * i, y, scale, scale, 0);
        }
    }
    /// <summary>
    /// Counts how many status icons `stat` needs. In mode 0, each of four mask groups adds at most
    /// one, whatever number of bits it matches. Other modes add one for each entry in
    /// `stat_darw_list` that shares a bit with `stat`.
    /// </summary>
    private int st_icon_draw_num_get(gameSystem.GameLib app, int stat, int mode) {
        int ret = 0;
        if (mode == 0) {
            if ((stat & (int)(KEY_DIR_5)) != 0) {
                ret += 1;
            }
            if ((stat & (int)(KEY_DIR_22)) != 0) {
                ret += 1;
            }
            if ((stat & 0x44) != 0) {
                ret += 1;
            }
            if ((stat & 0x88) != 0) {
                ret += 1;
            }
        } else {
            int i;
            for (i = 0; i < stat_darw_list.Length; i++) {
                if ((stat & stat_darw_list[i]) != 0) {
                    ret += 1;
                }
            }
        }
        return ret;
    }
    /// <summary>
    /// Has an empty body, so calls have no effect.
    /// </summary>
    private void stat_icon_draw(gameSystem.GameLib app, int idx, int stat, int x, int y) {

    }

    /// <summary>
    /// Returns the position of the first entry in `have_item_list` equal to `item_idx`, or -1 when
    /// it is absent or the list is empty.
    /// </summary>
    private int have_item_list_idx_get(gameSystem.GameLib app, int item_idx, int mode) {
        int item_num, up, ret = -1;
        for (item_num = 0; item_num < (int)app.have_item_list_max; item_num++) {
            if (app.have_item_list[item_num] == (int)(item_idx)) {
                ret = (int)(item_num);
                break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Adds up `chr_soubi_chk` over party members. Mode 0 takes the member count from
    /// `player_num_get`; other modes use `btl_ply_max`.
    /// </summary>
    private int all_chr_soubi_chk(gameSystem.GameLib app, int item_no, int mode) {
        int idx;
        int chr_max;
        int ret = 0;
        if (mode == 0) {
            chr_max = player_num_get(app);
        } else {
            chr_max = (int)app.btl_ply_max;
        }
        for (idx = 0; idx < chr_max; idx++) {
            ret += (int)chr_soubi_chk(app, idx, item_no);
        }
        return ret;
    }
    /// <summary>
    /// Maps slot `idx` to a character id through `scr_hensu[269 + idx]` and counts how many of that
    /// character's two words (at 466 and 530) equal `item_no`, giving 0, 1 or 2. In battle, slots
    /// at or beyond `btl_ply_max` count 0.
    /// </summary>
    private int ace_soubi_chk(gameSystem.GameLib app, int idx, int item_no) {
        int ret = 0;
        if (!app.battle_flg || idx < (int)(app.btl_ply_max)) {
            if (app.scr_hensu[530 + app.scr_hensu[269 + idx]] == item_no) {
                ret += 1;
            }
            
            if (app.scr_hensu[466 + app.scr_hensu[269 + idx]] == item_no) {
                ret += 1;
            }
        }
        return ret;
    }
/// <summary>
/// Runs once per call over the `KEY_DIR_18` message rows. Column 0 is the x position (9999 means a
/// free row), 1 is y, 2 picks the text, 3 the colour, 4 holds style bits, 5 is a start delay, 6 the
/// frames left and 7 the frame total. Delay and display countdowns both stop while
/// `rireki_disp_flg` is set. A finished row is copied into the message history and freed.
/// </summary>
private void top_msg_draw(gameSystem.GameLib app) {
        // Sets these on every call. A message that finishes below overrides them with 300 and 0.
        app.not_key_zero_cnt_time = 3;
        app.key_zero_cnt_time = 0;

        app.scr_msg_draw_cnt_old = app.scr_msg_draw_cnt = 0;

        for (int draw_cnt1 = 0; draw_cnt1 < KEY_DIR_18; draw_cnt1++) {
            if (app.top_msg_tbl[(int)draw_cnt1][0] != 9999) {
                // 待ち時間をチェック
                if (app.top_msg_tbl[(int)draw_cnt1][5] > 0) {
                    // ある場合は、減算して待つ
                    if (app.rireki_disp_flg == 0) {
                        app.top_msg_tbl[(int)draw_cnt1][5]--;
                    }
                } else {
                    if (app.top_msg_tbl[(int)draw_cnt1][6] > 0) {

                        // The style starts at 4. Bit 2 of column 4 clears it to 0, and bit 1 adds
                        // 1. The result goes to `drawString_sub`.
                        int item_data = 4;
                        setHutiColor(app, 0);

                        if ((app.top_msg_tbl[(int)draw_cnt1][4] & 2) != 0) {
                            item_data = 0;
                        }

                        if ((app.top_msg_tbl[(int)draw_cnt1][4] & 1) == 1) {
                            item_data |= 1;
                            setHutiColor(app, 0);
                        }

	                    int bg = 96;

                        // Fades in and out in 3-frame steps. During the first 3 frames shown, or
                        // when 3 or fewer remain, the colour is scaled to `KEY_DIR_21` percent
                        // with backdrop `KEY_DIR_19`. During the next 3, or with 6 or fewer left,
                        // it is scaled to 66 percent with backdrop 63. Otherwise full colour is
                        // used with backdrop 96. For example, a total of 60 with 58 left has 2
                        // frames elapsed and gets the first step.
                        if ((app.top_msg_tbl[(int)draw_cnt1][7] - app.top_msg_tbl[(int)draw_cnt1][6]) / 3 == (0)
		                    || app.top_msg_tbl[(int)draw_cnt1][6] <= 3) {
                                int cr = (top_msg_col_tbl[app.top_msg_tbl[(int)draw_cnt1][3]] >> KEY_DIR_4 & 0xff) * KEY_DIR_21 / 100;
                                int cg = (top_msg_col_tbl[app.top_msg_tbl[(int)draw_cnt1][3]] >> 8 & 0xff) * KEY_DIR_21 / 100;
                                int cb = (top_msg_col_tbl[app.top_msg_tbl[(int)draw_cnt1][3]] & 0xff) * KEY_DIR_21 / 100;
                                __setColor(app, (int)(cr << KEY_DIR_4 | cg << 8 | cb));
                                bg = KEY_DIR_19;
	                    }
	                    else if ((app.top_msg_tbl[(int)draw_cnt1][7] - app.top_msg_tbl[(int)draw_cnt1][6]) / 3 == (1)
		                    || app.top_msg_tbl[(int)draw_cnt1][6] <= 6) {
                                int cr = (top_msg_col_tbl[app.top_msg_tbl[(int)draw_cnt1][3]] >> KEY_DIR_4 & 0xff) * 66 / 100;
                                int cg = (top_msg_col_tbl[app.top_msg_tbl[(int)draw_cnt1][3]] >> 8 & 0xff) * 66 / 100;
                                int cb = (top_msg_col_tbl[app.top_msg_tbl[(int)draw_cnt1][3]] & 0xff) * 66 / 100;
                                __setColor(app, (int)(cr << KEY_DIR_4 | cg << 8 | cb));
                                bg = 63;
	                    }
	                    else {
                            __setColor(app, (int)(top_msg_col_tbl[app.top_msg_tbl[(int)draw_cnt1][3]]));
	                    }

			            // The backdrop strip is drawn only when `scr_flg[179]` is 1. When
			            // `screen_ofx` is nonzero, the strip starts at −`screen_ofx` and uses
			            // `screen_width` instead of 960.
			            if (app.scr_flg[179] == 1)
			            {
				            int sx = 0;
				            int ex = 960;
				            if (screen_ofx != 0)
				            {
					            sx = -screen_ofx;
					            ex = screen_width;
				            }
					            fillRectRGB(sx, app.top_msg_tbl[draw_cnt1][1] - 4,
						            ex, KEY_DIR_SC_UP, (int)(0 | (bg & 0xff) << KEY_DIR_12), 0, 1);
			            }

                        // Picks the font size by language for the message, then restores
                        // `KEY_DIR_14` for later drawing.
                        if (japan) {
                            setFont(0, (int)(KEY_DIR_24));
                        } else {
                            setFont(0, (int)(KEY_DIR_18));
                        }

                        drawString_sub(app, get_pname_chg(app, app.top_msg[app.top_msg_tbl[draw_cnt1][2]]),
                            (int)(app.top_msg_tbl[draw_cnt1][0]), (int)(app.top_msg_tbl[draw_cnt1][1]), (int)(item_data));

                        setFont(0, (int)(KEY_DIR_14));

                        if (app.rireki_disp_flg == 0) {
                            app.top_msg_tbl[(int)draw_cnt1][6]--;
                        }
                    }

                    // Also runs on the frame the count reaches 0, and for a row whose count was 0
                    // when its delay ended. The text at `top_msg[row]` is expanded into
                    // `save_now_scr_msg[1]` with the other three lines emptied, and
                    // `msg_rireki_set` is called.
                    if (app.top_msg_tbl[(int)draw_cnt1][6] == 0) {

                        app.keep_scr_name = string.Empty;
                        app.save_now_scr_msg[0] = string.Empty;
                        app.save_now_scr_msg[1] = get_pname_chg(app, app.top_msg[draw_cnt1]);
                        for (int ii = 2; ii < 4; ii++) {
                            app.save_now_scr_msg[ii] = string.Empty;
                        }
                        msg_rireki_set(app);
                        app.not_key_zero_cnt_time = 300;
                        app.key_zero_cnt_time = 0;
                        // Marks the row free, clears its text and lowers the live row count.
                        app.top_msg_tbl[draw_cnt1][0] = 9999;
                        app.top_msg[draw_cnt1] = string.Empty;
                        app.top_msg_tbl_cnt--;
                    }

                }
            }
        }
    }

    /// <summary>
    /// Returns the slot 0–3 whose `scr_hensu[269 + slot]` equals `chr`. When no slot matches it
    /// still returns 0, so a missing character cannot be told apart from slot 0.
    /// </summary>
    private int btl_narabi_idx_get(gameSystem.GameLib app, int chr) {
        int idx;
        int ret = 0;
        for (idx = 0; idx < 4; idx++) {
            if (app.scr_hensu[269 + idx] == (int)(chr)) {
                ret = (int)(idx);
                break;
            }
        }
        return ret;
    }
    /// <summary>
    /// Same search as `btl_narabi_idx_get`, but returns -1 when no slot holds `chr`.
    /// </summary>
    private int btl_narabi_idx_get2(gameSystem.GameLib app, int chr) {
        int idx;
        int ret = -1;
        for (idx = 0; idx < 4; idx++) {
            if (app.scr_hensu[269 + idx] == (int)(chr)) {
                ret = (int)(idx);
                break;
            }
        }
        return ret;
    }
}
