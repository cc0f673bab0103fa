/*
 * Runs the shop screen on each call. select_shop_item reads the trigger and held key bits on
 * GameLib and moves the cursor over a paged item list. It steps the shop through browse, quantity
 * and confirm states kept in app.shop_sel_flg. On confirmation it settles every marked row through
 * item_chk, del_have_wep_item_list, hen_gold_add or the point counters. The tables below are
 * indexed by item number; a negative price marks an item that cannot be bought or sold, and sale
 * prices are half the table value. menu_page_up, menu_page_down and menu_proc are paging and
 * rectangle-menu helpers; menu_proc works on the same app.menu_csr and app.menu_idx_start cursor
 * fields as the shop list.
 */
using UnityEngine;

public partial class gameSystem
{
    // -----------------------------------------------------------
    // アイテム選択処理
    // （サブ）       

    byte touch_mode = 0;


    // 課金アイテムのパラメータ
    short[, ] kakin_item_para = new short[, ] {
        {0, 3, 3000, 1},
        {4, 3, 8000, 3},
        {8, 3, 15000, 20},
        {0, 0, 3000, 1}
    };

    /// <summary>
    /// Per-item rows indexed by item number; rows are six or two ints long. This code reads only
    /// column 0. Its bit 0 picks the capacity check: set means get_have_wep_num with a limit of 100
    /// in total, clear means get_have_item_num with a limit of 99 each. Items with the bit set are
    /// also kept out of the non-weapon sell list.
    /// </summary>
    int[][] item_dat_tbl = new int[][]
    {
    new int[] { 1, 0, 0, -30, 250, 250 },
    new int[] { 1, 1, 100, 10, 0, 0 },
    new int[] { 1, 3, 0, 10, -1, 140 },
    new int[] { 1, 5, 1, 10, -1, 200 },
    new int[] { 1, 8, 255, -20, 440, 430 },
    new int[] { 1, 11, 400, -30, 680, 450 },
    new int[] { 1, 15, 400, -30, 670, 390 },
    new int[] { 1, 17, 255, -20, 430, 460 },
    new int[] { 1, 18, 100, 10, 0, 0 },
    new int[] { 1, 20, 255, -20, 310, 400 },
    new int[] { 1, 22, 255, -20, 410, 450 },
    new int[] { 1, 25, 255, -20, 260, 300 },
    new int[] { 1, 30, 255, -30, 540, 510 },
    new int[] { 1, 33, 255, -10, 260, 220 },
    new int[] { 1, 36, 255, -20, 420, 420 },
    new int[] { 1, 48, 255, -20, 420, 420 },
    new int[] { 1, 51, 255, -20, 420, 420 },
    new int[] { 1, 52, 255, 20, 390, 420 },
    new int[] { 1, 54, 255, -20, 650, 570 },
    new int[] { 1, 57, 255, -10, 270, 230 },
    new int[] { 1, 59, 255, -20, 410, 330 },
    new int[] { 1, 61, 255, -40, 490, 460 },
    new int[] { 1, 64, 255, -20, 350, 400 },
    new int[] { 1, 67, 255, -20, 240, 300 },
    new int[] { 1, 70, 0, 0, 2, 2 },
    new int[] { 1, 1, 100, 10, 0, 0 },
    new int[] { 1, 5, 30, -20, 200, 200 },
    new int[] { 1, 11, 30, -30, 300, 300 },
    new int[] { 1, 15, 30, -30, 290, 290 },
    new int[] { 1, 20, 30, -15, 300, 300 },
    new int[] { 1, 22, 30, -20, 400, 400 },
    new int[] { 1, 25, 30, -20, 300, 300 },
    new int[] { 1, 30, 30, -35, 650, 650 },
    new int[] { 1, 36, 30, -20, 400, 400 },
    new int[] { 1, 48, 30, -20, 400, 400 },
    new int[] { 1, 51, 30, -20, 400, 400 },
    new int[] { 1, 70, 0, 0, 2, 2 },
    new int[] { 0, 0 },
    new int[] { 1, 11, 30, -30, 200, 200 },
    new int[] { 1, 15, 30, -30, 200, 100 },
    new int[] { 1, 61, 30, -20, 300, 400 },
    new int[] { 0, 0 },
    new int[] { 1, 18, 255, 0, 1, 34 },
    new int[] { 1, 23, 255, -20, 330, 390 },
    new int[] { 1, 30, 255, -35, 600, 600 },
    new int[] { 1, 48, 255, -20, 360, 360 },
    new int[] { 1, 51, 255, -20, 360, 360 },
    new int[] { 1, 61, 255, -20, 460, 460 },
    new int[] { 0, 0 },
    new int[] { 1, 30, 20, -35, 700, 700 },
    new int[] { 1, 61, 20, -20, 400, 400 },
    new int[] { 0, 0 },
    new int[] { 1, 23, 30, -20, 1000, 1000 },
    new int[] { 1, 30, 30, -15, 700, 700 },
    new int[] { 1, 36, 30, -20, 700, 800 },
    new int[] { 1, 61, 30, -25, 600, 700 },
    new int[] { 0, 0 },
    new int[] { 1, 18, 255, 0, 99, 146 },
    new int[] { 1, 26, 0, 0, 58, 101 },
    new int[] { 1, 27, 0, 0, 1, 2 },
    new int[] { 1, 38, 0, 0, 1, 2 },
    new int[] { 1, 49, 0, 0, 14, 25 },
    new int[] { 1, 50, 0, 0, 1, 2 },
    new int[] { 1, 70, 0, 0, 34, 53 },
    new int[] { 1, 71, 0, 0, 1, 2 },
    new int[] { 0, 0 },
    new int[] { 1, 74, 0, 0, 1, 2 },
    new int[] { 0, 0 },
    new int[] { 1, 77, 0, 0, 1, 2 },
    new int[] { 1, 78, 0, 0, 1, 2 },
    new int[] { 0, 0 },
    new int[] { 1, 81, 0, 0, 1, 2 },
    new int[] { 1, 82, 50, 30, 60, 60 },
    new int[] { 1, 83, 30, 10, 90, 90 },
    new int[] { 1, 84, 0, 0, 1, 2 },
    new int[] { 1, 12, 1, 0, 1000, 1000 },
    new int[] { 1, 14, 0, 0, 200, 200 },
    new int[] { 1, 29, 0, 0, 4, 5 },
    new int[] { 1, 32, 0, 0, 1, 2 },
    new int[] { 1, 34, 0, 0, 1, 2 },
    new int[] { 1, 42, 0, 0, 18, 31 },
    new int[] { 1, 43, 0, 0, 14, 25 },
    new int[] { 1, 46, 0, 0, 1, 2 },
    new int[] { 1, 53, 0, 0, 30, 51 },
    new int[] { 1, 56, 0, 0, 2, 3 },
    new int[] { 1, 60, 0, 0, 25, 25 },
    new int[] { 1, 69, 0, 0, 1, 2 },
    new int[] { 1, 72, 0, 0, 18, 31 },
    new int[] { 1, 76, 0, 0, 2, 3 },
    new int[] { 1, 79, 0, 0, 5, 7 },
    new int[] { 1, 80, 0, 0, 1, 2 },
    new int[] { 1, 0, 150, -30, 2, 2 },
    new int[] { 1, 15, 1, 0, 300, 350 },
    new int[] { 1, 30, 1, -35, 1400, 650 },
    new int[] { 1, 61, 1, 20, 350, 420 },
    new int[] { 1, 73, 0, 0, 1, 2 },
    new int[] { 1, 2, 0, 0, 1, 2 },
    new int[] { 1, 58, 0, 0, 1, 2 },
    new int[] { 1, 55, 0, 0, 1, 2 },
    new int[] { 1, 37, 0, 0, 1, 2 },
    new int[] { 1, 37, 0, 0, 1, 2 },
    new int[] { 1, 37, 0, 0, 2, 3 },
    new int[] { 1, 37, 0, 0, 2, 3 },
    new int[] { 0, 0 },
    new int[] { 0, 0 }
    };
    /// <summary>
    /// Base prices indexed by item number. A negative entry refuses the item: a buy step needs a
    /// price of 0 or more, and a sell row gets -1, which brings up the cannot-sell dialog. Sell
    /// prices are this value halved with integer division, so an entry of 1 sells for 0.
    /// </summary>
    int[] item_price_tbl = new int[]
    {
    1,
    20,
    80,
    -1,
    1,
    1,
    1500,
    4000,
    1,
    200,
    2500,
    150,
    1000,
    300,
    800,
    3000,
    4000,
    6000,
    300,
    1500,
    300,
    2500,
    4500,
    800,
    800,
    -1,
    80,
    1,
    1500,
    4000,
    400,
    400,
    400,
    -1,
    200,
    1,
    1,
    1,
    1,
    -1,
    4000,
    6000,
    1,
    -1,
    1,
    1,
    -1,
    1,
    80,
    7000,
    4,
    4,
    4,
    -1,
    1,
    1,
    1,
    1,
    1,
    1,
    -1,
    1000000,
    20000,
    200000,
    100,
    2000000,
    800000,
    -1,
    10000000,
    5000,
    1000000,
    10000,
    -1,
    400000,
    100000,
    500,
    -1,
    4000000,
    -1,
    -1,
    20000,
    2000,
    400,
    5000,
    30000,
    15000,
    -1,
    1,
    4000,
    30000,
    5000,
    15000,
    70000,
    5000,
    10000,
    -1,
    -1
    };

    // -----------------------------------------------------------
    // メニュー汎用処理                                          
    void select_shop_item(GameLib app, int mode)
    {
        //  app.shop_mode 0 - 購入
        //                1 - 売却
        //                8 - 課金ショップ
        sbyte stat = app.shpFlg;
        //  音
        int n, itm_no, item_cnt;
        // Sound ids: 15 is played on cancel and 13 on a cursor or option change. Confirmations
        // pass 14 directly, the same id menu_proc plays as its decision sound. Modes 0, 4, 6 and 8
        // settle through the purchase branch with item_chk flag 1. Modes 1, 5 and 7 go through the
        // sale branch. shop_sel_flg is 0 while browsing and 1, 2, 4 or 8 in a quantity step. It is
        // 11 or more after a finished mode-0 purchase.
        int se_cancel = 15;
        int se_sel = 13;
        int se_attention = 12;
        // dsp_max and dsp_x_len are the layout sizes handed to sel_ctrl_init,
        // analog_item_start_idx_move and item_list_ctrl. item_csr_move_sub receives half of
        // dsp_x_len, which is 3.
        int dsp_max = 2;
        int x_ofs = 96;
        int dsp_x_len = 6;
        int key_scroll_max = KEY_DIR_8;
        int temp;
        // kt carries a pending action from the tap handling into the later branches. A nonzero
        // value below 2 confirms as if the select key were pressed, 2 raises and 3 lowers the
        // count of the row under the cursor. It can also hold a raw get_sc_key_idx result, which
        // is then read against the same thresholds.
        int kt = 0;
        int append;
        int pre_csr;
        int pre_start;
        int pre_grp;
        int tmp;
        int tmp_cnt;

        // Bit 4096 of cptDrw is set on every call, and this method clears it only when the shop is
        // left by cancelling from the browse state.
        app.cptDrw |= 4096;
        // While a dialog is open, for example the cannot-sell message that sets dialogFlg to 2,
        // the method does nothing, so no input reaches the shop.
        if (app.dialogFlg == 0)
        {
            // Tap shortcuts are handled only when none of the held bits in 0x4c9 are down.
            if ((app.joyCnt & (0x00000000000004c9)) == 0)
            {
                // 未選択時(通信ボタン有効)
                if (app.shop_sel_flg == 0)
                {
                    // ●●●選択値…通信(売却時のみ有効)
                    if (app.shop_mode == 1 && app.shop_sell_type == 0 && (app.joyTrg & unchecked((long)0x0000000000c00000)) != 0) // RDのみ
                    {
                        // In the weapon sell list, the two bits in 0xc00000 choose selGrp: the key
                        // index minus 10 becomes the group. Tapping the group that is already
                        // chosen sets kt to 1, which confirms it further down.
                        n = get_sc_key_idx(app.joyTrg & unchecked((long)0x0000000000c00000)) - 10;
                        if (app.selGrp != n)
                        {
                            app.selGrp = n;
                            // With touch_mode 0 a changed choice only plays the selection sound.
                            // With any other value the first tap also confirms through kt.
                            if (touch_mode == 0)
                            {
                                snd_req_sub(app, se_sel, 1); // 選ぶとき
                            }
                            else
                            {
                                kt = 1;
                            }
                        }
                        else
                        {
                            kt = 1;
                        }
                    }
                }
                // ●●●選択値…購入／ちょこっとのお店者
                else if ((app.shop_mode != 1 || app.shop_sell_type != 0)
                 && (app.joyCnt & (0x000000000000c000)) != 0)// !RDのみと同じ
                {
                    // This branch is reached only when shop_sel_flg is nonzero, because it chains
                    // onto the shop_sel_flg == 0 test. The key index from the held bits in 0xc000
                    // goes straight into kt and is read as confirm, raise or lower below.
                    kt = get_sc_key_idx(app.joyCnt & (0x000000000000c000));
                }
                else if ((app.joyTrg & unchecked((long)0x0000000000003000)) != 0)
                {
                    // The bits in 0x3000 pick the confirm option directly, with the key index
                    // becoming selMnu. sel_ctrl_init is rerun so the option state follows the new
                    // selMnu. Tapping the option already chosen confirms through kt = 1.
                    n = get_sc_key_idx(app.joyTrg & unchecked((long)0x0000000000003000));
                    if (app.selMnu != n)
                    {
                        app.selMnu = n;
                        sel_ctrl_init(app, 1, app.selMnu, dsp_max);
                        if (touch_mode == 0)
                        {
                            snd_req_sub(app, se_sel, 1); // 選ぶとき
                        }
                        else
                        {
                            kt = 1;
                        }
                    }
                    else
                    {
                        kt = 1;
                    }
                }
            }
            //  モード選択
            if ((app.joyTrg & _KEY_DIR_SOFT1) != 0)
            {
                // The cancel sound plays for every cancel. What cancel does depends on
                // shop_sel_flg: leaving the shop from state 0, returning to the list from a
                // quantity step, or returning from the post-purchase state.
                snd_req_sub(app, se_cancel, 1);
                if (app.shop_sel_flg < 11)
                {
                    // ●●● 選択頭文字
                    if (app.shop_sel_flg == 0)
                    {
                        // ●●●通信 ＝未選択 ⇒ 何もしなかった時に抜ける
                        if (app.shop_mode == 8)
                        {
                            // Leaving the paid shop sets selItm and sftKeyChg, and restores selMnu
                            // to 8 when kakin_shop_flg is set. The other exits write scr_hensu
                            // slots and not_flip_cnt instead.
                            app.selItm = 1;
                            app.sftKeyChg = 3;
                            if (app.kakin_shop_flg != 0)
                            {
                                app.selMnu = 8;
                            }
                        }
                        else if (app.scr_hensu[276] == 3)
                        {
                            // When scr_hensu[276] is 3, this exit clears slot 301 and sets 276
                            // back to 1 instead of writing the usual exit values.
                            app.scr_hensu[301] = 0;
                            app.scr_hensu[276] = 1;
                            app.not_flip_cnt = 1;
                        }
                        else if (app.shop_mode == 4 || app.shop_mode == 5 || app.shop_mode == 6 || app.shop_mode == 7 || app.shop_mode == 3 || app.shop_mode == 2)
                        {
                            // Modes 2 to 7 share one exit value in scr_hensu[3]. Modes 0 and 1
                            // fall through to the next branch.
                            app.scr_hensu[3] = KEY_DIR_20;
                            app.scr_hensu[0] = 1;
                            app.not_flip_cnt = 3;
                        }
                        else
                        {
                            // The buy and sell exits also set shop_sel_wait to 3.
                            // scr_flg[KEY_DIR_15] ends as 1 only when leaving mode 1; otherwise it
                            // is 0.
                            app.scr_hensu[3] = KEY_DIR_13;
                            app.scr_hensu[0] = 1;
                            app.not_flip_cnt = 3;
                            app.shop_sel_wait = 3;
                            app.scr_flg[KEY_DIR_15] = 0;
                            if (app.shop_mode == 1)
                            {
                                app.scr_flg[KEY_DIR_15] = 1;
                            }
                        }
                        // Each exit from the browse state requests a map rewrite and drops the
                        // 4096 bit set at entry.
                        app.map_rewrite_flg = 1;
                        app.cptDrw &= ~4096;
                    }
                    else
                    {
                        // Cancelling a quantity step returns to the list. Buy-style modes drop the
                        // current row's count and the running total, discarding the pending pick.
                        app.shop_sel_flg = 0; // ●●●選択頭文字…クリア
                        if (app.shop_mode != 1 || app.shop_sell_type != 0) // !RDのみと同じ
                        {
                            app.shop_buy_num_list[app.menu_csr] = 0;
                            app.shop_all_price = 0;
                        }
                        else if (app.selOdr != 0 && app.sys_save[KEY_DIR_19] == 0)
                        {
                            // The weapon sell list keeps its marks and total on cancel. Only the
                            // selOdr sub-menu closes, and only when sys_save[KEY_DIR_19] is 0.
                            app.selOdr = 0;
                        }
                    }
                }
                else
                {
                    // From the post-purchase state, cancel just returns to browsing.
                    app.shop_sel_flg = 0;
                }
            }
            else
            {
                append = 1;
                if (app.shop_mode == 8)
                {
                    // In the paid shop, each step changes the count by column 3 of the
                    // kakin_item_para row at menu_csr, while the total moves by one list price.
                    // For example, row 2 steps 20 items for one price. menu_csr therefore indexes
                    // that four-row table directly in mode 8.
                    append = kakin_item_para[app.menu_csr, 3];
                }
                // 購入（個数、金額）の設定・・・
                if (app.shop_sel_flg != 0)
                {

                    // Quantity and confirm step, entered with shop_sel_flg 1, 2, 4 or 8 from the
                    // browse state.
                    if (app.shop_sel_flg < 11)
                    {
                        // 個数の増減キー操作をセットしておく
                        if (app.shop_mode != 1 || app.shop_sell_type != 0) // !RDのみと同じ
                        {
                            // Held bit 1 raises and held bit 8 lowers the count. The weapon sell
                            // list has no quantities, so it skips this.
                            if ((app.joyCnt & 1) != 0)
                            {
                                kt = 2;
                            }
                            else if ((app.joyCnt & 8) != 0)
                            {
                                kt = 3;
                            }
                        }
                        if ((app.joyTrg & _KEY_DIR_SELECT) != 0 || kt != 0)
                        {
                            // A select press or a kt below 2 acts on the confirm option. selMnu 1
                            // commits every marked row; any other nonnegative selMnu discards the
                            // current row. A kt of 2 or 3 falls through to the count changes
                            // below.
                            if (app.selMnu >= 0 && kt < 2)
                            {
                                snd_req_sub(app, 14, 1);
                                app.shop_sel_flg = 0;
                                if (app.selMnu == 1)
                                {
                                    int ity = 0;
                                    int itic = 0;
                                    // 本購入
                                    if (app.shop_mode == 0 || app.shop_mode == 4 || app.shop_mode == 8)
                                    {
                                        // Buying modes 0, 4 and 8 flip the total negative so that
                                        // one add call charges it; mode 1 keeps it positive and is
                                        // paid. For example, two items at 750 give 1500, which
                                        // becomes -1500 before it is applied.
                                        app.shop_all_price = app.shop_all_price * -1;
                                    }
                                    // Every row with a positive count is settled, not only the row
                                    // under the cursor, because the weapon sell list and its
                                    // select-all action can mark several rows.
                                    for (int j = 0; j < app.mnuMax; j++)
                                    {
                                        if (app.shop_buy_num_list[j] > 0)
                                        {
                                            // 購入
                                            if (app.shop_mode == 0 || app.shop_mode == 4 || app.shop_mode == 6 || app.shop_mode == 8)
                                            {
                                                // ity and itic keep the item and count of the last
                                                // settled row for analytics_item_req in the paid
                                                // shop.
                                                ity = app.shop_item_list[j];
                                                item_cnt = app.shop_buy_num_list[j];
                                                itic = item_cnt;

                                                // The count is passed through app.item_chk_cnt,
                                                // which is assigned right before each item_chk call.
                                                // The flag argument is 1 here and 0 in the selling
                                                // branch.
                                                app.item_chk_cnt = app.shop_buy_num_list[j];
                                                item_chk(app, app.shop_item_list[j], 1);
                                            }
                                            // 売却
                                            else if (app.shop_mode == 1 || app.shop_mode == 5 || app.shop_mode == 7)
                                            {
                                                if (app.shop_mode == 1 && app.shop_sell_type == 0)
                                                {
                                                    // Weapon rows are passed one by one by their
                                                    // have_item_list entry with flag 0. The call with -1
                                                    // and flag 1 comes after the whole loop, once all
                                                    // rows are done.
                                                    del_have_wep_item_list(app, app.have_item_list[j], 0);
                                                }
                                                else
                                                {
                                                    app.item_chk_cnt = app.shop_buy_num_list[j];
                                                    item_chk(app, app.shop_item_list[j], 0);
                                                }
                                            }
                                            // Each count is cleared as it is settled, so no row
                                            // stays marked afterwards.
                                            app.shop_buy_num_list[j] = 0;
                                        }
                                    }
                                    // Gold moves only for modes 0 and 1. Modes 4 and 6 move the
                                    // point balance in scr_hensu[255], mode 8 moves the paid
                                    // balance, and modes 5 and 7 move no currency here.
                                    if (app.shop_mode != 4 && app.shop_mode != 5 && app.shop_mode != 6 && app.shop_mode != 7 && app.shop_mode != 8)
                                    {
                                        hen_gold_add(app, app.shop_all_price);
                                    }
                                    // 通信ポイントの加減
                                    else if (app.shop_mode == 4 || app.shop_mode == 6)
                                    {
                                        // The total is cast to short before it is added, so values
                                        // outside the short range are truncated. A negative total,
                                        // meaning points spent, is also added as a positive amount
                                        // to the counter at scr_hensu slot 1007, clamped at
                                        // 99999999. For example, a total of -300 adds 300.
                                        app.scr_hensu[255] += (short)app.shop_all_price;
                                        if (app.shop_all_price < 0)
                                        {
                                            sint_add(app, app.scr_hensu, 1007, app.shop_all_price * -1);
                                            if (sint_get(app, app.scr_hensu, 1007) > 99999999)
                                            {
                                                sint_set(app, app.scr_hensu, 1007, 99999999);
                                            }
                                        }
                                    }
                                    // 課金ポイントの加減
                                    else if (app.shop_mode == 8)
                                    {
                                        sint_add(app, app.kakin_hensu, 0, app.shop_all_price);
                                        // The analytics call reports only the last settled row's
                                        // item and count. Both stay 0 if no row had a count.
                                        analytics_item_req(ity, itic);
                                    }
                                    app.shop_all_price = 0;

                                    // A finished mode-0 purchase moves to state 11, which waits
                                    // for cancel or the bits in 0x1400 before returning to the
                                    // list.
                                    if (app.shop_mode == 0)
                                    {
                                        app.shop_sel_flg = 11;
                                    }
                                    else if (app.shop_mode == 1)
                                    {
                                        // 売却の場合の武器アイテム対応
                                        if (app.shop_mode == 1 && app.shop_sell_type == 0)
                                        {
                                            // The weapon deletions are finished with this call
                                            // before the sell list is rebuilt from what is still
                                            // owned.
                                            del_have_wep_item_list(app, -1, 1);
                                        }
                                        // 所持武器＆アイテムリストを作る
                                        have_item_list_reset(app);
                                        // Sold entries are gone, so the sell list is refilled from
                                        // index 0 and mnuMax recounts its rows.
                                        app.mnuMax = 0;
                                        if (app.shop_sell_type == 0)
                                        {
                                            for (n = 0; n < 100; n++)
                                            {
                                                // Weapon slots are scr_hensu[1699] to [1798]. A
                                                // value of 0 or more marks an owned weapon, and the
                                                // slot number is stored so that later steps can read
                                                // the slot back.
                                                if (app.scr_hensu[1699 + n] >= 0)
                                                {
                                                    app.have_item_list[app.mnuMax++] = (short)n;
                                                }
                                            }
                                            // The slot numbers are sorted by wep_sort_list before
                                            // prices are built, so price and count rows line up
                                            // with the sorted order.
                                            wep_sort_list(app, app.have_item_list, 0, app.mnuMax);
                                            for (n = 0; n < app.mnuMax; n++)
                                            {
                                                // The low byte, read as a signed byte, plus 70 gives
                                                // the item number; for example, a low byte of 5
                                                // gives item 75. The high byte, also as a signed
                                                // byte, goes to get_wep_slot_num.
                                                itm_no = (sbyte)(app.scr_hensu[1699 + app.have_item_list[n]] & 0xff) + 70;
                                                app.shop_item_list[n] = (short)itm_no;
                                                if (item_price_tbl[itm_no] >= 0)
                                                {
                                                    app.shop_price_list[n] = item_price_tbl[itm_no] / 2;
                                                    // The sell price is half the base price plus 5
                                                    // percent of that half per slot, all in integer
                                                    // math. For example, a base of 4000 gives 2000, and
                                                    // 3 slots add 2000*15/100 = 300, for 2300.
                                                    app.shop_price_list[n] += (app.shop_price_list[n] * (get_wep_slot_num(app, (sbyte)(app.scr_hensu[1699 + app.have_item_list[n]] >> 8)) * 5)) / 100;
                                                }
                                                else
                                                {
                                                    // A negative base price gives -1, which the
                                                    // select-all and toggle paths skip and the entry
                                                    // test turns into the cannot-sell dialog.
                                                    app.shop_price_list[n] = -1;
                                                }
                                                app.shop_buy_num_list[n] = 0;
                                            }
                                            app.selOdr = 0;
                                        }
                                        else
                                        {
                                            for (n = 0; n < 272; n++)
                                            {
                                                // Non-weapon items: item n below 272 is listed when
                                                // scr_flg[660+n] is set and its item_dat_tbl column
                                                // 0 has bit 0 clear. Its name comes from the
                                                // Japanese or English table depending on japan.
                                                if (app.scr_flg[660 + n] != 0 && (item_dat_tbl[n][0] & 1) == 0)
                                                {
                                                    if (japan)
                                                    {
                                                        app.menu_one_page_data[app.mnuMax] = item_nam_tbl[n];
                                                    }
                                                    else
                                                    {
                                                        app.menu_one_page_data[app.mnuMax] = e_item_nam_tbl[n];
                                                    }
                                                    app.shop_item_list[app.mnuMax] = (short)n;
                                                    if (item_price_tbl[n] >= 0)
                                                    {
                                                        app.shop_price_list[app.mnuMax] = item_price_tbl[n] / 2;
                                                    }
                                                    else
                                                    {
                                                        app.shop_price_list[app.mnuMax] = -1;
                                                    }
                                                    app.shop_buy_num_list[app.mnuMax] = 0;
                                                    app.mnuMax++;
                                                }
                                            }
                                            for (n = 0; n < KEY_DIR_28; n++)
                                            {
                                                if (app.scr_flg[600 + n] != 0)
                                                {
                                                    // A second group of flags, scr_flg[600+n] for n
                                                    // below KEY_DIR_28, lists items numbered n + 272
                                                    // after the first group. These rows also sell at
                                                    // half the base price.
                                                    app.shop_item_list[app.mnuMax] = (short)(n + 272);
                                                    if (japan)
                                                    {
                                                        app.menu_one_page_data[app.mnuMax] = item_nam_tbl[app.shop_item_list[app.mnuMax]];
                                                    }
                                                    else
                                                    {
                                                        app.menu_one_page_data[app.mnuMax] = e_item_nam_tbl[app.shop_item_list[app.mnuMax]];
                                                    }
                                                    if (item_price_tbl[app.shop_item_list[app.mnuMax]] >= 0)
                                                    {
                                                        app.shop_price_list[app.mnuMax] = item_price_tbl[app.shop_item_list[app.mnuMax]] / 2;
                                                    }
                                                    else
                                                    {
                                                        app.shop_price_list[app.mnuMax] = -1;
                                                    }
                                                    app.shop_buy_num_list[app.mnuMax] = 0;
                                                    app.mnuMax++;
                                                }
                                            }
                                        }
                                        // This keeps the page start valid after the list shrank.
                                        // With 6 or fewer rows the page starts at 0. Otherwise a
                                        // start that would run past the end moves to an even index
                                        // six back from the rounded-up row count. For example, 9
                                        // rows give ((9+1)/2)*2-6 = 4.
                                        if (app.mnuMax <= 6)
                                        {
                                            app.menu_idx_start = 0;
                                        }
                                        else if (app.menu_idx_start + 6 > app.mnuMax)
                                        {
                                            app.menu_idx_start = ((app.mnuMax + 1) / 2) * 2 - 6;
                                            if (app.menu_idx_start == app.mnuMax)
                                            {
                                                app.menu_idx_start -= 6;
                                                app.menu_csr--;
                                            }
                                        }
                                        // The cursor is pulled back inside the list; with an empty
                                        // list it is left unchanged.
                                        while (app.mnuMax > 0 && app.menu_csr >= app.mnuMax)
                                        {
                                            app.menu_csr--;
                                        }
                                        // drag_button_init is given the new row count and page
                                        // start, so the drag area matches the rebuilt list.
                                        drag_button_init(0, 1, 377, 88, app.mnuMax, 3, 2, app.menu_idx_start);
                                        app.shop_sel_flg = KEY_DIR_0;
                                    }
                                }
                                else if (app.shop_mode != 1 || app.shop_sell_type != 0)
                                {
                                    // Picking the other option in buy-style modes cancels only the
                                    // current row and clears the total.
                                    app.shop_buy_num_list[app.menu_csr] = 0;
                                    app.shop_all_price = 0;
                                }
                                else if (app.selOdr != 0 && kt != 0) // 売却のみ
                                {
                                    // In the weapon sell list, a kt confirm on the non-commit
                                    // option only closes the selOdr sub-menu.
                                    app.selOdr = 0;
                                }
                            }
                            else if (kt == 3)
                            {
                                if (app.shop_mode == 8)
                                {
                                    // In the paid shop a count is lowered only while it is above
                                    // append, so it never drops below one step. For example, with
                                    // append 3 a count of 6 becomes 3, and the total falls by one
                                    // list price.
                                    if (app.shop_buy_num_list[app.menu_csr] > append)
                                    {
                                        snd_req_sub(app, se_sel, 1);
                                        app.shop_buy_num_list[app.menu_csr] -= (sbyte)append;
                                        app.shop_all_price -= app.shop_price_list[app.menu_csr];
                                    }
                                }
                                else
                                {
                                    // Other modes lower by one per press and never below 1.
                                    // tmp_cnt is the number of steps per press, and the sound
                                    // plays only on the first.
                                    tmp_cnt = 1;
                                    for (n = 0; n < tmp_cnt; n++)
                                    {
                                        // 現在の個数 > 1
                                        if (app.shop_buy_num_list[app.menu_csr] > 1)
                                        {
                                            if (n == 0)
                                            {
                                                snd_req_sub(app, se_sel, 1);
                                            }
                                            app.shop_buy_num_list[app.menu_csr]--;
                                            app.shop_all_price -= app.shop_price_list[app.menu_csr];
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (kt == 2)
                            {
                                // n is the number of single steps tried per press. Each loop below
                                // stops at the first step its checks refuse.
                                n = 1;
                                if (app.shop_mode == 0)
                                {
                                    for (int j = 0; j < n; j++)
                                    {
                                        // A buy step needs a nonnegative price and the running
                                        // total plus one price to pass sint_cmp against scr_hensu
                                        // slot 308. It also needs room: under 99 of a normal item,
                                        // or under 100 weapons, counting the pending ones. For
                                        // example, holding 97 with 1 pending allows one more,
                                        // since 98 < 99, giving 2 pending.
                                        if (app.shop_price_list[app.menu_csr] >= 0 && sint_cmp(app, app.scr_hensu, 308, app.shop_all_price + app.shop_price_list[app.menu_csr]) >= 0
                                        && ((item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & 1) == 0 && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) + app.shop_buy_num_list[app.menu_csr] < 99
                                        || ((item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & 1) != 0 && get_have_wep_num(app) + app.shop_buy_num_list[app.menu_csr] < 100)))
                                        {
                                            if (j == 0)
                                            {
                                                snd_req_sub(app, se_sel, 1);
                                            }
                                            app.shop_buy_num_list[app.menu_csr]++;
                                            app.shop_all_price += app.shop_price_list[app.menu_csr];
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (app.shop_mode == 1)
                                {
                                    for (int j = 0; j < n; j++)
                                    {
                                        // A sell step needs a nonnegative price and more owned
                                        // than pending, using get_have_item_num with flag 1. The
                                        // pending count therefore never exceeds the owned count.
                                        if (app.shop_price_list[app.menu_csr] >= 0 && get_have_item_num(app, app.shop_item_list[app.menu_csr], 1) - app.shop_buy_num_list[app.menu_csr] > 0)
                                        {
                                            if (j == 0)
                                            {
                                                snd_req_sub(app, se_sel, 1);
                                            }
                                            app.shop_buy_num_list[app.menu_csr]++;
                                            app.shop_all_price += app.shop_price_list[app.menu_csr];
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }

                                // 通信の店
                                else if (app.shop_mode == 4)
                                {
                                    for (int j = 0; j < n; j++)
                                    {
                                        // Mode 4 checks the point balance in scr_hensu[255]
                                        // against the running total plus one price, and caps the
                                        // held count plus pending at 99.
                                        if (app.shop_price_list[app.menu_csr] >= 0 && app.scr_hensu[255] >= app.shop_all_price + app.shop_price_list[app.menu_csr]
                                           && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) + app.shop_buy_num_list[app.menu_csr] < 99)
                                        {
                                            if (j == 0)
                                            {
                                                snd_req_sub(app, se_sel, 1);
                                            }
                                            app.shop_buy_num_list[app.menu_csr]++;
                                            app.shop_all_price += app.shop_price_list[app.menu_csr];
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                // 課金ショップ
                                else if (app.shop_mode == 8 && app.shop_price_list[app.menu_csr] >= 0 && sint_cmp(app, app.kakin_hensu, 0, app.shop_all_price + app.shop_price_list[app.menu_csr]) >= 0
                                    && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) + app.shop_buy_num_list[app.menu_csr] < app.have_item_list[app.menu_csr])
                                {
                                    // A paid-shop step checks the paid balance in kakin_hensu slot
                                    // 0 and a per-row cap read from have_item_list[menu_csr]. One
                                    // step adds append items for one list price.
                                    snd_req_sub(app, se_sel, 1);
                                    app.shop_buy_num_list[app.menu_csr] += (sbyte)append;
                                    app.shop_all_price += app.shop_price_list[app.menu_csr];
                                }
                            }
                        }
                        else
                        {
                            // 選択キーが押されていない
                            tmp = app.selMnu;
                            // Without a select press, the bits 0x80 and 0x40 choose option 0 or 1.
                            // The sound plays only if selMnu actually changed.
                            if ((app.joyTrg & unchecked((long)0x0000000000000080)) != 0)
                            {
                                app.selMnu = 0;
                                sel_ctrl_init(app, 1, app.selMnu, dsp_max);
                            }
                            else if ((app.joyTrg & unchecked((long)0x0000000000000040)) != 0)
                            {
                                app.selMnu = 1;
                                sel_ctrl_init(app, 1, app.selMnu, dsp_max);
                            }
                            if (tmp != app.selMnu)
                            {
                                snd_req_sub(app, se_sel, 1);
                            }
                        }
                    }
                    // 詳細画面に入ってる場合の決定ボタンの挙動
                    else if ((app.joyTrg & unchecked((long)0x0000000000001400)) != 0)
                    {
                        // In the post-purchase state, the bits in 0x1400 return to browsing and
                        // set sftKeyChg to 3.
                        app.sftKeyChg = 3;
                        snd_req_sub(app, 14, 1);
                        app.shop_sel_flg = 0; // ●●●選択欄初期化
                    }
                }
                // キー直接操作
                else if ((app.joy & _KEY_DIR_ANA_ALL3) != 0 && drag_button_stat_chk(0) == 0)
                {
                    // analog_item_start_idx_move works on itemIdx and itemIdxSta, so the shop
                    // cursor and page start are swapped into those fields and the originals
                    // restored afterwards.
                    tmp = app.itemIdx;
                    pre_start = app.itemIdxSta;
                    app.itemIdx = app.menu_csr;
                    app.itemIdxSta = app.menu_idx_start;
                    pre_csr = app.itemIdx - app.itemIdxSta;
                    analog_item_start_idx_move(app, 2, 236, 226, 106, 0, app.mnuMax, dsp_x_len, dsp_max, ref app.itemIdxSta);
                    // The cursor keeps its offset within the page and is clamped to the last row.
                    // For example, cursor 7 at start 4 has offset 3; if the start moves to 6 with
                    // 9 rows, 9 is clamped to 8.
                    app.itemIdx = app.itemIdxSta + pre_csr;
                    if (app.itemIdx >= app.mnuMax)
                    {
                        app.itemIdx = app.mnuMax - 1;
                    }
                    // drag_button_idx_chk is given the new page start so the drag buttons follow
                    // the scroll.
                    drag_button_idx_chk(0, app.itemIdxSta);
                    app.menu_csr = app.itemIdx;
                    app.menu_idx_start = app.itemIdxSta;
                    app.itemIdx = tmp;
                    app.itemIdxSta = pre_start;
                }
                else
                {
                    // タッチコントロール
                    if ((app.joyTrg & _KEY_DIR_SELECT) != 0)
                    {
                        // temp, copied to pre_grp, records whether select was pressed on this
                        // call, as opposed to a confirm that came only from kt.
                        temp = 1;
                    }
                    else
                    {
                        temp = 0;
                    }


                    pre_grp = temp;
                    pre_csr = app.menu_csr;
                    tmp = app.itemIdx;
                    pre_start = app.itemIdxSta;
                    // item_list_ctrl uses the same field swap as the analog path. Its return value
                    // becomes the new cursor, and the page start is read back from itemIdxSta.
                    app.itemIdx = app.menu_csr;
                    app.itemIdxSta = app.menu_idx_start;
                    app.itemIdx = item_list_ctrl(app, app.itemIdx, app.itemIdxSta, 0, dsp_x_len, 0);
                    app.menu_csr = app.itemIdx;
                    app.menu_idx_start = app.itemIdxSta;
                    app.itemIdx = tmp;
                    app.itemIdxSta = pre_start;

                    if ((app.joyTrg & _KEY_DIR_SELECT) != 0 || kt != 0)
                    {
                        if (app.mnuMax > 0)
                        {
                            // When the confirm came from kt rather than the select key, selOdr is
                            // cleared here. The sub-menu action below still runs because kt is
                            // nonzero.
                            if (pre_grp == 0 && app.shop_mode == 1 && app.shop_sell_type == 0 && app.selOdr != 0)
                            {
                                app.selOdr = 0;
                            }
                            if (app.shop_mode == 1 && app.shop_sell_type == 0
                             && (app.selOdr != 0 || kt != 0))
                            {
                                // selGrp 0 marks every sellable, unmarked row with count 1 and
                                // adds its price. Rows already marked keep their state.
                                if (app.selGrp == 0)
                                {
                                    if (app.mnuMax > 0)
                                    {
                                        snd_req_sub(app, 14, 1);
                                        for (n = 0; n < app.mnuMax; n++)
                                        {
                                            if (app.shop_price_list[n] >= 0 && app.shop_buy_num_list[n] == 0)
                                            {
                                                app.shop_buy_num_list[n] = 1;
                                                app.shop_all_price += app.shop_price_list[n];
                                            }
                                        }
                                    }
                                }
                                else if (app.selGrp == 1 && app.shop_all_price > 0)
                                {
                                    // selGrp 1 opens the sale confirm step, state 2, with option 1
                                    // preselected, but only when something is marked.
                                    app.shop_sel_flg = 2;
                                    snd_req_sub(app, 14, 1);
                                    app.selMnu = 1;
                                    sel_ctrl_init(app, 1, app.selMnu, dsp_max);
                                }
                            }
                            else
                            {
                                // Entry test for the row under the cursor. In mode 0, the price
                                // alone must pass sint_cmp against slot 308 and there must be
                                // room: under 99 held, or under 100 weapons. In mode 1, the price
                                // must be 0 or more.
                                if (
                                (
                                (app.shop_mode == 0 && sint_cmp(app, app.scr_hensu, 308, app.shop_price_list[app.menu_csr]) >= 0
                                     && ((item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & 1) == 0 && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) < 99
                                       || (item_dat_tbl[app.shop_item_list[app.menu_csr]][0] & 1) != 0 && get_have_wep_num(app) < 100))
                                 || app.shop_mode == 1 && app.shop_price_list[app.menu_csr] >= 0)// 売却
                                )
                                {
                                    n = 0;
                                    // The weapon sell list toggles the row's mark instead of
                                    // opening a quantity step, adding or removing its price from
                                    // the total.
                                    if (app.shop_mode == 1 && app.shop_sell_type == 0)
                                    {
                                        snd_req_sub(app, 14, 1);
                                        if (app.shop_buy_num_list[app.menu_csr] == 0)
                                        {
                                            app.shop_buy_num_list[app.menu_csr] = 1;
                                            app.shop_all_price += app.shop_price_list[app.menu_csr];
                                        }
                                        else
                                        {
                                            app.shop_buy_num_list[app.menu_csr] = 0;
                                            app.shop_all_price -= app.shop_price_list[app.menu_csr];
                                        }
                                    }
                                    else
                                    {
                                        if (app.shop_mode == 0)
                                        {
                                            // Other buy and sell entries open the quantity step:
                                            // state 1 for buying, 2 for selling. The count is set
                                            // to 1, the total is reset to that single price, and
                                            // option 1 is preselected.
                                            app.shop_sel_flg = 1;
                                        }
                                        else if (app.shop_mode == 1)
                                        {
                                            app.shop_sel_flg = 2;
                                        }
                                        snd_req_sub(app, 14, 1);

                                        app.shop_buy_num_list[app.menu_csr] = 1;
                                        app.shop_all_price = app.shop_price_list[app.menu_csr];

                                        app.selMnu = 1;
                                        sel_ctrl_init(app, 1, app.selMnu, dsp_max);
                                    }
                                }
                                else if (app.shop_mode == 1 && app.shop_price_list[app.menu_csr] < 0) // RDの場合
                                {
                                    snd_req_sub(app, 14, 1);

                                    // dialogFlg 2 keeps this whole method idle while it stays
                                    // nonzero, since every path here requires dialogFlg 0.
                                    app.dialogFlg = 2;
                                    if (japan)
                                    {
                                        dialog(app, "このアイテムは売却できません！");
                                    }
                                    else
                                    {
                                        dialog(app, "Cannot sell!");
                                    }
                                }
                                // 通信
                                else if (app.shop_mode == 4 && app.scr_hensu[255] >= app.shop_price_list[app.menu_csr]
                                            && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) < 99)
                                {
                                    n = 0;
                                    // Mode 4 enters state 4 with count 1 when the point balance
                                    // covers one price and fewer than 99 are held.
                                    app.shop_sel_flg = 4;
                                    snd_req_sub(app, 14, 1);

                                    app.selMnu = 1;
                                    sel_ctrl_init(app, 1, app.selMnu, dsp_max);

                                    app.shop_buy_num_list[app.menu_csr] = 1;
                                    app.shop_all_price = app.shop_price_list[app.menu_csr];
                                }
                                // 課金ショップ
                                else if (app.shop_mode == 8 && sint_get(app, app.kakin_hensu, 0) >= app.shop_price_list[app.menu_csr]
                                    && get_have_item_num(app, app.shop_item_list[app.menu_csr], 0) < app.have_item_list[app.menu_csr])
                                {
                                    // The paid shop enters state 8 with a count of append and
                                    // option 0 preselected, unlike the other shops, which
                                    // preselect option 1.
                                    app.shop_sel_flg = 8;
                                    snd_req_sub(app, 14, 1);

                                    app.selMnu = 0;
                                    sel_ctrl_init(app, 1, app.selMnu, dsp_max);

                                    app.shop_buy_num_list[app.menu_csr] = (sbyte)append;
                                    app.shop_all_price = app.shop_price_list[app.menu_csr];
                                }
                            }
                        }
                    }
                    else if (app.shop_mode == 1 && app.shop_sell_type == 0 && pre_csr != app.menu_csr)
                    {
                        if (app.mnuMax > 0)
                        {
                            // Moving the cursor in the weapon sell list closes the selOdr
                            // sub-menu.
                            app.selOdr = 0;
                        }
                    }
                    else if (app.shop_mode == 1 && app.shop_sell_type == 0 && app.selOdr != 0)
                    {
                        // While selOdr is open, held bits 1 and 8 move selGrp within 0 and 1, and
                        // bit 0x80 closes the sub-menu. The sound plays only on an actual change.
                        if ((app.joyCnt & 1) != 0)
                        {
                            if (app.selGrp > 0)
                            {
                                app.selGrp--;
                                snd_req_sub(app, se_sel, 1);
                            }
                        }
                        else if ((app.joyCnt & 8) != 0)
                        {
                            if (app.selGrp < 1)
                            {
                                app.selGrp++;
                                snd_req_sub(app, se_sel, 1);
                            }
                        }
                        else if ((app.joyCnt & 0x0000000000000080) != 0)
                        {
                            app.selOdr = 0;
                            snd_req_sub(app, se_sel, 1);
                        }
                    }
                    // タッチ
                    else if (drag_button_stat_chk(0) == 0)
                    {
                        // item_csr_move_sub takes the cursor and page start in a two-element array
                        // and writes both back. item_csr_mode is set to 1 first.
                        int[] workint = new int[2];
                        pre_csr = app.menu_csr;
                        workint[0] = app.menu_csr;
                        workint[1] = app.menu_idx_start;
                        app.item_csr_mode = 1;
                        pre_start = app.menu_idx_start;
                        item_csr_move_sub(app, workint, dsp_x_len / 2, app.mnuMax, 2);
                        app.menu_csr = workint[0];
                        app.menu_idx_start = workint[1];

                        if (app.mnuMax > 0 && (app.joyCnt & 0x0000000000000040) != 0)
                        {
                            // Holding bit 0x40 opens the selOdr sub-menu when the cursor stayed
                            // put or the previous cursor was at an odd index. The cursor is then
                            // put back where it was, and the sound plays only when it did not
                            // move.
                            if (pre_csr == app.menu_csr || pre_csr % 2 != 0)
                            {
                                if (pre_csr == app.menu_csr)
                                {
                                    snd_req_sub(app, se_sel, 1);
                                }

                                app.selOdr = 1;
                                app.selGrp = 0;
                                app.menu_csr = pre_csr;
                            }
                        }
                        // The drag buttons are synced to the page start that item_csr_move_sub may
                        // have changed.
                        drag_button_idx_chk(0, app.menu_idx_start);
                    }
                }
            }
        }
    }

    // ----------------------------------------------------
    // メニュー処理（汎用）
    // ・ページのスクロール(上)                      

    void menu_page_up(ref int menu_start, ref int menu_csr, int menu_max, int menu_show_max)
    {
        // Paging up from the first page wraps to the last page and shifts the cursor by the same
        // whole-page amount. For example, 10 items at 4 per page with start 0 and cursor 1 give
        // start 8 and cursor 9. With 8 items the start would equal 8, so it becomes 4 and the
        // cursor becomes 5.
        if ((menu_start - menu_show_max) < 0)
        {
            menu_start = (menu_max / menu_show_max) * menu_show_max;
            if (menu_start == menu_max)
            {
                menu_start = menu_max - menu_show_max;
                menu_csr = menu_csr + ((menu_max - menu_show_max) / menu_show_max) * menu_show_max;
            }
            else
            {
                menu_csr = menu_csr + (menu_max / menu_show_max) * menu_show_max;
            }

            // On a short last page the shifted cursor can pass the end, so it is clamped to the
            // last item.
            if (menu_csr >= menu_max)
            {
                menu_csr = menu_max - 1;
            }
        }
        else
        {
            // Otherwise the page start and cursor both move back by one page, keeping the cursor's
            // offset.
            menu_start = menu_start - menu_show_max;
            menu_csr = menu_csr - menu_show_max;
        }
    }

    // ・ページのスクロール(下)                      

    void menu_page_down(ref int menu_start, ref int menu_csr, int menu_max, int menu_show_max, int menu_xlen)
    {
        // Paging down from the last page wraps to the first and keeps the cursor's offset within
        // the page. For example, with 4 per page, cursor 9 becomes 1.
        if (menu_start + menu_show_max >= menu_max)
        {
            menu_start = 0;
            menu_csr = menu_csr % menu_show_max;
        }
        else
        {
            menu_start = menu_start + menu_show_max;
            menu_csr = menu_csr + menu_show_max;

            if (menu_csr >= menu_max)
            {
                // If the cursor passes the end, it goes to the first column of the last row, with
                // menu_xlen items per row. For example, 10 items, 4 per page and xlen 2, from
                // start 4 and cursor 7, give start 8 and cursor 11, which becomes (9/2)*2 = 8.
                menu_csr = ((menu_max - 1) / menu_xlen) * menu_xlen;
            }
        }
    }

    // 矩形表示　汎用                                    
    // 引数 app            ... GameLibへのポインタ
    //　　　*tbl           ... 選択項目テーブル
    //    dsp_max         ... ページあたり項目表示数
    //    max             ... 項目表示数
    //    x,y             ... 矩形領域への描画開始位置（アイテム画像表示位置）
    //    sizex,sizey     ... 矩形領域の大きさ
    //    bcol            ... 矩形領域の背景色（-1の場合は背景を塗りつぶさない）
    //    scol            ... 選択時の文字の色
    //    ncol            ... 非選択時の文字の色
    //    height          ... 項目名表示y座標オフセット値
    //    flg             ... 1：音を鳴らさない

    // 戻り値              選択値(未決定時は-1)
    int menu_proc(GameLib app, string[] tbl, int dsp_max, int max, int x, int y, int sizex, int sizey, int bcol, int scol, int ncol, int height, int flg)
    {
        // Draws the optional background, then handles one call of input. It returns the cursor
        // index when the select key or a second tap on the cursor's row confirms, and -1
        // otherwise. It works on app.menu_csr and app.menu_idx_start in place.
        int tmp, puu, puv;
        int kt = 0;
        int rv = -1; // 戻り値

        // 矩形領域の描画
        if (bcol != -1)
        {
            // A bcol of -1 skips the fill, so the rectangle is drawn only when a colour is given.
            __setColor(app, bcol);
            _fillRect(x, y, sizex, sizey);
        }

        // 選ぶ処理
        if (app.dialogFlg == 0 && max > 0)
        {
            if ((app.joyCnt & 0x00000000000004c9) == 0 && (app.joyTrg & 0x0000000000070000) != 0)
            {
                // Taps on the bits in 0x70000 choose a row on the current page: the key index
                // minus 4, plus the page start. A first tap moves the cursor with sound 13; a tap
                // on the cursor's row confirms through kt.
                tmp = app.menu_idx_start + get_sc_key_idx(app.joyTrg & 0x0000000000070000) - 4;
                if (app.menu_csr != tmp)
                {
                    app.menu_csr = tmp;
                    snd_req_sub(app, 13, 1);
                }
                else
                {
                    kt = 1;
                }
            }

            // 決定処理
            if ((app.joyTrg & _KEY_DIR_SELECT) != 0 || kt != 0)
            {
                // The method returns at once, so the cursor move below does not run on the
                // confirming call.
                snd_req_sub(app, 14, 1); // 決定音

                return app.menu_csr;
            }

            // The cursor and page start go through a two-element array to item_csr_move_sub and
            // are written back afterwards.
            int[] workint = new int[2] { app.menu_csr, app.menu_idx_start };
            item_csr_move_sub(app, workint, dsp_max, max, 1);
            app.menu_csr = workint[0];
            app.menu_idx_start = workint[1];
        }

        // -1 is also returned when a dialog is open or max is 0, since the whole input block is
        // skipped then.
        return rv;
    }
}
