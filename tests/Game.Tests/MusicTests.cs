/*
 * Drives the scene "main" through Program.Run text commands and checks its music and visuals from
 * the captured output and from scene objects. The helpers find a scene object, read the latest
 * "Play" time from the output, build the expected clip-start line and wait until an absolute DSP
 * time. Every test calls GameTests.StartMain before any command.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The music and the visuals of the scene "main", played through the example's commands.
public class MusicTests
{
	static T Find<T>()
	{
		// The cast goes through object because FindObjectOfType returns UnityEngine.Object, so T
		// needs no constraint.
		return (T)(object)Object.FindObjectOfType(typeof(T));
	}

	static double PlayTime(StringWriter output)
	{
		// Takes the last "Play" match, so after a restart the newest start time is used.
		return double.Parse(Regex.Matches(output.ToString(), @"Play ([\d.]+)").Last().Groups[1].Value, CultureInfo.InvariantCulture);
	}

	static string Starts(GridPiece piece, double time)
	{
		// The time has three decimals: a piece named "a" in row 2 at 10.5 gives "starts a_2 at
		// 10.500".
		return string.Format(CultureInfo.InvariantCulture, "starts {0}_{1} at {2:F3}", piece.name, GameTests.Cell(piece).y, time);
	}

	static void WaitUntil(double dspTime)
	{
		// Turns an absolute time into a relative wait: a target of 12.5 at dspTime 4 runs "wait
		// 8.5".
		Program.Run(string.Format(CultureInfo.InvariantCulture, "wait {0}", dspTime - AudioSettings.dspTime));
	}

	[Fact]
	public void EachBarStartsItsPiecesClipsOnTime()
	{
		GameTests.StartMain();
		var pieces = GameTests.Pieces(GameTests.Grid(true));
		var first = pieces.Single(p => GameTests.Cell(p) == new Vector2Int(0, 2));
		var silent = pieces.First(p => p.len == 1 && p != first);
		var taken = GameTests.Cells(pieces);
		var output = GameTests.Output();
		// Moves the silent piece into the first free cell of row 0, trying columns 0 to 3.
		Program.Run($"drag {GameTests.Cell(silent).x} {GameTests.Cell(silent).y} {Enumerable.Range(0, 4).First(x => !taken.Contains(new Vector2Int(x, 0)))} 0");

		Program.Run("wait 0.3");
		double start = PlayTime(output);
		WaitUntil(start + 8.5);
		foreach(var piece in pieces.Where(p => GameTests.Cell(p).y > 0))
		{
			// Bars are two seconds apart, so a piece in column 3 starts at start + 6.
			Assert.Contains(Starts(piece, start + 2 * GameTests.Cell(piece).x), output.ToString());
		}
		// The piece at (0, 2) starts again at start + 8, after the four bars wrap around.
		Assert.Contains(Starts(first, start + 8), output.ToString());
		Assert.DoesNotContain($"starts {silent.name}_", output.ToString());

		// Stopped after bar 1 is cued and before it begins.
		WaitUntil(start + 9.95);
		Program.Run("click Stop");
		// Only output written after Stop is checked.
		int stopped = output.ToString().Length;
		Program.Run("wait 3");
		Assert.DoesNotContain("audio:", output.ToString().Substring(stopped));
		Assert.Equal(-0.5f, MusicPlayer.I.playhead.transform.localPosition.x);

		foreach(var command in new[] { "click Restart", "key Space" })
		{
			Program.Run(command);
			Assert.Equal(-0.5f, MusicPlayer.I.playhead.transform.localPosition.x);
			Program.Run("wait 0.2");
			Assert.Contains(Starts(first, PlayTime(output)), output.ToString());
		}
	}

	[Fact]
	public void APlayedNoteLightsItsLightThenFades()
	{
		GameTests.StartMain();
		var vis = Find<Visualizer>();
		var lights = vis.liveLights.instruments[1].sprites;
		var notes = GameTests.Pieces(GameTests.Grid(true)).Single(p => GameTests.Cell(p) == new Vector2Int(0, 2)).GetComponent<Pattern>().GetNotes(0);

		// Polls in 10 ms steps, at most 60 times, until light 0 is lit.
		for(int i = 0; i < 60 && lights[0].color.r <= 0; i++) Program.Run("wait 0.01");
		// Each of the six lights is lit exactly when its note is in bar 0.
		Assert.All(Enumerable.Range(0, 6), n => Assert.Equal(notes.Contains(n), lights[n].color.r > 0));
		Assert.True(vis.correctLights.instruments[1].sprites[0].color.r > 0);

		float lit = lights[0].color.r;
		Program.Run("wait 0.1");
		// Light fades linearly, so 0.1 s takes 0.1 * lightDecay off red, checked to three
		// decimals.
		Assert.Equal(lit - 0.1f * vis.lightDecay, lights[0].color.r, 3);
	}

	// Note 0, weighed by its number 1, is the first note of the correct grid's bar 0 in lane 1.
	[Theory]
	[InlineData(-1, false)]
	[InlineData(0, true)]
	public void PulsesRiseOnTheirInstrumentsNotes(int note, bool scaleByNote)
	{
		GameTests.StartMain();
		var source = Find<PulseSource>();
		var pte = Find<PulseTransformEffect>();
		source.note = pte.note = note;
		source.scaleByNote = pte.scaleByNote = scaleByNote;
		var pulse = source.GetComponent<MeshRenderer>();
		var effect = pte.transform;
		var block = new MaterialPropertyBlock();

		// After 0.1 s nothing has pulsed yet; after another 0.5 s both have risen.
		Program.Run("wait 0.1");
		pulse.GetPropertyBlock(block);
		Assert.Equal(0f, block.GetFloat("_Pulse"));
		Assert.Equal(1f, effect.localScale.x);

		Program.Run("wait 0.5");
		pulse.GetPropertyBlock(block);
		Assert.True(block.GetFloat("_Pulse") > 0);
		Assert.True(effect.localScale.x > 1);
	}

	[Fact]
	public void TheAnimatedSpriteFollowsTheBeat()
	{
		GameTests.StartMain();
		var image = Find<SpriteAnim>().GetComponent<Image>();

		Program.Run("wait 0.5");
		var sprite = image.sprite;
		Program.Run("wait 0.25");

		Assert.NotNull(sprite);
		Assert.NotSame(sprite, image.sprite);
	}

	[Fact]
	public void TheWaveCameraAndMaterialSwapTexturesEachFrame()
	{
		GameTests.StartMain();
		var wave = Find<WaveController>();
		var drawn = wave.rtCam.targetTexture;
		var shown = wave.rtLoopsMats[0].mainTexture;
		// The two textures are exactly the camera's target and the material's texture.
		Assert.Equal(wave.rts.OrderBy(t => t.name), new[] { drawn, shown }.OrderBy(t => t.name));

		Program.Run("wait 0.01");

		// One frame later the two have traded places.
		Assert.Same(shown, wave.rtCam.targetTexture);
		Assert.Same(drawn, wave.rtLoopsMats[0].mainTexture);
	}
}
