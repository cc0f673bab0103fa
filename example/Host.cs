// The host's part: what Unity does for this game. It makes the scene (the main camera carrying the
// gameSystem component, the directional light, the particle object), calls Start once and then each component's Update once a frame, and
// resumes the coroutines after each Update.
using System.Reflection;
using UnityEngine;

public static class Host
{
	public static gameSystem game;
	static ParticleScript2 particle;

	// Unity calls the component's messages by name, private or not.
	public static object Call(string name, params object[] args)
	{
		MethodInfo m = typeof(gameSystem).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		return m.Invoke(game, args);
	}

	public static gameSystem Boot()
	{
		Application.host_start();
		GameObject cam = new GameObject("Main Camera");
		cam.AddComponent<Camera>();
		Camera.main = cam.camera;
		new GameObject("Directional light").AddComponent<Light>();
		particle = new GameObject("Particle2").AddComponent<ParticleScript2>();
		game = cam.AddComponent<gameSystem>();
		Call("Start");
		return game;
	}

	public static void Frame()
	{
		Font.requested.Clear();
		Texture.used.Clear();
		Time.frameCount++;
		Time.time += Time.deltaTime;
		Call("Update");
		particle.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(particle, null);
		game.step_coroutines();
		Input.host_frame_end();
	}
}
