/*
 * Builds and submits the game's 2D frame and also runs a slide-in notification banner, the
 * sign-in/sign-out and achievements buttons, and a small save file for two byte arrays. Drawing
 * calls fill per-request vertex, UV and colour buffers; req_flush sorts those requests, merges
 * consecutive ones with the same flags and texture into submeshes, assigns each a cached material
 * from makeMaterial, and then moves on to the next of five camera/mesh layers. req_init resets the
 * layer to 1 and must run before a frame's first g2d_req_init, which binds the current layer's
 * camera and mesh. Textures live in tex_tbl, where slots 198 and 199 hold the two font atlases
 * that tex_font_req draws from.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class gameSystem
{
    /// <summary>
    /// Runs one frame of the notification state machine: 0 idle, 1 fetch the next queued title and
    /// message and lay out the banner, 2 slide down, 3 hold, 4 slide up. notify_req_cnt counts
    /// pending notifications and is decremented once each has been held. The icon texture is loaded
    /// lazily in phase 1 and released only after the last banner has slid out.
    /// </summary>
    private void notify_ctrl()
    {
        GameLib app = gameLibWork;

        switch (notify_pha)
        {
            case 0:
                // An idle machine stays silent until a request arrives, then falls straight into
                // setup on the same frame.
                if (notify_req_cnt == 0) break; goto case 1;
            case 1:
                // -1 marks an empty icon slot, so the image is loaded once and reused by queued
                // notifications.
                if (shared_data.sys_tex_font[KEY_DIR_1] == -1) image_set_tbl(KEY_DIR_1);

                notify_draw_tit = notify_tit[notify_draw_idx];
                notify_draw_mes = notify_mes[notify_draw_idx];

                // The title and message queues are read as a ring of 10 entries.
                notify_draw_idx++;
                if (notify_draw_idx >= 10) notify_draw_idx = 0;
                setFont(0, KEY_DIR_16);

                int tit_len = get_str_width(notify_draw_tit);
                setFont(0, KEY_DIR_12);

                int mes_len = get_str_width(notify_draw_mes);

                // Measuring switches fonts, so the default font is restored before any other
                // drawing.
                setFont(0, KEY_DIR_24);
                // The banner is as wide as the wider of the two strings plus a margin.
                if (mes_len < tit_len) mes_len = tit_len;
                notify_w = mes_len + KEY_DIR_20;

                notify_th = KEY_DIR_MENU;
                notify_mh = KEY_DIR_22;
                notify_h = notify_th + notify_mh;
                n_icon_w = 80;
                // Icon and text box are centred as a unit on the 960-wide screen; for example
                // notify_w 400 gives n_icon_x (960-480)/2 = 240 and notify_x 320.
                n_icon_x = (960 - (n_icon_w + notify_w)) / 2;
                notify_x = n_icon_x + n_icon_w;

                // Each banner, including a queued follow-up, starts fully above the screen and
                // slides in from there.
                notify_y = 0 - notify_h;
                notify_dy = KEY_DIR_8;
                notify_spd = KEY_DIR_8;
                notify_wait = KEY_DIR_ANA_ALL;
                // Setup falls into the slide step so the banner moves on the same frame it is laid
                // out.
                notify_pha = 2; goto case 2;
            case 2:
                notify_y += notify_spd;
                // Clamping at notify_dy keeps a speed that does not divide the distance evenly
                // from overshooting the rest position.
                if (notify_y >= notify_dy)
                {
                    notify_y = notify_dy;
                    notify_pha++;
                }
                break;
            case 3:
                notify_wait--;
                if (notify_wait <= 0)
                {
                    notify_wait = 0;
                    notify_req_cnt--;
                    // With more notifications queued, phase 1 repositions the banner above the
                    // screen instead of sliding the current one out.
                    if (notify_req_cnt > 0)
                    {
                        notify_pha = 1;
                    }
                    else
                    {
                        notify_pha = 4;
                    }
                }
                break;
            case 4:
                notify_y -= notify_spd;
                if (notify_y <= (0 - notify_h))
                {
                    notify_y = (0 - notify_h);
                    notify_pha = 0;
                    // The icon is freed only if no new request arrived while the banner was
                    // sliding out.
                    if (notify_req_cnt == 0 && shared_data.sys_tex_font[KEY_DIR_1] != -1)
                    {
                        deleteTexture2(shared_data.sys_tex_font[KEY_DIR_1]);
                        shared_data.sys_tex_font[KEY_DIR_1] = -1;
                    }
                }
                break;
        }

        // Draws while the banner is active: a title strip, a message strip, an icon box, an
        // outline around both, the centred texts and the icon.
        if (notify_pha != 0)
        {
            __setColor(app, 12632256);
            _fillRect(notify_x, notify_y, notify_w, notify_th);

            __setColor(app, 15790320);
            _fillRect(notify_x, notify_y + notify_th, notify_w, notify_mh);

            __setColor(app, 11652154);
            _fillRect(n_icon_x, notify_y, n_icon_w, notify_h);

            __setColor(app, 6316128);
            _drawRect(n_icon_x, notify_y, n_icon_w + notify_w, notify_h);

            __setColor(app, 0);
            setFont(0, KEY_DIR_16);

            drawStringCenter(notify_draw_tit, notify_x + notify_w / 2, notify_y + (notify_th - KEY_DIR_24) / 2);

            setFont(0, KEY_DIR_12);
            drawStringCenter(notify_draw_mes, notify_x + notify_w / 2, notify_y + notify_th + (notify_mh - KEY_DIR_14) / 2);

            setFont(0, KEY_DIR_24);
            SprReq(shared_data.sys_tex_font[KEY_DIR_1], n_icon_x + (n_icon_w - USER_KEY_BUTTON_MAX) / 2, notify_y + (notify_h - USER_KEY_BUTTON_MAX) / 2, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0);
        }
    }

    /// <summary>
    /// Packs game_center_save and game_center_save_trans into one buffer and writes it to the
    /// gc_save file under mem_path, trying up to five times. Returns the byte count written, or -1
    /// when every attempt fails.
    /// </summary>
    private int game_center_data_save()
    {
        System.IO.FileStream fs = null;
        byte[] data = new byte[KEY_DIR_4];
        int z, err, rc;

        string f_name = "gc_save";

        rc = KEY_DIR_4;

        // BlockCopy counts bytes, so each array supplies exactly its first 8 bytes: the first
        // fills offsets 0-7 and the second 8-15.
        System.Buffer.BlockCopy(game_center_save, 0, data, 0, 8);
        System.Buffer.BlockCopy(game_center_save_trans, 0, data, 8, 8);

        for (z = 0; z < 5; z++)
        {
            err = 0;

            try
            {
                fs = new System.IO.FileStream(mem_path + f_name, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                fs.Write(data, 0, rc);
            }
            catch (System.Exception exc)			//処理の装置に例外がスローされた場合、呼出しスタックの検索が始まる
            {
                err = 1;
            }
            finally                         // 必ず処理される文
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                        fs.Dispose();
                    }
                }
                catch (System.Exception exc)			//処理の装置に例外がスローされた場合、呼出しスタックの検索が始まる
                {
                    err = 1;
                }
            }
            // The first attempt whose write and close both succeed ends the retries.
            if (err == 0) break;
        }

        // z reaches 5 only when all five attempts failed.
        if (z >= 5) return -1;

        return rc;
    }

    /// <summary>
    /// Reads the whole gc_save file and splits its first 16 bytes back into the two arrays,
    /// retrying the open and read up to five times. Returns -1 when every attempt fails, otherwise
    /// KEY_DIR_4 or the file length if that is shorter.
    /// </summary>
    private int game_center_data_load()
    {
        System.IO.FileStream fs = null;
        byte[] data = null;
        int length, read, i, err, rc;

        string f_name = "gc_save";

        rc = KEY_DIR_4;

        for (i = 0; i < 5; i++)
        {
            err = 0;

            try
            {
                fs = new System.IO.FileStream(mem_path + f_name, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                length = (int)fs.Length;

                if (data != null) data = null;
                data = new byte[length];

                read = 0;
                // Read may return fewer bytes than asked, so the loop keeps reading until the
                // whole file length has arrived.
                while (length > 0)
                {
                    int n = fs.Read(data, read, length);
                    read += n;
                    length -= n;
                }
                // Leaving from inside try still runs finally, so the stream is closed and i stays
                // below 5.
                break;
            }
            catch (System.Exception exc)			//処理の装置に例外がスローされた場合、呼出しスタックの検索が始まる
            {
                err = 1;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
            if (err == 0) break;
        }

        if (i >= 5) return -1;

        // A short file lowers the reported count to the bytes actually present.
        if (rc > data.Length) rc = data.Length;

        System.Buffer.BlockCopy(data, 0, game_center_save, 0, 8);
        System.Buffer.BlockCopy(data, 8, game_center_save_trans, 0, 8);
        return rc;
    }

    /// <summary>
    /// Clears the cooldown counter and draw state shared by the sign-in and achievements buttons.
    /// </summary>
    private void gms_sign_in_btn_ctrl_init()
    {
        gms_sign_in_btn_ctrl_wait = 0;
        gms_sign_in_btn_ctrl_draw = 0;
        gms_sign_in_btn_ctrl_mode = 0;
    }

    /// <summary>
    /// Mode 0 hides the button; any other mode shows it and stores mode - 1, so mode 1 stores 0 and
    /// mode 2 stores 1.
    /// </summary>
    private void gms_sign_in_btn_ctrl_draw_req(int mode)
    {
        if (mode == 0)
        {
            gms_sign_in_btn_ctrl_draw = 0;
            gms_sign_in_btn_ctrl_mode = 0;
        }
        else
        {
            gms_sign_in_btn_ctrl_draw = 1;
            gms_sign_in_btn_ctrl_mode = (mode - 1);
        }
    }

    /// <summary>
    /// Handles the sign-in/sign-out button in the top-right corner; mode bit 1 registers its touch
    /// area and processes input, bit 2 draws it. With width 246 the button spans x 714-960 and y
    /// 0-84.
    /// </summary>
    private void gms_sign_in_btn_ctrl(GameLib app, int mode)
    {
        int z = KEY_DIR_30;
        int cx, cy, wx, hy;
        wx = 246;
        hy = 84;

        cx = 960 - wx;
        cy = 0;
        // The trigger bit matches the key number z registered through sys_key_req, so the test
        // below sees presses on this button.
        long btn_bit = (1L << z);

        if ((mode & 1) != 0)
        {
            sys_key_req(z, cx, cy, wx, hy, 1, 1);
        }

        if ((mode & 2) != 0)
        {
            // Signed out, a prepared sign-in image is shown; signed in, a framed "Sign Out" label
            // is drawn.
            if (!gc_isGameCenterAvailable())
            {
                int tx = 8, ty = 10;
                SprReq(shared_data.sys_tex_font[11], cx + tx, cy + ty, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0);
            }
            else
            {
                int tx = 8, ty = 8;
                window_draw3(app, cx + tx, cy + ty, wx - (tx * 2), hy - (ty * 2), KEY_DIR_20);
                __setColor(app, 0xffffff);
                setHutiColor(app, 0);
                string wk;
                if (japan)
                {
                    wk = "ログアウト";
                }
                else
                {
                    wk = "Sign Out";
                }
                drawString_sub(app, wk, cx + wx / 2, cy + (hy - font_size) / 2, 5);
            }
        }


        if ((mode & 1) != 0)
        {
            // A nonzero wait is a cooldown that ignores presses until it has counted down once per
            // call.
            if (gms_sign_in_btn_ctrl_wait == 0)
            {
                if ((app.joyTrg & btn_bit) != 0)
                {
                    snd_req_sub(app, 14, 1);
                    if (!gc_isGameCenterAvailable())
                    {
                        //ログイン
                        gc_SignIn();
                        // The sign-in state is stored in sys_save and persisted right away so it
                        // survives a restart.
                        app.sys_save[KEY_DIR_ANA_ALL] = 1;
                    }
                    else
                    {
                        //ログアウト
                        gc_SignOut();
                        app.sys_save[KEY_DIR_ANA_ALL] = 0;
                    }
                    // Four calls of cooldown after a toggle; gc_achivement_ctrl checks the same
                    // counter, so both buttons pause together.
                    gms_sign_in_btn_ctrl_wait = (4);
                    data_idx_save(app, app.sys_save, 0, 0, SYS_KEY_BUTTON_ON);
                }
            }
            else
            {
                gms_sign_in_btn_ctrl_wait--;
            }
        }
    }

    /// <summary>
    /// Handles the achievements button centred at the top of the screen (x 425-535 for width 110),
    /// shown and active only while signed in. A press does not open anything here; it sets
    /// game_center_access_mode and game_center_access for later processing.
    /// </summary>
    private void gc_achivement_ctrl(GameLib app, int mode)
    {
        int z = KEY_DIR_29;
        int cx, cy, wx, hy;
        wx = 110;
        hy = 84;

        cx = (960 - wx) / 2;
        cy = 0;
        long btn_bit = (1L << z);

        if ((mode & 1) != 0)
        {
            if (gc_isGameCenterAvailable())
            {
                // Registration is skipped during the sign-in cooldown, so the area cannot be
                // pressed then.
                if (gms_sign_in_btn_ctrl_wait == 0)
                {
                    sys_key_req(z, cx, cy, wx, hy, 1, 1);
                    if ((app.joyTrg & btn_bit) != 0)
                    {
                        snd_req_sub(app, 14, 1);
                        game_center_access_mode = 2;
                        game_center_access = 1;	//実績
                    }
                }
            }
        }

        if ((mode & 2) != 0)
        {
            if (gc_isGameCenterAvailable())
            {
                SprReq(shared_data.sys_tex_font[KEY_DIR_0], cx + (wx - 90) / 2, cy + (hy - USER_KEY_BUTTON_MAX) / 2, -1, -1, -1, -1, 0, 0, 100, 100, 0, -1, 0);
            }
        }
    }

    private void gpg_key_init(GameLib app)
    {
        gms_sign_in_btn_ctrl_init();
    }

    /// <summary>
    /// Input pass for both buttons; it must run before gpg_key_draw in a frame for the hit areas to
    /// be registered.
    /// </summary>
    private void gpg_key_ctrl(GameLib app)
    {
        //サインイン・サインアウトボタン処理.
        gms_sign_in_btn_ctrl(app, 1);
        gc_achivement_ctrl(app, 1);
    }

    private void gpg_key_draw(GameLib app)
    {
        //サインイン・サインアウトボタン描画.
        gms_sign_in_btn_ctrl(app, 2);
        gc_achivement_ctrl(app, 2);
    }

    /// <summary>
    /// Only slots 1-5 hold cameras; slot 0 is always left null by g2d_init.
    /// </summary>
    public void g2d_camera_enable()
    {
        for (int z = 1; z < 6; z++)
        {
            if (gcam_tbl[z] != null) gcam_tbl[z].camera.enabled = true;
        }
    }

    public void g2d_camera_disable()
    {
        for (int z = 1; z < 6; z++)
        {
            if (gcam_tbl[z] != null) gcam_tbl[z].camera.enabled = false;
        }
    }

    /// <summary>
    /// Sets up the 2D pipeline once: five camera and mesh object pairs (slots 1-5), 2000 request
    /// buffers of four vertices each, the material cache, the font textures and ten clip save
    /// slots. The main camera's culling mask is set to 0 so only the per-layer cameras render.
    /// </summary>
    void g2d_init(int w, int h)
    {
        camera.cullingMask = 0;

        gcam_tbl[0] = null;
        for (int i = 1; i < 6; i++)
        {
            gcam_tbl[i] = new GameObject();
            gcam_tbl[i].name = "camera " + i;
            gcam_tbl[i].AddComponent<Camera>();

            if (i == 1)
            {
                gcam_tbl[i].camera.clearFlags = CameraClearFlags.Color;
                gcam_tbl[i].camera.backgroundColor = new Color(0f, 0f, 0f);
            }
            else
            {
                gcam_tbl[i].camera.clearFlags = CameraClearFlags.Depth;
            }
            gcam_tbl[i].camera.clearFlags = CameraClearFlags.Depth;

            gobj2d_tbl[i] = new GameObject();
            gobj2d_tbl[i].name = "mesh " + i;
            gobj2d_tbl[i].AddComponent<MeshFilter>();
            gobj2d_tbl[i].AddComponent<MeshRenderer>();
            MeshRenderer mr = gobj2d_tbl[i].GetComponent<MeshRenderer>();

            mr.receiveShadows = false;
            mr.castShadows = false;

            MeshFilter mf = gobj2d_tbl[i].GetComponent<MeshFilter>();
            mf.mesh = new Mesh();

            // Each layer starts at a zoom of 1.
            layer_zoom[i] = 1f;
        }
        mtl_dict = new Dictionary<long, int>();
        mtl_idx = 0;

        for (int i = 0; i < 2000; i++)
        {
            req_vert[i] = new Vector3[4];
            req_uv[i] = new Vector2[4];
            req_col[i] = new Color[4];
        }

        pofs = 0;
        draw_pofs = 0;
        tex_font_init();

        for (int i = 0; i < 10; i++)
        {
            save_clip[i] = new int[4];
        }
        disp_width = w;
        disp_height = h;

        // The starting clip covers the whole screen, shifted by the screen offsets.
        setClip(-screen_ofx, -screen_ofy, screen_width, screen_height);

        save_clip_idx = 0;
        clip_enable_flg = true;
    }

    /// <summary>
    /// Fits the disp_width x disp_height display into the real screen at a uniform scale, centring
    /// it with letterbox or pillarbox bars. Example: 1280x720 pixels and a 960x640 display give
    /// scales 1.333 and 1.125; the smaller one wins, so the view is 1080x720 at offset (100, 0).
    /// </summary>
    void g2d_camera_init(float zoom)
    {
        float h_scale = camera.pixelWidth / (float)disp_width;
        float v_scale = camera.pixelHeight / (float)disp_height;
        float offset_x, offset_y, vw, vh;
        bool offsetflg = true;
        gcam.camera.depth = cam_layer;
        // Each layer's camera sees only the Unity layer with its own number, and its depth orders
        // the layers, so higher cam_layer values draw on top.
        gcam.camera.cullingMask = 1 << cam_layer;

        if (h_scale < v_scale)
        {
            view_scale = h_scale;

        }
        else
        {
            view_scale = v_scale;

        }
        vw = (float)disp_width * view_scale;
        vh = (float)disp_height * view_scale;

        offset_x = (camera.pixelWidth - vw) / 2;
        offset_y = (camera.pixelHeight - vh) / 2;

        if (offsetflg == true)
        {
            gcam.camera.rect = new Rect(offset_x / camera.pixelWidth, offset_y / camera.pixelHeight, vw / camera.pixelWidth, vh / camera.pixelHeight);
            // The orthographic half-height is half the display height, so one unit is one display
            // pixel at zoom 1; larger zoom magnifies.
            gcam.camera.orthographicSize = (disp_height / 2) / zoom;
        }

        // view_x, view_y and view_scale are kept for the sub-viewport overload of g2d_req_init.
        view_x = (float)offset_x;
        view_y = (float)offset_y;

        gcam.camera.orthographic = true;
        gcam.camera.near = 0.3f;
        // Near 0.3 and far 2001 from a camera at z 2000 cover vertex depths from about 0 to
        // 1999.7, which fits the 2000 request buffers that use req_cnt as depth.
        gcam.camera.far = 2001;

        // The extra half unit puts pixel centres on integer coordinates.
        gcam.camera.transform.position = new Vector3((float)(disp_width / 2) + 0.5f, (float)(disp_height / 2) + 0.5f, 2000f);
        if (screen_rotate == 0)
        {
            // A 180-degree turn about X points the camera toward -z and flips Y, so y grows
            // downward as on screen; a turn about Y flips X instead.
            gcam.camera.transform.rotation = new Quaternion(1, 0, 0, 0);
        }
        else
        {
            gcam.camera.transform.rotation = new Quaternion(0, 1, 0, 0);
        }
    }

    //---( 画面 )----------------------------------------------------------------------------

    void g2d_camera_init(float zoom, float x, float y, float w, float h, float w2, float h2, float cx, float cy)
    {
        bool offsetflg = true;
        gcam.camera.depth = cam_layer;
        gcam.camera.cullingMask = 1 << cam_layer;

        if (offsetflg == true)
        {
            gcam.camera.rect = new Rect(x / camera.pixelWidth, y / camera.pixelHeight, w / camera.pixelWidth, h / camera.pixelHeight);
            gcam.camera.orthographicSize = h2 / 2 / zoom;

        }

        gcam.camera.orthographic = true;
        gcam.camera.near = 0.3f;
        gcam.camera.far = 2001;

        gcam.camera.transform.position = new Vector3(cx + 0.5f, cy + 0.5f, 2000f);
        gcam.camera.transform.rotation = new Quaternion(1, 0, 0, 0);
    }

    /// <summary>
    /// Starts a new frame: hides every layer and clears the request counts so the first
    /// g2d_req_init binds layer 1 again.
    /// </summary>
    public void req_init()
    {
        for (int i = 1; i < 6; i++)
        {
            gcam_tbl[i].SetActiveRecursively(false);
            gobj2d_tbl[i].SetActiveRecursively(false);
        }
        req_cnt = 0;
        g3d_req_cnt = 0;
        cam_layer = 1;

        // An end flag of 4 is cleared here, at the start of the frame.
        if (gameLibWork.game_end_flg == 4) gameLibWork.game_end_flg = 0;
    }

    /// <summary>
    /// Binds the current cam_layer's camera and mesh as the drawing target, sets up a full-display
    /// view, and activates both.
    /// </summary>
    public void g2d_req_init(float zoom)
    {
        gcam = gcam_tbl[cam_layer];
        gobj2d = gobj2d_tbl[cam_layer];

        g2d_camera_init(zoom);
        gobj2d.layer = cam_layer;
        gcam.SetActiveRecursively(true);
        gobj2d.SetActiveRecursively(true);
    }

    public void g2d_req_init(float zoom, float x, float y, float w, float h, float cx, float cy)
    {
        gcam = gcam_tbl[cam_layer];
        gobj2d = gobj2d_tbl[cam_layer];

        // Converts the top-origin y to Unity's bottom-origin viewport using the display height of
        // 640; y 0 with h 100 becomes 540.
        y = 640 - (y + h);

        // The rectangle is scaled by view_scale and shifted by the letterbox offset from the
        // full-screen setup, so that setup must have run first.
        g2d_camera_init(zoom, view_x + x * view_scale, view_y + y * view_scale, w * view_scale, h * view_scale, w, h, cx, cy);

        gobj2d.layer = cam_layer;
        gcam.SetActiveRecursively(true);
        gobj2d.SetActiveRecursively(true);
    }

    /// <summary>
    /// Returns 1 when the name equals one of two listed names exactly, including the " (Instance)"
    /// suffix Unity gives to instantiated materials, and 0 otherwise.
    /// </summary>
    public int KasanMaterialChk(string mat_name)
    {
        int z, cnt;
        int flg = 0;
        string[] kasan_str = { "mon08_2 (Instance)", "mon08_g_2 (Instance)" };

        for (z = 0, cnt = kasan_str.Length; z < cnt; z++)
        { if ((kasan_str[z] == mat_name) == true) flg = 1; }

        return flg;
    }

    /// <summary>
    /// Returns a cached material for this combination of table indices and texture, building a
    /// fixed-function shader string from the tables on a cache miss. A nonzero reset_mode drops the
    /// cached entry first and rebuilds it in the same slot.
    /// </summary>
    public Material makeMaterial(int properties_idx, int zwrite_idx, int dblend_idx, int cull_idx, int bind_idx, int combine_idx, int light_idx, int tno, int reset_mode)
    {
        Material material;
        // The key packs one decimal digit per index and then three digits for tno, so indices must
        // stay 0-9 and tno below 1000 to avoid collisions; for example zwrite 1, dblend 2, cull 1,
        // bind 1 and tno 5 give 11210 * 1000 + 5 = 11210005.
        long key = (long)properties_idx
            + (long)(zwrite_idx) * 10
            + (dblend_idx) * 100
            + (cull_idx) * 1000
            + (bind_idx) * 10000
            + (combine_idx) * 100000
            + (long)light_idx * 1000000;

        key = key * 1000 + tno;
        int mat_tbl_idx = -1;
        if (reset_mode != 0)
        {
            if (mtl_dict.ContainsKey(key) == true)
            {
                mat_tbl_idx = mtl_dict[key];
                mtl_tbl[mat_tbl_idx] = null;
                mtl_dict.Remove(key);
            }
        }
        if (mtl_dict.ContainsKey(key) == true)
        {
            int idx = mtl_dict[key];
            material = mtl_tbl[idx];
        }
        else
        {
            string sh_st;
            sh_st = "Shader \"Material\" {";

            // Only textured materials (bind 1) declare _MainTex and get a SetTexture stage.
            if (bind_idx == 1)
            {
                sh_st = sh_st
                + "\tProperties {"
                + "\t\t_MainTex (\"Texture\", 2D) = \"white\" {}\t" + properties_tbl[properties_idx]
                + "\t}"
                ;
            }

            sh_st = sh_st
                    + "\tSubShader {"
                    + "\t\tPass {"
                    + "\t\t" + zwrite_tbl[zwrite_idx]
                    + "\t\t" + blend_tbl[dblend_idx]
                    + "\t\t" + cull_tbl[cull_idx]
                    + "\t\t" + lighting_tbl[light_idx]
                    + "\tZTest Less"
                    + "\tAlphaTest Greater 0"
                    + "\t\t\tBindChannels {"
                    + "\t\t\t\tBind \"Vertex\", vertex"
                    + "\t\t\t\tBind \"Color\", color"
                    + "\t\t\t" + bind_tbl[bind_idx]
                    + "\t\t\t}"
                ;

            if (bind_idx == 1)
            {
                sh_st = sh_st
                    + "\t\t\tSetTexture [_MainTex] {"
                    + "\t\t\t" + combine_tbl[combine_idx]
                    + "\t\t\t}"
                ;
            }

            sh_st = sh_st + "} } }";

            // A new key takes the next free slot; a reset key reuses the slot it held before.
            if (mat_tbl_idx == -1)
            {
                mtl_dict.Add(key, mtl_idx);
                material = mtl_tbl[mtl_idx] = new Material(sh_st);
                mtl_idx++;
            }
            else
            {
                mtl_dict.Add(key, mat_tbl_idx);
                material = mtl_tbl[mat_tbl_idx] = new Material(sh_st);
            }
        }

        // The texture is assigned on every call, so a cache hit also picks up a texture replaced
        // in tex_tbl.
        if (bind_idx == 1)
        {
            material.mainTexture = tex_tbl[tno];
        }

        return material;
    }

    /// <summary>
    /// Marks the object for deletion instead of deleting it right away.
    /// </summary>
    public void deleteGameObjectRec(int no)
    {
        if (GSYS.cobj_data_obj[no] != null)
        {
            cobj_data_del_flg[no] = true;
        }
    }

    /// <summary>
    /// Marks the texture slot for deletion; negative or empty slots are ignored.
    /// </summary>
    public void deleteTexRec(int no)
    {
        if (no >= 0 && tex_tbl[no] != null)
        {
            cobj_tex_del_flg[no] = true;
        }
    }

    /// <summary>
    /// Clears all 200 material slots and restarts slot allocation at 0.
    /// </summary>
    private void deleteMaterial()
    {
        for (int i = 0; i < 200; i++)
        {
            if (mtl_tbl[i] != null)
            {
                mtl_tbl[i] = null;
            }
        }
        mtl_dict.Clear();
        mtl_idx = 0;
    }

    /// <summary>
    /// Turns this frame's queued requests into one mesh on the current layer, with one submesh and
    /// material per run of requests sharing flags and texture. Mode 0 sorts requests before
    /// grouping; any other mode keeps submission order and forces bit 25 on every group. Afterwards
    /// it moves to the next layer if anything was queued.
    /// </summary>
    public void req_flush(int mode)
    {
        int i, j, k;
        int i_prev = 0;

        MeshRenderer mesh_rend = gobj2d.GetComponent<MeshRenderer>();
        MeshFilter mesh_filt = gobj2d.GetComponent<MeshFilter>();
        Mesh mesh = mesh_filt.mesh;

        Vector3[] gve;
        Vector2[] guv;
        Color[] gcol;
        int[][] gtri;
        Material[] gmaterial;

        int gve_idx = 0;
        int gtri_cnt = 0;
        int gtri_idx = 0;
        int mat_idx = -1;
        int mat_tri_idx = 0;
        int mat_vtx_idx = 0;
        int[] sort_buff = new int[1];

        // Glyph positions are brought up to date before the vertices are copied.
        dynamic_font_pos_recalc();

        mesh.Clear();

        // Sort keys put non-alpha requests (bit 25 clear) first, textured ones (bit 24) grouped by
        // texture number, and the request index in the low bits, so equal keys keep submission
        // order.
        if (mode == 0)
        {
            sort_buff = new int[req_cnt];

            for (i = 0; i < req_cnt; i++)
            {
                int idx_work = 0;
                int r_type = (req_flg[i] & KEY_DIR_3);
                int p_type = (req_flg[i] & 0xf0);

                for (j = 0; j < req_vcnt[i]; j++)
                {
                    // Any vertex with alpha other than 1 puts the request in the alpha group.
                    if (req_col[i][j].a != 1.0f)
                    {
                        idx_work |= (1 << 25);
                        break;
                    }
                }
                if (p_type == KEY_DIR_4)
                {
                    idx_work |= (1 << 25);
                }
                if (r_type == 1)
                {
                    idx_work |= (1 << 24);
                    idx_work |= (req_tno[i] << KEY_DIR_0);

                }
                idx_work |= i;
                sort_buff[i] = idx_work;
            }
            System.Array.Sort(sort_buff);
        }

        for (i = 0; i < req_cnt; i++)
        {
            if (mode == 0)
            {
                // The low 12 bits of a key recover the request index; i_prev is the next request
                // in draw order.
                j = sort_buff[i] & 0xfff;
                if (i < (req_cnt - 1))
                {
                    i_prev = sort_buff[i + 1] & 0xfff;
                }
            }
            else
            {
                j = i;
                i_prev = i + 1;
            }

            int r_type = (req_flg[j] & KEY_DIR_3);

            // req_mtl maps each request to the submesh it lands in.
            req_mtl[j] = gtri_idx;

            gve_idx += req_vcnt[j];
            // Each request adds 3 indices for a triangle or 6 for a quad.
            gtri_cnt += (req_vcnt[j] - 2) * 3;

            // A submesh closes at the last request or when the next request's flags or, for
            // textured requests, its texture differ.
            if (i == (req_cnt - 1) || req_flg[j] != req_flg[i_prev] || (r_type == 1 && (req_tno[j] != req_tno[i_prev])))
            {
                mtl_tcnt[gtri_idx] = gtri_cnt;
                mtl_flg[gtri_idx] = req_flg[j];
                mtl_tno[gtri_idx] = req_tno[j];
                if (mode == 0)
                {
                    // Keeps only the group bits from the key; bit 25 later selects the zwrite
                    // index.
                    mtl_s[gtri_idx] = sort_buff[i] & 0x7f000000;
                }
                else
                {
                    mtl_s[gtri_idx] = (1 << 25);
                }
                gtri_idx++;
                gtri_cnt = 0;
            }
        }
        mesh.subMeshCount = gtri_idx;

        gve = new Vector3[gve_idx];
        guv = new Vector2[gve_idx];
        gcol = new Color[gve_idx];
        gtri = new int[gtri_idx][];

        for (i = 0; i < gtri_idx; i++)
        {
            gtri[i] = new int[mtl_tcnt[i]];
        }
        gmaterial = new Material[gtri_idx];

        for (i = 0; i < req_cnt; i++)
        {
            if (mode == 0)
            {
                j = sort_buff[i] & 0xfff;
            }
            else
            {
                j = i;
            }
            int r_type = (req_flg[j] & KEY_DIR_3);
            int p_type = (req_flg[j] & 0xf0);

            // Triangle indices restart at 0 when a new submesh begins, while vertices keep running
            // through one shared array.
            if (mat_idx != req_mtl[j])
            {
                mat_tri_idx = 0;
                mat_idx = req_mtl[j];
            }

            for (k = 0; k < req_vcnt[j]; k++)
            {
                gve[mat_vtx_idx + k] = req_vert[j][k];
            }

            if (r_type == 1)
            {
                for (k = 0; k < req_vcnt[j]; k++)
                {
                    guv[mat_vtx_idx + k] = req_uv[j][k];
                }
            }

            for (k = 0; k < req_vcnt[j]; k++)
            {
                gcol[mat_vtx_idx + k] = req_col[j][k];
            }

            gtri[mat_idx][mat_tri_idx + 0] = (mat_vtx_idx + 0);
            gtri[mat_idx][mat_tri_idx + 1] = (mat_vtx_idx + 1);
            gtri[mat_idx][mat_tri_idx + 2] = (mat_vtx_idx + 2);
            // A quad is split into triangles (0,1,2) and (2,3,0).
            if (req_vcnt[j] == 4)
            {
                gtri[mat_idx][mat_tri_idx + 3] = (mat_vtx_idx + 2);
                gtri[mat_idx][mat_tri_idx + 4] = (mat_vtx_idx + 3);
                gtri[mat_idx][mat_tri_idx + 5] = (mat_vtx_idx + 0);
            }
            mat_vtx_idx += req_vcnt[j];
            mat_tri_idx += (req_vcnt[j] - 2) * 3;
        }

        mesh.vertices = gve;
        mesh.uv = guv;
        mesh.colors = gcol;

        for (i = 0; i < gtri_idx; i++)
        {
            int r_type = (mtl_flg[i] & KEY_DIR_3);
            int p_type = (mtl_flg[i] & 0xf0);
            int bind_idx = p_type >> 4;

            Material material = null;
            mesh.SetTriangles(gtri[i], i);

            int zwrite;

            if ((mtl_s[i] & (1 << 25)) == 0) zwrite = 0; else zwrite = 1;

            if (r_type == 1)
            {
                int cls_idx;

                // Slots 198 and up hold the font atlases, so they get the second combine setting.
                if (mtl_tno[i] < 198)
                {
                    cls_idx = 0;
                }
                else
                {
                    cls_idx = 1;
                }
                material = makeMaterial(0, zwrite, bind_idx, 1, 1, cls_idx, 0, mtl_tno[i], 0);
            }
            else
            {
                material = makeMaterial(0, zwrite, bind_idx, 1, 0, 0, 0, 0, 0);
            }
            gmaterial[i] = material;
        }

        mesh_rend.materials = gmaterial;

        // Advancing cam_layer makes the next g2d_req_init draw onto a fresh camera/mesh pair.
        if (req_cnt > 0 || g3d_req_cnt > 0)
        {
            req_cnt = 0;
            g3d_req_cnt = 0;
            cam_layer++;
        }
    }

    /// <summary>
    /// Loads image bytes from a file into slot no, replacing any texture there; type 0 uses point
    /// filtering and others bilinear. Returns no, or -1 when anything throws.
    /// </summary>
    int makeTexture(int no, string name, int type)
    {
        int ret = -1;

        try
        {
            deleteTexture(no);

            if (type == 0)
            {
                // The 4x4 size is only a placeholder; LoadImage resizes the texture to the image.
                tex_tbl[no] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                tex_tbl[no].filterMode = FilterMode.Point;

            }
            else
            {
                tex_tbl[no] = new Texture2D(4, 4, TextureFormat.ARGB32, false);

                tex_tbl[no].filterMode = FilterMode.Bilinear;
            }

            int file_length;
            tex_tbl[no].LoadImage(sysFile.fread_buff(name, out file_length));

            ret = no;
        }
        catch (System.Exception exc)			//処理の装置に例外がスローされた場合、呼出しスタックの検索が始まる
        {
        }
        return ret;
    }

    /// <summary>
    /// Same as the file overload but decodes bytes already in memory, and also clears the slot's
    /// pending-delete flag.
    /// </summary>
    int makeTexture(int no, byte[] buff, int type)
    {
        int ret = -1;

        try
        {
            deleteTexture(no);

            if (type == 0)
            {
                tex_tbl[no] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                tex_tbl[no].filterMode = FilterMode.Point;
            }
            else
            {
                tex_tbl[no] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                tex_tbl[no].filterMode = FilterMode.Bilinear;
            }

            tex_tbl[no].LoadImage(buff);

            cobj_tex_del_flg[no] = false;

            ret = no;
        }
        catch (System.Exception exc)			//処理の装置に例外がスローされた場合、呼出しスタックの検索が始まる
        {
        }
        return ret;
    }

    /// <summary>
    /// Loads a named texture at most once: a name already recorded in keep_read_tex_name reuses
    /// that slot, otherwise it loads into tex_idx and records the name there. The chosen slot is
    /// then bound to the object's material.
    /// </summary>
    private void makeTexture_png_sub(int obj_idx, int tex_idx, string tex_name, int dblend, int flg, int reset_mode)
    {
        int i;
        int reuse_idx = -1;

        for (i = 0; i < 200; i++)
        {
            if (string.Compare(keep_read_tex_name[i], tex_name) == 0)
            {
                reuse_idx = i;
                break;
            }
        }

        if (reuse_idx == -1)
        {
            makeTexture_png(tex_idx, tex_name, 1);
            keep_read_tex_name[tex_idx] = tex_name;
            reuse_idx = tex_idx;
        }
        GSYS.set_material(obj_idx, reuse_idx, dblend, flg, reset_mode);
    }


    /// <summary>
    /// Loads a texture asset into slot no, preferring a data bundle when get_data_bundle_name finds
    /// one and otherwise using Resources. Returns no, or -1 on any exception.
    /// </summary>
    int makeTexture_png(int no, string name, int type)
    {
        int ret = -1;
        try
        {
            deleteTexture2(no);

            //--------- あったら bundle から持ってくる
            string path = get_data_bundle_name(name);
            if (path != null)
            {
                AssetBundle temp_bundle = AssetBundle.CreateFromFile(path);

                tex_tbl[no] = temp_bundle.Load(name) as Texture2D;
                // Unload(false) frees the bundle but keeps the texture already loaded from it.
                temp_bundle.Unload(false);
            }
            else
            {
                tex_tbl[no] = Resources.Load(name) as Texture2D;
            }

            cobj_tex_del_flg[no] = false;

            ret = no;
        }
        catch (System.Exception exc)			//処理の装置に例外がスローされた場合、呼出しスタックの検索が始まる
        {
        }
        return ret;
    }

    /// <summary>
    /// For textures created at runtime, which are destroyed; deleteTexture2 unloads loaded assets
    /// instead.
    /// </summary>
    public void deleteTexture(int no)
    {
        if (no >= 0 && tex_tbl[no] != null)
        {
            UnityEngine.Object.Destroy(tex_tbl[no]);
            tex_tbl[no] = null;
        }
    }

    public void deleteTexture2(int no)
    {
        if (no >= 0 && tex_tbl[no] != null)
        {
            Resources.UnloadAsset(tex_tbl[no]);
            tex_tbl[no] = null;
        }
    }

    /// <summary>
    /// Empty or negative slots report 0, as in tex_getHeight.
    /// </summary>
    int tex_getWidth(int no)
    {
        if (no >= 0 && tex_tbl[no] != null)
        {
            return tex_tbl[no].width;
        }
        return 0;
    }

    int tex_getHeight(int no)
    {
        if (no >= 0 && tex_tbl[no] != null)
        {
            return tex_tbl[no].height;
        }
        return 0;
    }

    void set_pofs(float ofs)
    {
        pofs = ofs;
    }

    void set_draw_ofs(float ofx, float ofy)
    {
        draw_ofx = ofx;
        draw_ofy = ofy;
    }

    //*******************************************************************************
    //* テクスチャフォントシステム
    //*******************************************************************************
    void tex_font_init()
    {
        dynamic_font_tex_dict = new Dictionary<int, string>();
        font_str_req_dict = new Dictionary<int, FontStrReqPos>();

        tex_font_st = 0;
        tex_font_ed = 0;

        for (int i = 0; i < 2; i++)
        {
            tex_font_res[i] = Resources.Load("font/ume-tgc5_" + i) as Font;

            tex_tbl[198 + i] = (Texture2D)tex_font_res[i].material.mainTexture;
        }

        font_render_flg = 0;

        for (int i = 0; i < 2; i++)
        {
            CharacterInfo ch_info;
            if (tex_font_res[i].GetCharacterInfo('A', out ch_info))
            {
                font_render_flg = 1; break;
            }
        }
    }

    /// <summary>
    /// Draws a string glyph by glyph, taking each from the first font that has it and scaling
    /// against a 24-pixel base (font_size 12 gives 0.5). A missing glyph and the ideographic space
    /// U+3000 both advance a full 24 * scale.
    /// </summary>
    void tex_font_req(string str, float x, float y, Color col)
    {
        int i, j;
        float scale = (font_size / 24f);

        for (i = 0; i < str.Length; i++)
        {
            if (font_render_flg == 0)
            {
                // Asks the dynamic font to add the character to its atlas so GetCharacterInfo can
                // find it.
                tex_font_res[0].RequestCharactersInTexture(str.Substring(i, 1));
            }

            for (j = 0; j < 2; j++)
            {
                CharacterInfo ch_info;
                if (tex_font_res[j].GetCharacterInfo(str[i], out ch_info))
                {
                    draw_dynamic_str_tex(198, x, y, scale, scale, col, 0, ch_info, j);
                    if (str[i] == 0x3000)
                    {
                        x += 24 * scale;
                    }
                    else
                    {
                        x += ch_info.width * scale;
                    }
                    break;
                }
            }
            if (j >= 2) x += 24 * scale;
        }
    }

    /// <summary>
    /// Sums scaled glyph widths and rounds; for example a raw width of 101 at scale 0.5 gives 50.5
    /// + 0.5, returned as 51. Here a missing glyph adds nothing and U+3000 uses its glyph width.
    /// </summary>
    int str_getWidth(string str)
    {
        int i, j;
        float scale = (font_size / 24f);
        float w = 0;

        for (i = 0; i < str.Length; i++)
        {
            if (font_render_flg == 0)
            {
                tex_font_res[0].RequestCharactersInTexture(str.Substring(i, 1));
            }

            for (j = 0; j < 2; j++)
            {
                CharacterInfo ch_info;
                if (tex_font_res[j].GetCharacterInfo(str[i], out ch_info))
                {
                    w += ch_info.width;
                    break;
                }
            }
        }
        return (int)(w * scale + 0.5f);

    }

    /// <summary>
    /// The line height is 24 scaled to font_size and rounded, so font_size 18 gives 18.
    /// </summary>
    int str_getHeight()
    {
        float scale = (font_size / 24f);

        return (int)(24 * scale + 0.5f);
    }

    /// <summary>
    /// Uses req_cnt as the z of all four vertices, so later requests sit nearer the camera and,
    /// with ZTest Less, draw over earlier ones.
    /// </summary>
    void set_vert(Vector3[] vert, float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
    {
        vert[0] = new Vector3(x0 + draw_ofx, y0 + draw_ofy, req_cnt);
        vert[1] = new Vector3(x1 + draw_ofx, y1 + draw_ofy, req_cnt);
        vert[2] = new Vector3(x2 + draw_ofx, y2 + draw_ofy, req_cnt);
        vert[3] = new Vector3(x3 + draw_ofx, y3 + draw_ofy, req_cnt);
    }
}
