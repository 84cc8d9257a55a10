// A stand-in for the Unity engine: the host's side. It builds scenes, sends the scripts their
// messages, runs coroutines and frames, and plays audio on a device that prints what starts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public int frame;
			public float time;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<AudioSource> scheduled = new List<AudioSource>();
		static readonly List<Routine> routines = new List<Routine>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		static bool building;
		static GameObject mouseTarget;
		internal static string sceneToLoad;
		internal static bool quit;

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		// A prefab or asset that the scripts load by path. It is not part of any scene.
		public static void RegisterAsset(string path, Object asset)
		{
			if(asset is GameObject go)
			{
				objects.RemoveAll(o => o.transform == go.transform || IsBelow(o.transform, go.transform));
			}
			Resources.assets[path] = asset;
		}

		// A new run is a new start of the program: the earlier run's objects are dropped.
		public static void StartRun(string firstScene)
		{
			foreach(var o in objects) Drop(o);
			objects.Clear();
			routines.Clear();
			scheduled.Clear();
			mouseTarget = null;
			quit = false;
			Time.frameCount = 0;
			Input.keysDown = new KeyCode[0];
			BuildScene(firstScene);
		}

		// Runs one frame; false once the game has quit.
		public static bool RunFrame(Vector3 mousePosition, bool mouseButton, params KeyCode[] keysDown)
		{
			Time.frameCount++;
			Input.keysDown = keysDown;
			Input.mousePosition = mousePosition;

			for(var fresh = Unstarted(); fresh.Count > 0; fresh = Unstarted())
			{
				foreach(var c in fresh)
				{
					c.started = true;
					if(Send(c, "Start") is IEnumerator body) StartCoroutine((MonoBehaviour)c, body);
				}
			}

			MouseMessages(mousePosition, mouseButton);
			SendAll("Update");

			foreach(var r in routines.ToList())
			{
				if(!r.owner || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
				else if(Time.frameCount >= r.frame && Time.time >= r.time) Step(r);
			}

			SendAll("LateUpdate");
			PlayAudio();

			if(sceneToLoad != null)
			{
				foreach(var o in objects.Where(o => !Root(o).keepOnLoad).ToList())
				{
					if(o.activeInHierarchy) foreach(var c in o.components.Where(c => c.awoken)) Send(c, "OnDestroy");
					Drop(o);
					objects.Remove(o);
				}
				BuildScene(sceneToLoad);
			}
			return !quit;
		}

		static void BuildScene(string name)
		{
			sceneToLoad = null;
			building = true;
			scenes[name]();
			building = false;
			foreach(var o in objects.ToList()) Wake(o);
		}

		static void Drop(GameObject o)
		{
			o.destroyed = true;
			foreach(var c in o.components) c.destroyed = true;
		}

		static GameObject Root(GameObject o)
		{
			return o.transform.parent == null ? o : Root(o.transform.parent.gameObject);
		}

		static bool IsBelow(Transform t, Transform ancestor)
		{
			return t.parent != null && (t.parent == ancestor || IsBelow(t.parent, ancestor));
		}

		internal static IEnumerable<Component> ActiveComponents()
		{
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).ToList();
		}

		static List<Component> Unstarted()
		{
			return ActiveComponents().Where(c => c is MonoBehaviour && c.awoken && !c.started).ToList();
		}

		// Awake goes to each component of an active object once, but not while a scene is built.
		internal static void Wake(GameObject go)
		{
			if(building || !go.activeInHierarchy || !objects.Contains(go)) return;
			foreach(var c in go.components.Where(c => !c.awoken).ToList())
			{
				c.awoken = true;
				Send(c, "Awake");
			}
			foreach(var child in go.transform.children.ToList()) Wake(child.gameObject);
		}

		static void SendAll(string message)
		{
			foreach(var c in ActiveComponents())
			{
				if(c.gameObject.activeInHierarchy && c.started) Send(c, message);
			}
		}

		// Calls a message by reflection; an exception is printed and the frame goes on.
		static object Send(Component c, string message)
		{
			if(!(c is MonoBehaviour)) return null;
			var key = (c.GetType(), message);
			if(!messages.TryGetValue(key, out var method))
			{
				method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				messages[key] = method;
			}
			try
			{
				return method?.Invoke(c, null);
			}
			catch(TargetInvocationException e)
			{
				PrintException(e.InnerException);
				return null;
			}
		}

		static void PrintException(Exception e)
		{
			Console.WriteLine("exception: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
		}

		static void MouseMessages(Vector3 mousePosition, bool mouseButton)
		{
			if(mouseButton && mouseTarget == null)
			{
				// The stand-in's screen has one pixel per world unit, its origin at the world's.
				mouseTarget = ActiveComponents().OfType<BoxCollider2D>().FirstOrDefault(b => b.Contains(mousePosition))?.gameObject;
				SendTo(mouseTarget, "OnMouseDown");
			}
			else if(mouseButton)
			{
				SendTo(mouseTarget, "OnMouseDrag");
			}
			else if(mouseTarget != null)
			{
				SendTo(mouseTarget, "OnMouseUp");
				mouseTarget = null;
			}
		}

		static void SendTo(GameObject go, string message)
		{
			if(go == null) return;
			foreach(var c in go.components.ToList()) Send(c, message);
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
		{
			var r = new Routine { owner = owner, body = body };
			routines.Add(r);
			Step(r);
		}

		// Runs a coroutine to its next yield: null waits a frame, WaitForSeconds its time.
		static void Step(Routine r)
		{
			try
			{
				if(!r.body.MoveNext())
				{
					routines.Remove(r);
					return;
				}
			}
			catch(Exception e)
			{
				PrintException(e);
				routines.Remove(r);
				return;
			}
			r.frame = Time.frameCount + 1;
			r.time = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
		}

		// The audio device: a scheduled clip starts when the DSP clock reaches its time.
		static void PlayAudio()
		{
			foreach(var s in scheduled.Where(s => s.startTime <= AudioSettings.dspTime).ToList())
			{
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "audio: {0} starts {1} at {2:F3}", s.name, s.scheduledClip.name, s.startTime));
				scheduled.Remove(s);
			}
		}
	}
}
