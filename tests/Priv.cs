using System;
using System.Reflection;

// Reaches the game's private members, as the engine does for its messages.
static class Priv
{
	const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

	public static object Call(object o, string name, params object[] args)
	{
		foreach (MethodInfo m in o.GetType().GetMethods(ALL))
			if (m.Name == name && Fits(m.GetParameters(), args)) return m.Invoke(o, args);
		throw new MissingMethodException(name);
	}

	static bool Fits(ParameterInfo[] p, object[] args)
	{
		if (p.Length != args.Length) return false;
		for (int i = 0; i < p.Length; i++)
			if (args[i] != null && !p[i].ParameterType.IsInstanceOfType(args[i])) return false;
		return true;
	}

	public static object Get(object o, string name)
	{
		FieldInfo f = o.GetType().GetField(name, ALL);
		return f != null ? f.GetValue(o) : o.GetType().GetProperty(name, ALL).GetValue(o);
	}

	public static void Set(object o, string name, object v) { o.GetType().GetField(name, ALL).SetValue(o, v); }

	// boots a game on a fresh save folder, as on a first run
	public static gameSystem Boot()
	{
		Environment.SetEnvironmentVariable("GAME_SAVE_DIR", System.IO.Directory.CreateTempSubdirectory().FullName);
		return Host.Boot();
	}
}
