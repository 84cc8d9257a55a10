// A stand-in for the Unity engine: time, input, logging, resources and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	// A frame is a fixed 1/60 s.
	public static class Time
	{
		public static int frameCount { get; internal set; }
		public static float time { get { return (float)(frameCount / 60.0); } }
		public static float deltaTime { get { return 1 / 60f; } }
	}

	public enum KeyCode
	{
		/// <summary>
		/// Unity's KeyCode has many more members with fixed numbers, for example Escape = 27 and
		/// Space = 32. Here these four get 0 to 3.
		/// </summary>
		Space, Escape, J, LeftControl
	}

	public static class Input
	{
		internal static KeyCode[] keysDown = new KeyCode[0];

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}
	}

	public static class Application
	{
		public static void Quit()
		{
			Engine.quit = true;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Log("warning: " + message); }
		public static void LogError(object message) { Log("error: " + message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
	}

	public class TextAsset : Object
	{
		public string text { get; }

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	// Loads from the Resources folder beside the program, or the assets the host registered.
	// Paths are case-insensitive.
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type type)
		{
			if(!assets.TryGetValue(path, out var asset))
			{
				asset = assets[path] = LoadFile(path);
			}
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		static Object LoadFile(string path)
		{
			var parts = path.Split('/');
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
			for(int i = 0; i < parts.Length - 1 && dir != null; i++)
			{
				dir = Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => Same(Path.GetFileName(d), parts[i])) : null;
			}
			string file = dir == null || !Directory.Exists(dir) ? null :
				Directory.GetFiles(dir).FirstOrDefault(f => Same(Path.GetFileNameWithoutExtension(f), parts[parts.Length - 1]));
			if(file == null) return null;

			string name = Path.GetFileNameWithoutExtension(file);
			// Only these three extensions become assets, and any other file loads as null. Unity
			// can load many more kinds, such as prefabs and materials.
			switch(Path.GetExtension(file).ToLowerInvariant())
			{
				case ".txt": return new TextAsset(File.ReadAllText(file)) { name = name };
				case ".wav": return new AudioClip { name = name };
				case ".png": return new Sprite { name = name };
				default: return null;
			}
		}

		static bool Same(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CreateAssetMenu : Attribute
	{
		public string menuName { get; set; }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// The scene is swapped at the end of the frame.
		public static void LoadScene(string sceneName)
		{
			Engine.sceneToLoad = sceneName;
		}
	}
}
