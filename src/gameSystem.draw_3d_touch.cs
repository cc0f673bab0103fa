/*
 * Provides the 3D, input and per-frame helpers for gameSystem. The 3D helpers tint renderers, set
 * legacy animation time from frame counters, and move objects held in GSYS.cobj_data_obj. The
 * camera helpers position the camera, apply shake and fit the 960x640 layout with a viewport rect.
 * onTouchEvent reads up to three touches, maps them into logical coordinates and pointer slots,
 * and reports down, move and up through onTouchEventSub into a ring buffer. In that flow old_mv_x
 * holds -1 for a slot that is not held. game_exec runs once per frame: input first, then sound,
 * keys, the purchase-plugin state machine, painting and startup game modes.
 */
using UnityEngine;
using System;

//-------------------------------------------------
public partial class gameSystem
{
	//-------------------------------------------------
	private void g3d_col_set_sub (GameObject obj, Color col)
	{
		// Every Renderer on obj and its children gets every material's colour set to col; a null
		// obj does nothing.
		int idx;
		int mat_num;
        int obj_num;
        Renderer[] rndr;

        if (obj != null) {
            rndr = obj.GetComponentsInChildren<Renderer>();
            obj_num = rndr.Length;
            for (idx = 0; idx < obj_num; idx++) {
                mat_num = rndr[idx].materials.Length;
                for (int j = 0; j < mat_num; ++j) {
                    rndr[idx].materials[j].color = col;
                }
            }
        }
	}

	//-------------------------------------------------
	private void g3d_animation (GameObject gobj, float time, bool loop)
	{
		// ループの処理がうまくいかないので姑息な手
		if(gobj!=null){
			// Looping wraps the time by the default clip's length, e.g. time 5.0 on a 2.0 s clip
			// becomes 1.0; without loop the time is passed unchanged, even past the end.
			if (loop == true) {
	        	time %= gobj.animation[gobj.animation.clip.name].length;
	        }
			gobj.animation[gobj.animation.clip.name].time = time;
		}
	}

	//-------------------------------------------------
	private void M_animate2 (int cobj_num)
	{
		// The frame is start plus elapsed; when the stop flag is non-zero and that reaches the end
		// frame it is held there, e.g. st 10, tim 25, ed 30 gives 35, clamped to 30.
		int now_frame = cobj_ani_tim [cobj_num] + cobj_ani_st [cobj_num];
		
		if (cobj_ani_st [cobj_num] + cobj_ani_tim [cobj_num] >= cobj_ani_ed [cobj_num] && cobj_ani_stop[cobj_num] != 0) {
			now_frame = cobj_ani_ed [cobj_num];
		}
        M_animate2_sub(cobj_num, now_frame, cobj_ani_loop_flg[cobj_num]);
	}

	//-------------------------------------------------
	private void M_animate2_sub (int cobj_num, int time, bool loop)
	{
		// Frames are converted to seconds at 30 per second, so frame 45 becomes 1.5 s.
		float t = time / 30.0f;
		if (GSYS.cobj_data_obj [cobj_num] != null) {
			g3d_animation (GSYS.cobj_data_obj [cobj_num], t, loop);
		}
	}

    // d3->b3dview.cpp	void draw3d_start(int x,int y,int w,int h)
    //-------------------------------------------------
    private void draw3d_start_sub(int x, int y, int w, int h, float c_near, float c_far)
    {
        // Pending requests are flushed before switching to 3D request mode; draw3d_end does the
        // same before returning to 2D, so the two calls bracket 3D drawing.
        req_flush(1);
        g3d_req_init(x, y, w, h, c_near, c_far);
    }
    
    //-------------------------------------------------
    private void draw3d_start(int x, int y, int w, int h)
    {
        // Default clip planes are 0.1 near and 1000 far.
        draw3d_start_sub(x, y, w, h, 0.1f, 1000.0f);
    }

    //-------------------------------------------------
    private void draw3d_end()
    {
        req_flush(1);
        g2d_req_init(1.0f);
    }
	//-------------------------------------------------
	private void draw3d_camera(Matrix4x4 mat)
	{
		// Once worldToCameraMatrix is assigned, Unity uses it instead of the camera transform
		// until it is reset.
		gcam.camera.worldToCameraMatrix = mat;
	}

	//-------------------------------------------------
	private UnityEngine.Vector3 draw3d_camera_pos_get()
	{
		return gcam.camera.transform.position;
	}
	
	//-------------------------------------------------
	private UnityEngine.Quaternion draw3d_camera_rot_get()
	{
		return gcam.camera.transform.rotation;
	}

	//-------------------------------------------------
	private Vector3 shake_cam_chk(Vector3 cam_vec)
	{
		if (cam_shake_flg == true) {
			// The division binds before the mask, giving an 8-frame cycle: frames 0-1 raise y by
			// 0.1, 4-5 move x +0.2 and y -0.1, and 2-3 and 6-7 leave the vector as is. The counter
			// only advances while shaking.
			int s_no= cam_shake_time / 2 & 3;
			if(s_no == 0)		cam_vec.y += 0.1f;
			else if(s_no == 2)	{
				cam_vec.x += 0.2f;
				cam_vec.y -= 0.1f;
			}
			++cam_shake_time;
		}
		return cam_vec;
	}

	//-------------------------------------------------
	private void cam_aspect_chk()
	{
		// ax is the target height/width ratio (640/960 gives about 0.667); the rect is set to full
		// screen first so pixel sizes describe the whole display.
		float ax = (float)screen_height / screen_width;
        gcam.camera.rect = new Rect(0, 0, 1, 1);
        float tmp = gcam.camera.pixelHeight / gcam.camera.pixelWidth;
		float v;
		// A display wider than the target narrows the viewport to a centred column. For example,
		// 1136x640 gives tmp about 0.563, v about 0.845 and an x offset about 0.077. Otherwise a
		// centred band of height v is used.
		if (ax > tmp) {
			v = tmp / ax;
			gcam.camera.rect = new Rect ((1 - v) * 0.5f, 0, v, 1);
		} else {
			v = ax / tmp;
			gcam.camera.rect = new Rect (0, (1 - v) * 0.5f, 1, v);
		}
	}

	//-------------------------------------------------
	private void draw3d_camera2(Vector3 cam, Quaternion rot, Vector3 up, float fov)
	{
		// Position goes through the shake offset, and the viewport rect is recomputed on each
		// call.
		gcam.transform.position = shake_cam_chk (cam);
		gcam.transform.up = up;
		gcam.transform.rotation = rot;
		gcam.camera.fieldOfView = fov;

		cam_aspect_chk ();
	}

	//-------------------------------------------------
	private void draw3d_camera(Vector3 cam, Vector3 look, Vector3 up)
	{
        // Position is set before LookAt so the aim is taken from the new position.
        gcam.transform.position = cam;
        gcam.transform.up = up;
        gcam.transform.LookAt(look);
	}

	//-------------------------------------------------
	private void M_postTranslate2(int cobj_num, float x, float y, float z)
	{
		// Sets an absolute world position; an empty slot is ignored.
		if(GSYS.cobj_data_obj[cobj_num] != null){
            GSYS.cobj_data_obj[cobj_num].transform.position = new Vector3(x, y, z);
        }
	}

	//-------------------------------------------------
	private void M_postRotate2 (int cobj_num, float x, float y, float z)
	{
		// Transform.Rotate adds these Euler degrees to the current rotation in local space, unlike
		// M_postRotate, which replaces the rotation.
		Vector3	rot = new Vector3(x, y, z);
		if(GSYS.cobj_data_obj[cobj_num] != null){
			GSYS.cobj_data_obj[cobj_num].transform.Rotate(rot);
		}
	}

	//-------------------------------------------------
	private void M_postRotate(int cobj_num, float x, float y, float z)
	{
        Vector3 rot = new Vector3(x, y, z);
        if (GSYS.cobj_data_obj[cobj_num] != null){
            // Replaces the world rotation with these Euler angles.
            GSYS.cobj_data_obj[cobj_num].transform.rotation = Quaternion.Euler(rot);
        }
	}

	//-------------------------------------------------
	private void M_postScale(int cobj_num, float x, float y, float z)
	{
		Vector3	scl = new Vector3(x, y, z);
		if (GSYS.cobj_data_obj[cobj_num] != null){
			// Sets local scale outright; an empty slot is ignored.
			GSYS.cobj_data_obj[cobj_num].transform.localScale = scl;
		}
	}

	//--------------------------------------------
	private void keep_read_tex_name_reset()
	{
		// Clears all 200 cache entries so later set_material_sub calls reload their textures.
		for (int i = 0; i < 200; ++i) {
			keep_read_tex_name [i] = string.Empty;
		}
	}

	//--------------------------------------------
	private void set_material_sub(int obj_idx, int tex_idx, string tex_name, int dblend, int flg, int reset_mode)
	{
		int i;
		int t_idx= -1;

		// Linear search for a slot already holding this texture name; on a hit that slot is used
		// even if it differs from tex_idx, e.g. name cached in slot 5 with tex_idx 12 uses 5.
		for (i = 0; i < 200; ++i) {
			if (string.Compare (keep_read_tex_name [i], tex_name) == 0) {
				t_idx = i;
				break;
			}
		}

		// On a miss the texture is loaded into tex_idx and its name recorded there, replacing
		// whatever name that slot held.
		if (t_idx == -1) {
			makeTexture (tex_idx, tex_name, 1);
			keep_read_tex_name [tex_idx] = tex_name;
			t_idx = tex_idx;
		}
		GSYS.set_material (obj_idx, t_idx, dblend, flg, reset_mode);
	}

	//-------------------------------------------------
	private int hard_shadow_chk()
	{
		string device_name;
		// Starts at 1 and drops to 0 when any listed OS, GPU or model string matches; model_name
		// is filled during game_exec's mode 0 step.
		int	ret= 1;

		device_name = SystemInfo.operatingSystem;	//OSバージョン情報
		if (device_name.Contains ("OS 2")) {	//2.x以前は落ちる事があった為
			ret = 0;
		}
		device_name = SystemInfo.graphicsDeviceName;
		if (device_name.Contains ("Tegra")) {	//nvidia200
			ret = 0;
		}
		if (device_name.Contains ("Adreno (TM) 205")) {	//SO-03A
			ret = 0;
		}
		if (device_name.Contains ("PowerVR")) {	//IS06
			ret = 0;
		}
		if (model_name.Contains ("SHL22")) {	//AQUOS SHL22
			ret = 0;
		}
		return ret;
	}

	//-------------------------------------------------
	public void onTouchEvent()
	{
		int		view_x;
		int		view_y;
		int idx, i;
		int		authority = 0;
		int		draw_idx;
		int up, uv;
		
		// Positions are cleared each frame, so a slot with no contact this frame reads -1.
		touch_pos_clr();
		
		flick_end_flg = 0;
		// Only one of back key, menu key or external key polling runs per frame.
		if (Input.GetKeyDown((KeyCode)KEY_DIR_15)) {
			onKeyEventBack(0);
		} else if (Input.GetKeyDown(KeyCode.Menu)) {
			onKeyEventMenu();
		} else {
			icade_key_event_chk();
		}
		
		view_x = view_y = 0;
		if (authority == 0) {
			int	touch_num;
			touch_num = Input.touchCount;
			// At most three touches are processed, matching the three pointer slots.
			if(touch_num > 3)	touch_num = 3;
			for(int i2 = 0;i2 < Input.touchCount;i2++) {
				if(i2 >= 3)	break;
				Touch		touch;
				
				touch = Input.GetTouch(i2);
				idx = i2;
				
				view_x = (int)touch.position.x;
				view_y = (int)touch.position.y;
				
				// Y is flipped so the origin is top-left. With screen_rotate both axes are
				// mirrored, then the view offset is removed and the result scaled. For example, x
				// 480 with offset 80 and scale 2 gives 200.
				view_y = (int)(camera.pixelHeight - view_y);
				if (screen_rotate != 0) {
					view_x = (int)(camera.pixelWidth - view_x);
					view_y = (int)(camera.pixelHeight - view_y);
				}
				key_newx [i2] = (int)((view_x - this.view_x) / view_scale);
				key_newy [i2] = (int)((view_y - this.view_y) / view_scale);
				
				//------------------------------------
				up = 0;
				// These two values go to getPointerId, 80 for moving touches and KEY_DIR_14
				// otherwise.
				uv = 80;
                if (touch.phase != TouchPhase.Moved) {
					up = KEY_DIR_14;
					uv = KEY_DIR_14;
				}
				// In this mode the fingerId is the slot. Ids of 3 or more are looked up through
				// getPointerId with the parameters multiplied by 1 and then 2. If neither try
				// finds a slot, slot 2 is used.
				if (gameLibWork.sys_save [KEY_DIR_6] == 0) {
					key_newidx [i2] = touch.fingerId;
					if (key_newidx [i2] >= 3) {
						int chk_n = 1;
						key_newidx[i2] = -1;
						while (key_newidx [i2] == -1 && chk_n < 3) {
							key_newidx [i2] = getPointerId (key_newx [i2], key_newy [i2], up * chk_n, uv * chk_n);
							++chk_n;
						}
					}
					if(key_newidx [i2] == -1) {
						key_newidx [i2] = 2;
					}
				}else {
					// In the other mode every touch's slot comes from getPointerId.
					key_newidx [i2] = getPointerId (key_newx [i2], key_newy [i2], up, uv);
				}
			}
			
			for(i = 0;i < touch_num;i ++) {
				Touch touch;
				
				draw_idx = i;
				touch = Input.GetTouch(i);
				
				switch(touch.phase) {
				case TouchPhase.Began:
				case TouchPhase.Stationary:
					int	j;
					// key_flgp marks which of this frame's touches have a slot; each marked slot
					// not already held gets a down event.
					for(j = 0;j < 3;j ++) {
						key_flgp [j] = 0;
					}
					for(j = 0;j < touch_num;j ++) {
						view_x = key_newx [j];
						view_y = key_newy [j];
						idx = key_newidx [j];
						if(idx != -1) {
							key_flgp [j] = 1;
						}
					}
					// The count is -1 after init and is raised to 0 before counting downs.
					if(sys_key_old_cnt < 0) {
						sys_key_old_cnt = 0;
					}
                    for (j = 0; j < 3; j++)
                    {
						if(key_flgp [j] != 0) {
							if(old_mv_x [key_newidx[j]] == -1) {
								onTouchEventSub(key_newidx[j], key_newx [j], key_newy [j], 0);
								++sys_key_old_cnt;
							}
						}
					}
					// Only the first two touches update the stored touch positions, and only Began
					// also records a first position.
					if(i < 2) {
						if (gameLibWork.sys_save [KEY_DIR_MENU] != 0) {
							Glb.Wk.touch_particle.make_particle(view_x, view_y);
						}
						set_touch_pos(key_newidx[i], key_newx[i], key_newy[i]);
						if (touch.phase == TouchPhase.Began) {
							set_first_touch_pos(key_newidx[i], key_newx[i], key_newy[i]);
						}
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					// If held downs cover every current touch, flags are inverted so that entries
					// without a slot are marked. The ending touch is then marked and up events go
					// to each marked held slot, with touch_num decremented per release. Otherwise
					// only the ending touch's slot is released.
					int tt_num = touch_num;
					if(sys_key_old_cnt >= touch_num) {
						int j2;
						for(j2 = 0;j2 < 3;j2 ++) {
							key_flgp [j2] = 1;
						}
						for(j2 = 0;j2 < touch_num;j2 ++) {
							view_x = key_newx [j2];
							view_y = key_newy [j2];
							idx = key_newidx [j2];
                            if (idx != -1)
                            {
								key_flgp [j2] = 0;
							}
						}
						if(key_newidx[i] != -1) {
							key_flgp [i] = 1;
						}
						for(j2 = 0;j2 < 3;j2 ++) {
                            if (key_flgp[j2] != 0 && key_newidx[j2] != -1 && old_mv_x[key_newidx[j2]] != -1)
                            {
								onTouchEventSub(key_newidx[j2], old_mv_x [key_newidx[j2]], old_mv_y [key_newidx[j2]], 1);	// EVENT TOUCH UP
								--touch_num;
							}
						}
					}else {
						idx = key_newidx[i];
						if(idx != -1) {
							if(old_mv_x [idx] != -1) {
								onTouchEventSub(idx, old_mv_x [idx], old_mv_y [idx], 1);	// EVENT TOUCH UP
							}
						}
					}
					set_last_touch_pos(key_newidx[i], key_newx[i], key_newy[i]);
					// The remaining held count is kept for the next frame and touch_num restored
					// for the move pass below.
					sys_key_old_cnt = touch_num;
					touch_num = tt_num;
                    break;
                default:
                    break;
				}
				
				// Moved clears draw_idx so the move pass covers every touch; otherwise the touch
				// handled above is skipped.
				if(touch.phase == TouchPhase.Moved) {
					draw_idx = -1;
				}
				
				int i3 = 0;
				// Held slots get a move event when their position changed or the phase is Moved;
				// onTouchEventSub still drops moves under 3 units.
				while (i3 < touch_num) {
                    if (key_newidx [i3] == -1) {
                        ++i3;
                        continue;
                    }
					view_x = key_newx [i3];
					view_y = key_newy [i3];
					idx = key_newidx [i3];
					if(i3 != draw_idx) {
						if(old_mv_x [idx] != -1) {
							if(old_mv_x [idx] != view_x || old_mv_y [idx] != view_y || touch.phase == TouchPhase.Moved) {
								onTouchEventSub(idx, view_x, view_y, 2);	// EVENT TOUCH MOVE or NOMOVE
								if(i3 < 2) {
									if (gameLibWork.sys_save [KEY_DIR_MENU] != 0) {
										Glb.Wk.touch_particle.make_particle(view_x, view_y);
									}
									set_touch_pos(key_newidx[i3], key_newx[i3], key_newy[i3]);
								}
							}
						}
					}
                    ++i3;
                }
			}
			//-----------------------------------------------------
			if(Input.touchCount >= 2) {	//PINCH
				Touch t0 = Input.GetTouch(0);
				Touch t1 = Input.GetTouch(1);
				// 9999 marks no baseline distance yet.
				pinch_dist = Vector2.Distance(t0.position, t1.position);
				if(pinch_old_dist != 9999.0f) {
					float r;
					r = pinch_dist - pinch_old_dist;
					// Before a pinch starts the baseline stays fixed, so drift accumulates. For
					// example, 200 to 260 gives r 60 > 50: pinch starts, positions are cleared and
					// the baseline moves to 260.
					if(pinch_flg == 0) {
						if(r < 0.0f)	r *= -1.0f;
						if(r > 50.0f) {
							pinch_flg = 1;
							touch_pos_clr();
						}
					}else {
						// Once pinching, each frame's change sets the state: above +3 is 3, below
						// -3 is 2, otherwise 1. For example, 260 to 265 gives 3.
						if(r > 3.0f) {
							pinch_flg = 3;
						}else if(r < -3.0f) {
							pinch_flg = 2;
						}else {
							pinch_flg = 1;
						}
					}
				}
				if(pinch_flg != 0 || pinch_old_dist == 9999.0f) {
					pinch_old_dist = pinch_dist;
				}
			}else {
				// With fewer than two touches the pinch state and baseline reset, and positions
				// are cleared if a pinch was active.
				if(pinch_flg != 0) {
					touch_pos_clr();
				}
				pinch_flg = 0;
				pinch_old_dist = 9999.0f;
			}
		}else {
		bool isM0 = Input.GetMouseButtonDown(0); 
		bool isM1 = Input.GetMouseButtonUp(0); 
		bool isM2 = Input.GetMouseButton(0);
		if (isM0 || isM1 || isM2) {
				int		cc;
				int		k;
				int		j;
				int		hyou;
				int		high_number;
				int		tt_num;
					draw_idx = cc = 0;
					j = 1;
					hyou = 0;
					high_number = 80;
						if(!isM2) {
							hyou = KEY_DIR_14;
							high_number = KEY_DIR_14;
						}
					view_x = (int)Input.mousePosition.x;
					view_y = (int)Input.mousePosition.y;
					view_y = (int)(camera.pixelHeight - view_y);
					if (screen_rotate != 0) {
						view_x = (int)(camera.pixelWidth - view_x);
						view_y = (int)(camera.pixelHeight - view_y);
					}
					key_newx [cc] = (int)((view_x - this.view_x) / view_scale);
					key_newy [cc] = (int)((view_y - this.view_y) / view_scale);
					if (gameLibWork.sys_save [KEY_DIR_6] == 0) {
						key_newidx [cc] = 0;
						if (key_newidx [cc] >= 3) {
							key_newidx [cc] = getPointerId (key_newx [cc], key_newy [cc], hyou, high_number);
						}
					}else {
						key_newidx [cc] = getPointerId (key_newx [cc], key_newy [cc], hyou, high_number);
					}
				if(isM0 || isM2) {
					i = 0;
					while(i < 3) {
						key_flgp [i] = 0;
						i++;
					}
					k = 0;
						while (k < j) {
							view_x = key_newx [k];
							view_y = key_newy [k];
							cc = key_newidx [k];
							if (cc != -1) {
								key_flgp [cc] = 1;
							}
							k++;
						}
					if(sys_key_old_cnt < 0) {
						sys_key_old_cnt = 0;
					}
					i = 0;
					while(i < 3){
						if(key_flgp[i] != 0) {
							if(old_mv_x[i] == -1) {
								onTouchEventSub(i, key_newx[i], key_newy[i], 0);
								++sys_key_old_cnt;
							}
						}
	                    i++;
					}
					if (gameLibWork.sys_save [KEY_DIR_MENU] != 0) {
						Glb.Wk.touch_particle.make_particle(view_x, view_y);
					}
					set_touch_pos(key_newidx[0], key_newx[0], key_newy[0]);
					if (isM0) {
						set_first_touch_pos (key_newidx [0], key_newx [0], key_newy [0]);
					}
				}else if(isM1) {
					tt_num = j;
					if(sys_key_old_cnt >= j) {
						i = 0;
						while(i < 3){
							key_flgp[i] = 1;
							i++;
						}
						k = 0;
						while(k < j){
			                view_x = key_newx[k];
			                view_y = key_newy[k];
					        cc = key_newidx[k];
					        if(cc != -1) {
								key_flgp[cc] = 0;
							}
			                k++;
						}
						if(key_newidx[draw_idx] != -1) {
							key_flgp[key_newidx[draw_idx]] = 1;
						}
						i = 0;
						while(i < 3){
                            if (key_flgp[i] != 0 && old_mv_x[i] != -1)
                            {
                                onTouchEventSub(i, old_mv_x[i], old_mv_y[i], 1);	// EVENT TOUCH UP
                                --j;
                            }
							i ++;
                        }
					}else {
						cc = key_newidx[draw_idx];
						if(cc != -1 && old_mv_x[cc] != -1) {
							onTouchEventSub(cc, old_mv_x[cc], old_mv_y[cc], 1);	// EVENT TOUCH UP
						}
					}
					set_last_touch_pos(key_newidx[0], key_newx[0], key_newy[0]);
					sys_key_old_cnt = j;
					j = tt_num;
				}					
				if(Input.GetMouseButton(0)){
					draw_idx = -1;
				}
				i = 0;
				while (i < j) {
					if (key_newidx [i] != -1) {
						view_x = key_newx [i];
						view_y = key_newy [i];
						cc = key_newidx [i];
						if(i != draw_idx) {
							if(old_mv_x [cc] != -1) {
								if(old_mv_x [cc] != view_x || old_mv_y [cc] != view_y) {
									onTouchEventSub(cc, view_x, view_y, 2);	// EVENT TOUCH MOVE or NOMOVE
								}
							}
						}
						if(i == 0) {
							if (gameLibWork.sys_save [KEY_DIR_MENU] != 0) {
								Glb.Wk.touch_particle.make_particle(view_x, view_y);
							}
							set_touch_pos(key_newidx[i], key_newx[i], key_newy[i]);
						}
					}
	                ++i;
	            }
			}
		}
	}
	//---------------------------------------------
	public void onTouchEventSub(int idx, int x, int y, int ev)
	{
		// A move under 3 units in both axes is dropped without updating the stored position. Slow
		// drags therefore accumulate until one step reaches 3, e.g. from (100,100), (102,101) is
		// dropped and (103,100) passes.
		if(ev == 2) {
			int		def;
			int		def_y;
			
			def = old_mv_x [idx] - x;
			def_y = old_mv_y [idx] - y;
			
			if(def < 0)		def *= -1;
			if(def_y < 0)		def_y *= -1;
			
			if(def < 3 && def_y < 3) {	//エミュレータでバグるので回避
				return;
			}
		}
		// old_mv holds logical coordinates for the next comparison; old_mv2 receives the
		// canvas-space values computed below.
		old_mv_x [idx] = x;
		old_mv_y [idx] = y;
		
		if (canvas_rotate == 180f) {
			// The rotated offset is computed once and cached, with -9999 marking it unset; the
			// point is then mirrored inside the touch screen area.
			if (calac_key_x == -9999) {
				calac_key_x = sys_width - (touch_offwidth + touch_screen_width);
				calac_key_y = sys_height - (touch_offheight + touch_screen_height);
			}
			
			x -= (int)calac_key_x;
			y -= (int)calac_key_y;
			x = (int)touch_screen_width - x;
			y = (int)touch_screen_height - y;
		}else {
			x -= (int)touch_offwidth;
			y -= (int)touch_offheight;
		}
		// Both paths end with division by canvas_scale.
		x = (int)((int)x / canvas_scale);
		y = (int)((int)y / canvas_scale);
		old_mv_x2 [idx]= x;
		old_mv_y2 [idx] = y;
		
		// bp is the write slot of the current bank's ring buffer, and the counter wraps at
		// SYS_TOUCH_MAX. The stored codes differ from ev: down writes 0, move writes 1 and up
		// writes 2. An unknown ev still advances the slot.
		int bp = (int)sys_touch_on_cnt [sys_touch_swap];
		sys_touch_on_cnt [sys_touch_swap] = (int)((sys_touch_on_cnt [sys_touch_swap] + 1) % (int)SYS_TOUCH_MAX);
		switch(ev) {
		case 0:
			shared_data.touch_sensor_flg = 1;
			sys_touch_on_buff [sys_touch_swap, bp, 0] = 0;
			sys_touch_on_buff [sys_touch_swap, bp, 1] = x;
			sys_touch_on_buff [sys_touch_swap, bp, 2] = y;
			break;
		case 1:
			sys_touch_on_buff [sys_touch_swap, bp, 0] = 2;
			sys_touch_on_buff [sys_touch_swap, bp, 1] = x;
			sys_touch_on_buff [sys_touch_swap, bp, 2] = y;
			// Release sets the slot to -1 so the next contact is reported as a fresh down.
			old_mv_x [idx] = -1;
			old_mv_y [idx] = -1;
			old_mv_x2 [idx] = -1;
			old_mv_y2 [idx] = -1;
			break;
		case 2:
			sys_touch_on_buff [sys_touch_swap, bp, 0] = 1;
			sys_touch_on_buff [sys_touch_swap, bp, 1] = x;
			sys_touch_on_buff [sys_touch_swap, bp, 2] = y;
			break;
        default:
            break;
		}
	}

	//-------------------------------------------------
	public void set_touch_pos(int idx, int x, int y)
	{
		// Positions are clamped to 0..disp_width and 0..disp_height, e.g. x -5 becomes 0, so -1
		// only appears through touch_pos_clr.
		touch_pos_x[idx] = x;
		touch_pos_y[idx] = y;
		
		if(touch_pos_x[idx] < 0)	touch_pos_x[idx] = 0;
		else if(touch_pos_x[idx] > disp_width)	touch_pos_x[idx] = disp_width;
		if(touch_pos_y[idx] < 0)	touch_pos_y[idx] = 0;
		else if(touch_pos_y[idx] > disp_height)	touch_pos_y[idx] = disp_height;
	}
	
	//-------------------------------------------------
	public void set_last_touch_pos(int idx, int x, int y)
	{
		last_touch_pos_x[idx] = x;
		last_touch_pos_y[idx] = y;
		
		if(last_touch_pos_x[idx] < 0)	last_touch_pos_x[idx] = 0;
		else if(last_touch_pos_x[idx] > disp_width)	last_touch_pos_x[idx] = disp_width;
		if(last_touch_pos_y[idx] < 0)	last_touch_pos_y[idx] = 0;
		else if(last_touch_pos_y[idx] > disp_height)	last_touch_pos_y[idx] = disp_height;
	}
	
	//-------------------------------------------------
	public void set_first_touch_pos(int idx, int x, int y)
	{
		first_touch_pos_x[idx] = x;
		first_touch_pos_y[idx] = y;
		
		if(first_touch_pos_x[idx] < 0)	first_touch_pos_x[idx] = 0;
		else if(first_touch_pos_x[idx] > disp_width)	first_touch_pos_x[idx] = disp_width;
		if(first_touch_pos_y[idx] < 0)	first_touch_pos_y[idx] = 0;
		else if(first_touch_pos_y[idx] > disp_height)	first_touch_pos_y[idx] = disp_height;
	}

	//-------------------------------------------------
	public void touch_pos_clr()
	{
		// -1 in all three slots marks no position for current, last and first touch.
		for (int i = 0; i < 3; ++i) {
			touch_pos_x[i] = -1;
			touch_pos_y[i] = -1;
			last_touch_pos_x[i] = -1;
			last_touch_pos_y[i] = -1;
			first_touch_pos_x[i] = -1;
			first_touch_pos_y[i] = -1;
		}
	}

	//---------------------------------------------
	public void game_exec() {
		int		ret4;

		ret4 = 0;

		// Input is skipped while not_flip_cnt_ctrl has set not_render_flg.
		if (not_render_flg == 0) {
			onTouchEvent();
			double_touch_ctrl();	//あんま良くない
		}
		Slb.SndDrv.snd_drv_ctrl();
		sys_touch_ctrl();
		key_ctrl();
		icade_key_ctrl();
		sys_key_req(-2, -1, -1, -1, -1, 0, 0);
		drag_area_reset();
		// State 8 waits for the purchase dialog, returning early and skipping the rest of the
		// frame while it reports a value other than -1. Once done, points are added, the plugin is
		// ended and the state goes to 0. While a pause is pending, the screen is filled and the
		// frame ends.
		if (kakin_req_flg == 8) {
			if (GSYS.next_pause_wait == 0 && GSYS.next_pause_on == 0) {	//1ct.早くやってると何も表示されないから
				if (Binding.priritec_point_dialog() != -1) {
					return;
				}
				kakin_point_set(gameLibWork, Binding.user_priritec_point_add_get());
				Binding.priritec_plugin_end();
				kakin_req_flg = 0;
			}else {
				fillRectRGB(0, 0, screen_width, screen_height, -16777216, -1, 1);
				return;
			}
		}
		// Painting happens only with no purchase request or once an answer or cancel is flagged.
		// States 6 and 7 start a buy or a check and move to 8, and any other state ends the
		// plugin.
		if (kakin_req_flg == 0 || kakin_ans_flg != 0 || kakin_cancel_flg != 0) {
			paint(gameLibWork);
		}else if (kakin_req_flg == 6) {
			kakin_req_flg = 8;
			Binding.priritec_plugin_init();
			Binding.priritec_point_buy();
		}else if (kakin_req_flg == 7) {
			kakin_req_flg = 8;
			Binding.priritec_plugin_init();
			Binding.priritec_point_chk();
		}else if (kakin_req_flg != 0) {
			Binding.priritec_plugin_end();
			kakin_req_flg = 0;
		}
		vib_ctrl();
		jingle_play_chk();
		// Startup runs 0 to 1 to 3 to 4. Mode 3 sets not_flip_cnt to 2, and from mode 4 on the
		// default branch runs every frame.
		switch (gameWork.gameMode) {
		case 0:
			shared_data.sys_window_flg = KEY_DIR_20;
			shared_data.syswindow_key_on_wait = 0;
			shared_data.crack_flg = crack_chk ();
			model_name = Binding.model_name_get ();
			xplay_ctrl_init ();
			notify_ctrl_init ();
			gameWork.gameMode = 1;
			break;
		case 1:
		case 2:
			gameWork.gameMode = 3;
			break;
		case 3:
			gameLibWork.not_flip_cnt = 2;
			gameWork.gameMode = 4;
			break;
		default:
			ret4 = 0;
			int	x, y;
			int	f, g, h, s;
			
			xplay_ctrl ();

			// システムキーの表示と押下、メニューキーの押下判定
			if (shared_data.key_spr_not_draw == 0) {
				// While any of these window bits is set, the key wait counter is cleared.
				if((shared_data.sys_window_flg & 545) != 0) {
					shared_data.syswindow_key_on_wait = 0;
				}
				if (gameLibWork.heal_auto_pha == 0 && (shared_data.syswindow_key_on_wait > 0 || ((shared_data.sys_window_flg & 257) == 0 && (((shared_data.sys_window_flg & KEY_DIR_20) == 0 && 
												shared_data.precious_menu_flg == 0 && shared_data.result_menu_flg == 0 && (shared_data.sys_window_flg & KEY_DIR_4) != 0) || (shared_data.sys_window_flg & KEY_DIR_ASTER) == 0)))) {
					if ((g = select_btn_typ_get (gameLibWork)) != 0) {
						s = 100;
						// f and g place the select key. Its size is the image size plus
						// KEY_DIR_28, scaled by s percent, so 100 leaves it unchanged.
						f = 756 + disp_size_ofs;								// 右下からの距離
						g = 448 + screen_ofy;									// 下からの距離
						sys_key_req (10, f, g, (int)((get_sys_image_size(0, 0) + KEY_DIR_28) * s / 100), (int)((get_sys_image_size (0, 1) + KEY_DIR_28) * s / 100), 1, 2);
					}
					if(gameLibWork.sys_save[KEY_DIR_16] != 0 && gameLibWork.sys_save[KEY_DIR_19] == 0) {
						if ((shared_data.sys_window_flg & KEY_DIR_4) != 0 && shared_data.syswindow_key_on_wait < KEY_DIR_1) {
							shared_data.syswindow_key_on_wait = KEY_DIR_1;
						}
						if ((gameLibWork.joy & DEF_KEY_MOVE) == 0) {
							shared_data.key_deg = -1;
						}
						f = 14 + shared_data.key_disp_ofs [0].ofsX - disp_size_ofs;
						g = 370 + shared_data.key_disp_ofs [0].ofsY + screen_ofy;
						h = 60;		// OKボタン拡大サイズ
						x = (int)get_sys_image_size(2, 0);
						y = (int)get_sys_image_size(2, 1);
							// In mode 2 the move key's image size is scaled by KEY_ALL_WORK_IDX
							// percent; h then widens the hit box by 60, centred by shifting h/2.
							if (gameLibWork.sys_save[KEY_DIR_16] == 2) {
								x = (int)((x * KEY_ALL_WORK_IDX) / 100);
								y = (int)((y * KEY_ALL_WORK_IDX) / 100);
							}
						// ret4 set to 1 keeps key_deg from being reset to -1 after the switch.
						ret4 = 1;
						sys_key_req_num_tag (0, 6);
						sys_key_req (KEY_DIR_MOVE, f - h/2, g - h/2, x + h, y + h, 1, 3);
						if (gameLibWork.menu_return[0] == 0) {
							shared_data.menuKeyChk = _KEY_DIR_SOFT1;
						}
					}
				}else if((shared_data.sys_window_flg & 1) != 0) {
					sys_key_req (10, -screen_ofx, -screen_ofy, screen_width, screen_height, 2, 2);
				}

				if (gameLibWork.menu_return[0] == 1) {
					shared_data.menuKeyChk = _KEY_DIR_SOFT1;
				}
			}else {	// キーを表示してない時
				shared_data.menuKeyChk = _KEY_DIR_SOFT1;
			}
			//キー有効範囲外の初期化
			shared_data.sys_window_flg = shared_data.sys_window_flg & ~0x391;
			if (shared_data.syswindow_key_on_wait > 0) {
				shared_data.syswindow_key_on_wait --;
			}
			break;
		}
		notify_ctrl ();
		if (ret4 == 0) {
			shared_data.key_deg = -1;
		}
		// While key_off_stop_cnt is positive, the -3 key request is held back one frame per count.
		if(shared_data.key_off_stop_cnt > 0) {
			shared_data.key_off_stop_cnt -- ;
		}else {
			sys_key_req (-3, -1, -1, -1, -1, 0, 0);
		}
		sys_key_ctrl_end ();

		drag_area_clr ();
	}
	public void not_flip_cnt_ctrl() {
		not_render_flg = 0;
		if (gameLibWork.not_flip_cnt > 0) {
			// A request of n suppresses n+1 calls. For example, n 2 makes w 3, and the decrements
			// leave not_render_flg set for three calls before it returns to 0.
			gameLibWork.not_flip_cnt_w = (short)(gameLibWork.not_flip_cnt + 1);
			gameLibWork.not_flip_cnt = 0;
		}
		if (gameLibWork.not_flip_cnt_w > 0) {
			gameLibWork.not_flip_cnt_w --;
			not_render_flg = 1;
		}
	}

	private void key_old_posi_work_init() {
		for (int i = 0; i < 3; ++i) {
			old_mv_x [i] = old_mv_y [i] = -1;
		}
		old_ev_time = 0;
		// -1 marks no held downs; onTouchEvent raises it to 0 before counting.
		sys_key_old_cnt = -1;
		last_mv_y = last_mv_x = -1;
		last_mv_timer = 0;
	}

	//-------------------------------------------------
	private void obj_del_flg_ini()
	{
		int i;

		// Clears delete flags for every object slot and all 200 texture slots.
		for (i = 0; i < KEY_DIR_23; ++i) {
			cobj_data_del_flg [i] = false;
		}
		for (i = 0; i < 200; ++i) {
			cobj_tex_del_flg [i] = false;
		}
		GSYS.btl_release_tex_flg = false;
		GSYS.btl_release_tex_flg2 = false;
		GSYS.game_btl_flg = false;
	}

	//---------------------------------------------
	public void game_sys_init() {
		int		i;
		
		backKeyTrg = backKeyChk = 0;
		backKeyPadFlg = backKeyOnFlg = 0;
		
		touch_time = 0;
		req_efe_idx = 0;
		
		cam_shake_time = 0;
		cam_shake_set_id = -1;
		cam_shake_flg = false;
		
		for (i = 0; i < 3; ++i) {
			cam_flush_flg [i] = false;
		}
		
		menuKeyTrg = 0;
		shared_data.menuKeyChk = 0;
		
		// Touch tracking is reset before the system key tables are initialised.
		key_old_posi_work_init ();

		sys_key_init (640, 960);
		sys_key_req_init();
		
		obj_del_flg_ini();
		
		gameLibWork.vib_cnt = 0;
		
		sjis_tbl_set();
		
		golemCanvas(gameLibWork);
		menu_init ();

		pinch_flg = 0;
	}
	
	//-------------------------------------------------
	public void vib_ctrl()
	{
		// Vibrates once per frame while the counter is positive, so a count of n gives n
		// consecutive calls.
		if (gameLibWork.vib_cnt > 0) {
			Handheld.Vibrate();
			gameLibWork.vib_cnt--;
		}
	}

	//-------------------------------------------------
	private void set_screen_size()
	{
		screen_width = 960;
		screen_height = 640;
		screen_ofx = 0;
		screen_ofy = 0;
		screen_rotate = 0;
		
		disp_size_ofs = 0;
		set_draw_ofs (0, 0);
		
		// af is the display's width/height ratio, used to fit a 960x640 layout.
		float af = Glb.Wk.main_camear.pixelWidth / Glb.Wk.main_camear.pixelHeight;	// 16/10 なら 1.6 wide
		float wv = 640 * af;	//画面を640に伸ばした時、sysが表示される領域
		
		// Too narrow for 960 at height 640: the width stays 960 and the height grows, centred by
		// screen_ofy. For example, 1024x768 gives af about 1.333, height 720 and offset 40.
		if(wv < 960) {	//タテに伸ばす
			float wh = 960 / af;	//画面を960に伸ばした時
			screen_width = 960;		// 固定
			screen_height = (int)(wh);	// 表示可能ぶん
			
			screen_ofy = (int)((screen_height - 640) / 2);		// 960x640を中央に置く為にOfsDownする量
			set_draw_ofs (0, screen_ofy);
		}else {	//ヨコに伸ばす
			// Otherwise the height stays 640 and the width grows. For example, 1136x640 gives
			// width 1136 and offset 88, also used as disp_size_ofs.
			screen_width = (int)wv;		// 表示可能ぶん
			screen_height = 640;		// 固定
			screen_ofx = (int)((screen_width - 960) / 2);		// 960x640を中央に置く為にOfsDownする量
			disp_size_ofs = screen_ofx;
			set_draw_ofs (screen_ofx, 0);
		}
	}

	void xplay_ctrl_init() {
		// The check result is stored once and its counter restarted.
		xplay_flg = xplay_chk ();
		xplay_chk_cnt = 0;
	}
}
