// Does the Unity host's part for the game's scripts, on the engine stand-in: registers the assets
// that the scripts load by path, builds the scenes "title" and "main" in code with the field values
// that the scenes would hold, and runs frames of 1/60 s on commands typed one a line:
//   wait S | click NAME | key NAME | drag X1 Y1 X2 Y2 | show
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static class Program
{
	// The buttons of the scene, by name.
	static readonly Dictionary<string, Action> buttons = new Dictionary<string, Action>();
	static Vector3 mouse;

	public static void Main()
	{
		Begin();
		string line;
		while((line = Console.ReadLine()) != null && Run(line))
		{
		}
	}

	public static void Begin()
	{
		Engine.RegisterAsset("Prefabs/1BarPattern", Piece(1));
		Engine.RegisterAsset("Prefabs/2BarPattern", Piece(2));
		var source = new GameObject("MusicSource");
		source.AddComponent<AudioSource>();
		// The Config asset's source prefab is an asset too, not an object of the scene.
		Engine.RegisterAsset("Prefabs/MusicSource", source);
		Engine.RegisterAsset("Config", new Config {
			musicSourcePrefab = source,
			animCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) });
		Engine.RegisterScene("title", BuildTitle);
		Engine.RegisterScene("main", BuildMain);
		Engine.StartRun("title");
	}

	// Runs one command; false once the game has quit.
	public static bool Run(string command)
	{
		var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		var numbers = words.Skip(1).Select(w => float.TryParse(w, out var f) ? f : float.NaN).ToArray();
		switch(words.FirstOrDefault())
		{
			case "wait" when numbers.Length == 1 && numbers[0] >= 0:
				for(int i = 0; i < Math.Round(numbers[0] * 60); i++)
				{
					if(!Frame(false)) return false;
				}
				return true;
			case "click" when words.Length == 2 && buttons.ContainsKey(words[1]):
				// A scene that the button loads is built at the end of this frame and started in the next.
				buttons[words[1]]();
				return Frame(false) && Frame(false);
			case "key" when words.Length == 2 && Enum.TryParse<KeyCode>(words[1], out var key):
				return Frame(false, key);
			case "drag" when numbers.Length == 4 && !numbers.Any(float.IsNaN):
				mouse = new Vector3(numbers[0], numbers[1], 0);
				if(!Frame(true)) return false;
				mouse = new Vector3(numbers[2], numbers[3], 0);
				return Frame(true) && Frame(false);
			case "show":
				Show();
				return true;
		}
		Console.WriteLine("can't read: " + command);
		return true;
	}

	static bool Frame(bool button, params KeyCode[] keys)
	{
		return Engine.RunFrame(mouse, button, keys);
	}

	static void Show()
	{
		foreach(Renderer r in UnityEngine.Object.FindObjectsOfType(typeof(Renderer)))
		{
			var t = r.transform;
			string what;
			if(r is SpriteRenderer s)
			{
				var c = s.color;
				what = $"color ({c.r:F2}, {c.g:F2}, {c.b:F2}, {c.a:F2}) sprite {(s.sprite ? s.sprite.name : "-")} order {s.sortingOrder}";
			}
			else
			{
				var block = new MaterialPropertyBlock();
				((MeshRenderer)r).GetPropertyBlock(block);
				what = $"_Pulse {block.GetFloat("_Pulse"):F2}";
			}
			Console.WriteLine($"{Path(t)} at ({t.position.x:F2}, {t.position.y:F2}) scale {t.localScale.x:F2} {what}");
		}
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}

	static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent);
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	static SpriteRenderer Sprite(string name, Transform parent = null, float x = 0, float y = 0)
	{
		return Make(name, parent, x, y).AddComponent<SpriteRenderer>();
	}

	// A piece's prefab: its first bar's cell at the pivot, the collider over all its bars.
	static GameObject Piece(int bars)
	{
		var piece = new GameObject(bars + "BarPattern");
		piece.AddComponent<SpriteRenderer>();
		var box = piece.AddComponent<BoxCollider2D>();
		box.size = new Vector2(bars, 1);
		box.offset = new Vector2((bars - 1) / 2f, 0);
		Sprite("Detail", piece.transform).sortingOrder = 1;
		return piece;
	}

	static void BuildTitle()
	{
		buttons.Clear();
		var title = new GameObject("TitleScreen").AddComponent<TitleScreen>();
		buttons["Play"] = title.OnPlay;
	}

	static void BuildMain()
	{
		buttons.Clear();
		new GameObject("Main Camera").AddComponent<Camera>();

		var live = Grid("LiveGrid", true, 0);
		var correct = Grid("CorrectGrid", false, 10);
		live.correctGrid = correct;

		new GameObject("LevelState").AddComponent<LevelState>().fullTrackClip = Resources.Load<AudioClip>("Levels/song1/FullTrack");

		var vis = new GameObject("Visualizer").AddComponent<Visualizer>();
		vis.liveGrid = live;
		vis.lightDecay = 2;
		vis.liveLights = Lights("LiveLights", 0);
		vis.correctLights = Lights("CorrectLights", 10);

		var mp = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
		mp.bpm = 120;
		mp.numSources = 8;
		mp.playhead = Sprite("Playhead").gameObject;
		mp.sourcesRoot = new GameObject("Sources");
		mp.visualizer = vis;
		mp.liveGrid = live;
		mp.correctGrid = correct;
		mp.monster = Sprite("Monster", null, 1.5f, -3).gameObject;
		mp.monster.SetActive(false);
		mp.mixer = new AudioMixer();
		mp.fadeOutTime = 1;
		mp.fadedb = -80;
		buttons["Stop"] = mp.StopButton;
		buttons["Restart"] = mp.RestartButton;

		var pulse = Make("Pulse", null, -3, 1);
		pulse.AddComponent<MeshRenderer>();
		pulse.AddComponent<PulseSource>().vis = vis;
		var effect = Make("PulseEffect", null, -3, 2);
		effect.AddComponent<MeshRenderer>();
		var pte = effect.AddComponent<PulseTransformEffect>();
		pte.vis = vis;
		pte.scaleFrom = 1;
		pte.scaleTo = 1;
		pte.lerpRate = 10;

		var dancer = new GameObject("Dancer");
		dancer.AddComponent<Image>();
		var anim = dancer.AddComponent<SpriteAnim>();
		anim.sprites = Enumerable.Range(0, 4).Select(i => new UnityEngine.Sprite { name = "Dance" + i }).ToArray();
		anim.mp = mp;

		var wave = new GameObject("Wave").AddComponent<WaveController>();
		wave.rts = new[] { new RenderTexture { name = "WaveA" }, new RenderTexture { name = "WaveB" } };
		wave.rtCam = new GameObject("WaveCamera").AddComponent<Camera>();
		wave.rtLoopsMats = new[] { new Material { name = "WaveLoop" } };
	}

	// A cell's world point is its grid coordinates plus the grid's position.
	static GridManager Grid(string name, bool shuffle, float y)
	{
		var go = Make(name, null, 0, y);
		var grid = go.AddComponent<GridManager>();
		go.AddComponent<PatternManager>();
		grid.shuffle = shuffle;
		grid.songNum = 1;
		grid.numInstruments = 2;
		grid.size = new Vector2Int(4, 3);
		grid.barXStep = 1;
		grid.rowYStep = 1;
		return grid;
	}

	// One InstLights of six lights per instrument, right of the grid.
	static Visualizer.LightSet Lights(string name, float y)
	{
		var root = Make(name, null, 5, y);
		var set = new Visualizer.LightSet { instruments = new InstLights[2] };
		for(int i = 0; i < 2; i++)
		{
			var inst = Make("Inst" + (i + 1), root.transform, 0, i + 1).AddComponent<InstLights>();
			inst.sprites = Enumerable.Range(0, 6).Select(n => Sprite("Note" + (n + 1), inst.transform, n)).ToArray();
			set.instruments[i] = inst;
		}
		return set;
	}
}
