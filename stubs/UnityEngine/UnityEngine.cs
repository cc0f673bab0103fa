// Stand-in for the Unity 4 engine: only the types and members that src/ calls, under their Unity names.
// It keeps state and draws nothing. The host (example/, tests) feeds input through Input's host calls,
// steps coroutines with MonoBehaviour.step_coroutines, and reads what was drawn from Font.requested / Texture.used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static float Distance(Vector2 a, Vector2 b) { return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y)); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
		public void Set(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Vector3 eulerAngles;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; eulerAngles = new Vector3(0, 0, 0); }
		public static Quaternion identity { get { Quaternion q = new Quaternion(); q.w = 1; return q; } }
		/// <summary>
		/// Keeps the angles in eulerAngles and leaves x, y, z, w at the identity (0, 0, 0, 1),
		/// whereas Unity's Euler computes those four components. Code that reads them here gets no
		/// rotation.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z) { Quaternion q = identity; q.eulerAngles = new Vector3(x, y, z); return q; }
		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
	}

	public struct Matrix4x4 { }

	public struct Bounds
	{
		public Vector3 center, size;
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
	}

	// named by a using alias (gameSystem.menu_help_item.cs); no member is called
	public static class Random { }

	public static class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		// game time: the host advances it one frame at a time
		public static float time;
		/// <summary>
		/// A fixed 1/30 s unless the host sets it, while Unity measures each frame's real duration.
		/// </summary>
		public static float deltaTime = 1f / 30f;
		public static float timeScale = 1f;
		public static int frameCount;
	}

	public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsWebPlayer = 5, WindowsEditor = 7, Android = 11, LinuxPlayer = 13 }

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer unless assigned, whatever machine runs it; Unity reports the platform
		/// actually running.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		// what the game asked for; no page is opened and nothing is called
		public static string opened_url;
		public static bool quit_req;
		public static void OpenURL(string url) { opened_url = url; }
		/// <summary>
		/// Only sets quit_req and the program keeps running, whereas Unity's Quit ends the player
		/// outside the editor.
		/// </summary>
		public static void Quit() { quit_req = true; }
		// host call: a fresh start of the program (empty scene, nothing loaded, no input)
		public static void host_start()
		{
			quit_req = false; opened_url = null;
			GameObject.scene.Clear();
			Resources.cache.Clear();
			Input.host_clear();
			Font.requested.Clear();
			Texture.used.Clear();
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string graphicsDeviceName { get { return "stand-in"; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 960×640 unless the host changes them; Unity reports the real screen or window
		/// size.
		/// </summary>
		public static int width = 960, height = 640;
	}

	public static class Handheld
	{
		/// <summary>
		/// Does nothing, and the movie calls below play nothing and return at once. Unity vibrates
		/// the device and shows the movie full screen.
		/// </summary>
		public static void Vibrate() { }
		public static void PlayFullScreenMovie(string path, Color col, FullScreenMovieControlMode mode) { }
		public static void PlayFullScreenMovie(string path, Color col, FullScreenMovieControlMode mode, FullScreenMovieScalingMode scaling) { }
	}
	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public enum KeyCode
	{
		None = 0, Return = 13, Escape = 27,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		PageUp = 280, PageDown = 281, F1 = 282, F2, F3, F4, F5, F6, RightShift = 303, LeftShift = 304, Menu = 319,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3,
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	// Input: the host sets what is held and touched before each frame and calls host_frame_end after it.
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), held_old = new HashSet<KeyCode>();
		static readonly List<Touch> touch_list = new List<Touch>();
		static bool mouse, mouse_old;
		public static Vector3 mousePosition;
		public static Dictionary<string, float> axis = new Dictionary<string, float>();

		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return held.Contains(k) && !held_old.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return !held.Contains(k) && held_old.Contains(k); }
		/// <summary>
		/// Only button 0 is tracked, so buttons 1 and 2 always give false, unlike Unity, which
		/// reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int b) { return b == 0 && mouse; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && mouse && !mouse_old; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && !mouse && mouse_old; }
		public static float GetAxisRaw(string name) { float v; return axis.TryGetValue(name, out v) ? v : 0f; }
		public static int touchCount { get { return touch_list.Count; } }
		public static Touch GetTouch(int i) { return touch_list[i]; }

		// host calls
		public static void host_key(KeyCode k, bool on) { if (on) held.Add(k); else held.Remove(k); }
		// a touch at screen pixels (origin bottom left, as Unity gives it)
		public static void host_touch(int id, float x, float y, TouchPhase ph)
		{
			Touch t = new Touch();
			t.fingerId = id; t.position = new Vector2(x, y); t.phase = ph;
			touch_list.RemoveAll(o => o.fingerId == id);
			touch_list.Add(t);
		}
		public static void host_mouse(float x, float y, bool on) { mousePosition = new Vector3(x, y, 0); mouse = on; }
		internal static void host_clear() { held.Clear(); held_old.Clear(); touch_list.Clear(); mouse = mouse_old = false; }
		public static void host_frame_end()
		{
			held_old.Clear(); held_old.UnionWith(held);
			mouse_old = mouse;
			touch_list.RemoveAll(o => o.phase == TouchPhase.Ended || o.phase == TouchPhase.Canceled);
			for (int i = 0; i < touch_list.Count; i++) {
				Touch t = touch_list[i]; t.phase = TouchPhase.Stationary; touch_list[i] = t;
			}
		}
	}

	public class Object
	{
		public string name = "";
		public bool destroyed;
		internal Object copy() { return (Object)MemberwiseClone(); }
		public static void Destroy(Object o) { if (o != null) o.destroyed = true; }
		/// <summary>
		/// The delay t is ignored and the object is marked destroyed at once. Unity waits t
		/// seconds, and even with no delay it destroys the object only after the current Update
		/// loop.
		/// </summary>
		public static void Destroy(Object o, float t) { Destroy(o); }
		public static T Instantiate<T>(T o) where T : Object { return (T)Instantiate((Object)o); }
		// a game object is copied whole: its components and its children
		public static Object Instantiate(Object o)
		{
			GameObject g = o as GameObject;
			return g != null ? g.clone(null) : o.copy();
		}
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public class Component : Object
	{
		public GameObject gameObject;
		internal virtual void on_copy() { }
		public Transform transform { get { return gameObject.transform; } }
		public Camera camera { get { return gameObject.camera; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Animation animation { get { return gameObject.animation; } }
		public Light light { get { return gameObject.GetComponent<Light>(); } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		readonly List<Component> comps = new List<Component>();
		public Transform transform;
		public int layer;
		public string tag = "Untagged";
		public bool active = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}
		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in comps) if (c is T) return (T)c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in comps) if (c.GetType().Name == type) return c;
			return null;
		}
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			comps.Add(c);
			return c;
		}
		internal GameObject clone(Transform parent)
		{
			GameObject g = new GameObject(name);
			g.comps.Clear();
			g.layer = layer; g.tag = tag; g.active = active;
			foreach (Component c in comps) {
				Component k = (Component)c.copy();
				k.gameObject = g;
				k.on_copy();
				g.comps.Add(k);
				if (k is Transform) g.transform = (Transform)k;
			}
			g.transform.reset_children();
			g.transform.parent = parent;
			foreach (Transform t in transform) t.gameObject.clone(g.transform);
			return g;
		}
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public void SetActiveRecursively(bool b)
		{
			active = b;
			foreach (Transform t in transform) t.gameObject.SetActiveRecursively(b);
		}
		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> l = new List<T>();
			foreach (Component c in comps) if (c is T) l.Add((T)c);
			foreach (Transform t in transform) l.AddRange(t.gameObject.GetComponentsInChildren<T>());
			return l.ToArray();
		}
		public static GameObject Find(string name)
		{
			// Matches inactive objects too and compares the whole name, while Unity's Find returns
			// only active objects and treats '/' as a path separator.
			foreach (GameObject o in scene) if (!o.destroyed && o.name == name) return o;
			return null;
		}
	}

	public class Transform : Component, IEnumerable
	{
		/// <summary>
		/// position and localPosition are independent fields, so setting one, or the parent, leaves
		/// the other unchanged. In Unity, world position follows from the parent chain.
		/// </summary>
		public Vector3 position, localPosition, localScale = Vector3.one, eulerAngles, localEulerAngles;
		public Quaternion rotation = Quaternion.identity, localRotation = Quaternion.identity;
		Transform _parent;
		List<Transform> children = new List<Transform>();
		internal void reset_children() { children = new List<Transform>(); _parent = null; }
		public Transform parent
		{
			get { return _parent; }
			set { if (_parent != null) _parent.children.Remove(this); _parent = value; if (value != null) value.children.Add(this); }
		}
		public Transform Find(string n)
		{
			foreach (Transform t in children) if (t.gameObject.name == n) return t;
			return null;
		}
		public IEnumerator GetEnumerator() { return children.GetEnumerator(); }
		/// <summary>
		/// Only adds to eulerAngles; rotation, localEulerAngles and up stay as they were, whereas
		/// in Unity all of them follow the rotation.
		/// </summary>
		public void Rotate(float x, float y, float z) { eulerAngles = eulerAngles + new Vector3(x, y, z); }
		public void Rotate(Vector3 e) { Rotate(e.x, e.y, e.z); }
		public Vector3 up = new Vector3(0, 1, 0);
		public void LookAt(Vector3 v) { }
	}

	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5, fieldOfView = 60, depth, nearClipPlane = 0.3f, farClipPlane = 1000;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor;
		public Rect rect = new Rect(0, 0, 1, 1);
		public float pixelWidth { get { return Screen.width * rect.width; } }
		public float pixelHeight { get { return Screen.height * rect.height; } }
		public static Camera main;
		public float near { get { return nearClipPlane; } set { nearClipPlane = value; } }
		public float far { get { return farClipPlane; } set { farClipPlane = value; } }
		public Matrix4x4 worldToCameraMatrix;
		// no projection is kept: points pass through unchanged
		public Vector3 ViewportToWorldPoint(Vector3 p) { return p; }
		public Vector3 WorldToViewportPoint(Vector3 p) { return p; }
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public LightShadows shadows = LightShadows.Hard;
		public float shadowStrength = 1;
	}

	public class Renderer : Component
	{
		public bool enabled = true, castShadows = true, receiveShadows = true;
		Material[] mats = new Material[1];
		// what a layer is given to draw: its textures count as used this frame
		public Material[] materials
		{
			get { return mats; }
			set { mats = value; foreach (Material m in value) if (m != null && m.mainTexture != null) Texture.used.Add(m.mainTexture.name); }
		}
		public Material material { get { if (mats[0] == null) mats[0] = new Material("Diffuse"); return mats[0]; } set { mats[0] = value; } }
		public Bounds bounds;
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int subMeshCount = 1;
		readonly Dictionary<int, int[]> tris = new Dictionary<int, int[]>();
		public void SetTriangles(int[] t, int sub) { tris[sub] = t; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; tris.Clear(); }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Returns a shader for any name, while Unity's Find gives null when no shader of that name
		/// exists.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Texture mainTexture;
		public Color color = Color.white;
		public int renderQueue;
		public Material(string contents) { shader = Shader.Find(contents); }
		public Material(Shader s) { shader = s; }
		public Material(Material m) { shader = m.shader; mainTexture = m.mainTexture; color = m.color; }
	}

	public enum FilterMode { Point, Bilinear }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		// the names of the textures used since the host last cleared it (what a frame drew)
		public static readonly HashSet<string> used = new HashSet<string>();
		public int width, height;
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int w, int h) { width = w; height = h; }
		public Texture2D(int w, int h, TextureFormat f, bool mip) : this(w, h) { }
		// reads the size from a PNG header; keeps no pixels
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}
		public void Apply() { }
		public void ReadPixels(Rect r, int x, int y) { }
	}

	public class TextAsset : Object
	{
		public byte[] bytes;
	}

	public struct CharacterInfo
	{
		public int index;
		public Rect uv, vert;
		public float width;
		public int size;
		public bool flipped;
		public int minX { get { return (int)vert.x; } }
		public int maxX { get { return (int)(vert.x + vert.width); } }
		public int minY { get { return (int)(vert.y + vert.height); } }
		public int maxY { get { return (int)vert.y; } }
	}

	// A font keeps no glyphs: each character asked for gets a square cell of the font's size.
	public class Font : Object
	{
		// the text asked of any font since the host last cleared it
		public static readonly System.Text.StringBuilder requested = new System.Text.StringBuilder();
		public int fontSize = 32;
		public Material material = new Material("Font");
		readonly HashSet<char> in_texture = new HashSet<char>();
		public Font() { material.mainTexture = new Texture2D(1024, 1024); material.mainTexture.name = "font"; }
		public void RequestCharactersInTexture(string s) { requested.Append(s); in_texture.UnionWith(s); }
		public void RequestCharactersInTexture(string s, int size) { RequestCharactersInTexture(s); }
		// a character is in the texture once it was asked for, as in Unity's dynamic fonts
		public bool GetCharacterInfo(char c, out CharacterInfo info)
		{
			info = new CharacterInfo();
			if (!in_texture.Contains(c)) return false;
			info.index = c;
			float w = c < 0x100 ? fontSize / 2 : fontSize;
			info.width = w;
			info.size = fontSize;
			info.vert = new Rect(0, 0, w, -fontSize);
			info.uv = new Rect(0, 0, 1, 1);
			return true;
		}
	}

	public class AnimationState
	{
		internal AnimationState copy() { return (AnimationState)MemberwiseClone(); }
		public string name;
		public float speed = 1, time, length = 1, weight = 1;
		public int layer;
		public bool enabled;
	}

	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

	// Animation: keeps which clip plays; a clip plays for its length in game time and then stops.
	public class Animation : Behaviour, IEnumerable
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		internal override void on_copy()
		{
			Dictionary<string, AnimationState> st = new Dictionary<string, AnimationState>();
			foreach (KeyValuePair<string, AnimationState> kv in states) st[kv.Key] = (AnimationState)kv.Value.copy();
			states = st;
			started = new Dictionary<string, float>(started);
		}
		public AnimationClip clip;
		public AnimationCullingType cullingType;
		public bool playAutomatically = true;
		public AnimationState this[string n]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(n, out s)) { s = new AnimationState(); s.name = n; states[n] = s; }
				return s;
			}
		}
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string n) { foreach (AnimationState s in states.Values) s.enabled = false; AnimationState a = this[n]; a.enabled = true; a.time = 0; started[n] = Time.time; return true; }
		public void CrossFade(string n) { Play(n); }
		/// <summary>
		/// The fade time is ignored and the clip switches at once, as in Play.
		/// </summary>
		public void CrossFade(string n, float t) { Play(n); }
		public void Stop() { foreach (AnimationState s in states.Values) s.enabled = false; }
		public void Stop(string n) { this[n].enabled = false; }
		Dictionary<string, float> started = new Dictionary<string, float>();
		public bool IsPlaying(string n)
		{
			AnimationState s = this[n];
			if (!s.enabled) return false;
			float t0;
			return !started.TryGetValue(n, out t0) || Time.time - t0 < s.length / (s.speed == 0 ? 1 : Math.Abs(s.speed));
		}
		public IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }
	}

	public class AnimationClip : Object
	{
		public float length = 1;
	}

	public class AssetBundle : Object
	{
		// no bundles here: there is no downloaded data, so the game falls back to Resources
		public static AssetBundle CreateFromFile(string path) { return null; }
		public Object Load(string name) { return null; }
		public Object Load(string name, Type t) { return null; }
		public void Unload(bool all) { }
	}

	// WWW: this build has no network; every request ends at once with an error.
	public class WWW : IDisposable
	{
		public string url;
		public WWW(string url) { this.url = url; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return "no network"; } }
		public byte[] bytes { get { return new byte[0]; } }
		public void Dispose() { }
	}

	// Resources: loads by name from the folder Resources.root (the project's Resources folder copied beside the program).
	public static class Resources
	{
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string name) { return Load(name, null); }
		// as TextAsset: the file's bytes, whatever its kind
		public static Object Load(string name, Type t)
		{
			Object o;
			string key = t == typeof(TextAsset) ? name + "\0bytes" : name;
			if (cache.TryGetValue(key, out o)) return o;
			string dir = Path.GetDirectoryName(Path.Combine(root, name));
			string file = Path.GetFileName(name);
			if (!Directory.Exists(dir)) return null;
			string[] list = Directory.GetFiles(dir, file + "*");
			Array.Sort(list, StringComparer.Ordinal);
			foreach (string p in list) {
				string ext = Path.GetExtension(p).ToLowerInvariant();
				if (Path.GetFileNameWithoutExtension(p) != file) continue;
				if (t == typeof(TextAsset)) { TextAsset a = new TextAsset(); a.bytes = File.ReadAllBytes(p); o = a; }
				else if (ext == ".png") { Texture2D tx = new Texture2D(4, 4); tx.LoadImage(File.ReadAllBytes(p)); o = tx; }
				else if (ext == ".ttf" || ext == ".otf" || ext == ".fontsettings") o = new Font();
				else if (ext == ".prefab" || ext == ".fbx") {
					// a model: as imported, with its renderer and its animation (one clip of its name)
					GameObject g = new GameObject(file);
					g.AddComponent<SkinnedMeshRenderer>();
					Animation an = g.AddComponent<Animation>();
					an.clip = new AnimationClip();
					an.clip.name = file;
					o = g;
				}
				else { TextAsset a = new TextAsset(); a.bytes = File.ReadAllBytes(p); o = a; }
				o.name = file;
				cache[key] = o;
				return o;
			}
			return null;
		}
		/// <summary>
		/// Both do nothing, so loaded assets stay in Resources.cache until host_start clears it; in
		/// Unity these calls free assets from memory.
		/// </summary>
		public static void UnloadAsset(Object o) { }
		public static void UnloadUnusedAssets() { }
	}

	public class Coroutine { }

	public class MonoBehaviour : Behaviour
	{
		readonly List<IEnumerator> routines = new List<IEnumerator>();
		public Coroutine StartCoroutine(IEnumerator r)
		{
			if (r.MoveNext()) routines.Add(r);
			return new Coroutine();
		}
		// host call: resumes each started coroutine once, as Unity does after Update
		public void step_coroutines()
		{
			// Values a coroutine yields are not examined, so a WaitForSeconds or a WWW resumes on
			// the next step. Unity holds the coroutine until the wait ends.
			for (int i = 0; i < routines.Count; i++) {
				if (!routines[i].MoveNext()) { routines.RemoveAt(i); i--; }
			}
		}
	}
}

namespace UnityEngine.UI { internal class placeholder_ns { } }
namespace UnityEngine.EventSystems { internal class placeholder_ns { } }
