/*
 * Plays the scene "main" through Program's text commands, then checks the grids, dragging, the end
 * of the level and quitting by reading the scene's components. Each test starts a fresh run with
 * Program.Begin, directly or through StartMain, which also clicks Play. A click runs two frames:
 * the scene is built at the end of the first and started in the second, so the main scene has
 * received Start before the test looks at it. The helpers take the live grid to be the one with
 * shuffle set, and they read a piece's cell through its own GridManager. Output swaps Console's
 * writer so that a test can search what the engine and the scripts printed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The jobs of the scene "main", played through the example's commands.
public class GameTests
{
	internal static GridManager Grid(bool live)
	{
		// Single throws unless exactly one active grid has this shuffle value; the host builds one
		// of each, with LiveGrid set to true.
		return Object.FindObjectsOfType(typeof(GridManager)).Cast<GridManager>().Single(g => g.shuffle == live);
	}

	internal static GridPiece[] Pieces(GridManager grid)
	{
		return grid.GetComponentsInChildren<GridPiece>();
	}

	internal static Vector2Int Cell(GridPiece piece)
	{
		// The piece's position relative to its parent goes through its grid's rounding, so a piece
		// that sits slightly off a cell still reports the cell.
		return piece.gridManager.RoundWorldToGrid(piece.transform.localPosition);
	}

	// Every cell that the pieces cover.
	internal static Vector2Int[] Cells(GridPiece[] pieces)
	{
		// A piece covers len cells rightwards from its own cell: Inst1A at (0, 1) with len 2 gives
		// (0, 1) and (1, 1). Duplicates are kept, so overlapping pieces show up in a Distinct
		// count.
		return pieces.SelectMany(p => Enumerable.Range(0, p.len).Select(i => new Vector2Int(Cell(p).x + i, Cell(p).y))).ToArray();
	}

	internal static StringWriter Output()
	{
		var output = new StringWriter();
		// The writer is not restored, so everything printed after this call lands in it, including
		// Debug.Log lines, exceptions and the audio device's lines.
		Console.SetOut(output);
		return output;
	}

	internal static void StartMain()
	{
		Program.Begin();
		Program.Run("click Play");
	}

	// The live grid lies at the world's origin, so a cell's world point is its grid coordinates.
	static void Drag(Vector2Int from, Vector2Int to)
	{
		Program.Run($"drag {from.x} {from.y} {to.x} {to.y}");
	}

	[Fact]
	public void PlayBuildsTheMainScene()
	{
		Program.Begin();
		// Before Play only the title scene exists.
		Assert.Null(Object.FindObjectOfType(typeof(GridManager)));

		Program.Run("click Play");

		Assert.Null(Object.FindObjectOfType(typeof(TitleScreen)));
		// Two grids: the live one and the correct one.
		Assert.Equal(2, Object.FindObjectsOfType(typeof(GridManager)).Length);
	}

	[Fact]
	public void TheCorrectGridHoldsEveryPieceOfTheSong()
	{
		StartMain();

		// Sorting by name fixes the order that the tuple comparison needs.
		var pieces = Pieces(Grid(false)).OrderBy(p => p.name).Select(p => (p.name, Cell(p), p.len));

		Assert.Equal(new[] {
			("Inst1A", new Vector2Int(0, 1), 2), ("Inst1B", new Vector2Int(2, 1), 1), ("Inst1C", new Vector2Int(3, 1), 1),
			("Inst2A", new Vector2Int(0, 2), 1), ("Inst2B", new Vector2Int(1, 2), 2), ("Inst2C", new Vector2Int(3, 2), 1) }, pieces);
	}

	[Fact]
	public void TheShuffledPiecesLieApartInsideTheGrid()
	{
		StartMain();

		var cells = Cells(Pieces(Grid(true)));

		// The six pieces' lengths, 2+1+1+1+2+1, give 8 cells, so 8 distinct cells means that no
		// two pieces overlap.
		Assert.Equal(8, cells.Distinct().Count());
		// The host's grid is 4 cells wide and 3 high.
		Assert.All(cells, c => Assert.True(c.x >= 0 && c.x < 4 && c.y >= 0 && c.y < 3));
		Assert.Contains(cells, c => c.y == 2);
	}

	[Fact]
	public void ADraggedPieceMovesOnlyToFreeCells()
	{
		StartMain();
		var pieces = Pieces(Grid(true));
		var taken = Cells(pieces);
		// This is the first free cell in row order: i = 5 gives (5 % 4, 5 / 4) = (1, 1).
		var free = Enumerable.Range(0, 12).Select(i => new Vector2Int(i % 4, i / 4)).First(c => !taken.Contains(c));
		var piece = pieces.First(p => p.len == 1);
		var other = pieces.First(p => p != piece);

		// The moves are onto the free cell, which takes the piece there, then onto another piece's
		// cell, and then to x = 6, outside the 4-wide grid. After each of the last two the piece
		// must still be on the free cell.
		Drag(Cell(piece), free);
		Assert.Equal(free, Cell(piece));
		Drag(free, Cell(other));
		Assert.Equal(free, Cell(piece));
		Drag(free, new Vector2Int(6, 1));
		Assert.Equal(free, Cell(piece));

		// Pieces on row 0 are expected at half alpha and all others at full alpha.
		Assert.All(pieces, p => Assert.Equal(Cell(p).y == 0 ? 0.5f : 1f, p.GetComponent<SpriteRenderer>().color.a));
	}

	[Theory]
	[InlineData(false)]
	// Without instrument 2's last piece, a cell of the correct grid stays empty.
	[InlineData(true)]
	public void SolvingTheGridEndsTheLevel(bool lastPieceLeftOut)
	{
		// The song is read from the Resources folder beside the test binary.
		var song = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "song1", "song.txt"));
		int ins2 = song.IndexOf("Ins2");
		// In the cut version, every line after the first "Ins2" loses the text from its last '#'
		// to the line's end. Instrument 1's part stays whole. Resources matches paths without
		// regard to case, so this entry also answers a load of "levels/song1/song".
		Engine.RegisterAsset("Levels/Song1/song", new TextAsset(lastPieceLeftOut ? song.Substring(0, ins2) + Regex.Replace(song.Substring(ins2), "#[^#\n]*$", "", RegexOptions.Multiline) : song));
		StartMain();
		// The asset table is static and outlives the run, so the full song is put back before any
		// later run can load the cut text.
		Engine.RegisterAsset("Levels/Song1/song", new TextAsset(song));
		var output = Output();
		// The live pieces carry the same names as the correct grid's pieces, so a name is enough
		// to find a piece's target cell.
		var target = Pieces(Grid(false)).ToDictionary(p => p.name, Cell);
		var live = Pieces(Grid(true));
		// A fixed seed makes the sequence of moves the same on every run.
		var random = new System.Random(1);

		// Each wrong piece is dropped on its place, or, every other move, anywhere.
		for(int i = 0; i < 500 && !LevelState.I.levelComplete; i++)
		{
			var wrong = live.Where(p => Cell(p) != target[p.name]).ToList();
			var piece = wrong[random.Next(wrong.Count)];
			// The random cells range over x 0 to 3 and y 0 to 2, all inside the grid.
			Drag(Cell(piece), i % 2 == 0 ? target[piece.name] : new Vector2Int(random.Next(4), random.Next(3)));
		}
		Assert.True(LevelState.I.levelComplete);

		// Once the level is complete, a placed piece is expected to stay where it is when dragged.
		Drag(target["Inst1C"], new Vector2Int(0, 0));
		Assert.Equal(target["Inst1C"], Cell(live.Single(p => p.name == "Inst1C")));

		var monster = MusicPlayer.I.monster;
		// 0.01 s × 60 = 0.6, which rounds to one frame per command, so this waits at most 300
		// frames, or 5 s.
		for(int i = 0; i < 300 && !monster.activeSelf; i++) Program.Run("wait 0.01");
		Assert.True(monster.activeSelf);
		// The engine's audio device prints "audio: <source> starts <clip> at <time>" when a
		// scheduled clip starts.
		Assert.Contains("starts FullTrack", output.ToString());
		Assert.Equal(-0.5f, MusicPlayer.I.playhead.transform.localPosition.x);
		Program.Run("wait 0.5");
		// "wait 0.5" runs 30 frames, and the playhead must have moved right by a small amount in
		// that time.
		Assert.InRange(MusicPlayer.I.playhead.transform.localPosition.x, -0.49f, -0.3f);
	}

	[Fact]
	public void EscapeEndsTheRun()
	{
		StartMain();

		// 0.1 s is 6 frames.
		Assert.True(Program.Run("wait 0.1"));
		// Run returns false only when a frame ends with the quit flag set, and Application.Quit is
		// what sets it.
		Assert.False(Program.Run("key Escape"));
	}

	[Fact]
	public void TheLoaderPrintsWhatIsWrongWithALine()
	{
		Program.Begin();
		// StartRun does not clear the asset table, so this song stays registered for the loader
		// scene.
		Engine.RegisterAsset("Levels/Song9/song", new TextAsset("Ins1\n1:xxxxxxxxxxxxxxxxx|\n2:xxxxxxxx|xxxxxxxx|\n3-xxxxxxxxxxxxxxxx|"));
		Engine.RegisterScene("loader", () => {
			var grid = new GameObject("Grid").AddComponent<GridManager>();
			grid.songNum = 9;
			grid.numInstruments = 1;
			grid.size = new Vector2Int(4, 2);
			grid.gameObject.AddComponent<PatternManager>();
		});
		Engine.StartRun("loader");
		// Capturing starts after StartRun, so only the one frame's output is searched.
		var output = Output();

		// The loader's grid receives Start in this frame.
		Engine.RunFrame(new Vector3(), false);

		Assert.Contains("Bar too long at 2:18", output.ToString());
		Assert.Contains("Bar ends to early at 3:10", output.ToString());
		Assert.Contains("error: Missing colon. Line 4", output.ToString());
	}
}
