using System;
using System.Collections;
using UnityEngine;

// The start: what the engine calls on this component (Start once, Update each frame, OnApplicationPause).
public partial class gameSystem
{
	void Start()
	{
		// State that nothing else creates.
		gameLibWork = new GameLib();
		gameWork = new GameWork();
		menu_func_tbl = new gameSystem.Delegate[8][];		// menu stack depth (add_menu refuses past it)
		uni = new Hashtable();						// sjis_tbl_set fills it
		layer_zoom = new float[6];					// g2d_init sets layers 1-5
		draw_mem_init();
		check_key_dim_tbl = new int[10][];			// dim_key_work_init makes the rows
		spc_key_buff = new long[8][];				// gctrl_mem_init makes the rows
		party_data_init();
		field_data_init();
		battle_data_init();
		menu_data_init();
		sys_data_init();

		Glb.Wk.game_system = this;
		Glb.Wk.main_camear = camera;
		Glb.Wk.touch_particle = GameObject.Find("Particle2").GetComponent<ParticleScript2>();

		set_screen_size();
		game_sys_init();
	}

	void Update()
	{
		GSYS.Update();
		not_flip_cnt_ctrl();
		req_init();
		g2d_req_init(layer_zoom[cam_layer]);
		game_exec();
		// The sign-in choice kept in the system save (read at boot) signs in again, once a start.
		if (gameLibWork.sys_save[KEY_DIR_ANA_ALL] == 1) gc_resign_in_chk(gameLibWork);
		req_flush(0);
		req_end();

		// The map loader runs beside the frames; flag 2 (a warp on the same map) skips the graphics.
		if (coroutine_make_flg != 0) {
			coroutine_pha = coroutine_make_flg;
			coroutine_make_flg = 0;
			StartCoroutine(coroutine_map_res_read(gameLibWork));
		}
	}

	void OnApplicationPause(bool pause)
	{
		GSYS.OnApplicationPause(pause);
		if (pause) {
			gameLibWork.suspendTime = currentTimeMillis();
			gameLibWork.Pause_flg = 1;
		}
	}
}
