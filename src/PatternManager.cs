using System;
using System.Collections.Generic;
using System.IO;
using MiscUtil.IO;
using UnityEngine;
using Coplanar;

using System.Linq;

// This class is responsible for loading the riddle file and randomly sorting the riddle pieces
// This class name is a bit of a lie and feels a bit mismatched

// A bar is a vertical set of 4*4 notes, per instrument
// A beat is the 4 notes in a quarter of a bar
// A step is one tick sound. One bar has 16 steps, one beat 4 steps
public class PatternManager : MonoBehaviour
{
	GridManager gridManager;
	PatternManager correctGrid;

	// Time durations
	public const int STEPS_PER_BAR = 16;
	public const int BEATS_PER_BAR = 4;
	public const int STEPS_PER_BEAT = 4;

	// Record dividers
	public const char BAR_SEPARATOR = '|';
	public const char PATTERN_SEPARATOR = '#';

	// value for all other chars
	public const int NUM_NOTES = 6;

	void Awake()
	{
		gridManager = GetComponent<GridManager>();            
	}

	// Start is called before the first frame update
	void Start()
	{
		// LoadFinished runs only after every piece has been created, so a shuffle sees all of
		// them.
		string path = string.Format( "Levels/Song{0}/song", gridManager.songNum );
		LoadFile( Resources.Load<TextAsset>(path) );
		gridManager.LoadFinished();
	}     

	/// <summary>
	/// Splits a line into note patterns at '#'. A '|' only checks bar length. Any character other
	/// than a space is a note. For example, "x" plus 15 spaces, then "#", then 16 more characters
	/// gives two 16-step patterns.
	/// </summary>
	Pattern.NotePattern [] ParseLine( string line, int lineNum )
	{
		int numBars = line.Length / STEPS_PER_BAR;
		int barOffset = 0;

		var patterns = new List<Pattern.NotePattern>();
		var steps = new List<bool>();

		for( int i=0; i < line.Length; i++ )
		{
			char c = line[i];

			bool barEnd = c == BAR_SEPARATOR;
			bool pattEnd = c == PATTERN_SEPARATOR;

			if(barEnd || pattEnd)
			{
				if(barOffset%STEPS_PER_BAR != 0)
				{
					// i+2 is the position in the line before its two-character prefix was
					// stripped.
					Debug.LogFormat( "Bar ends to early at {0}:{1}", lineNum, i+2 ); 
				}

				if(pattEnd)
				{
					patterns.Add( new Pattern.NotePattern( steps.ToArray() ) );
					steps.Clear();
				}

				barOffset = 0;
			}
			else
			{
				bool note = c!= ' ';
				steps.Add( note );

				barOffset++;
				if( barOffset > STEPS_PER_BAR )
				{
					Debug.LogFormat( "Bar too long at {0}:{1}", lineNum, i+2 );
				}
			}
		}

		if(barOffset%STEPS_PER_BAR != 0)
		{
			Debug.LogFormat( "Line doesn't end with complete bar {0}", lineNum );
		}

		// A final pattern without a closing '#' is still kept.
		if(steps.Count > 0)
		{
			patterns.Add( new Pattern.NotePattern( steps.ToArray() ) );
		}

		return patterns.ToArray();
	}     

	Pattern CreatePattern( int lenSteps, Vector2Int gridPos, int instNum, int patternNum )
	{
		// Lengths are floored to whole bars, so 20 steps loads the 1BarPattern prefab.
		int lenBars = lenSteps/STEPS_PER_BAR;
		var path = string.Format( "Prefabs/{0}BarPattern", lenBars );
		var go = Instantiate( Resources.Load<GameObject>(path), transform );
		var patt = go.AddComponent<Pattern>();
		patt.Init( lenBars, gridManager );
		var gridPiece = go.AddComponent<GridPiece>();
		gridPiece.gridManager = gridManager;
		gridPiece.transform.localPosition = gridManager.ToWorld( gridPos );
		// Names look like Inst2A, Inst2B: the instrument, then a letter for the pattern index.
		// Clips, sprites and the win check all look pieces up by this name.
		gridPiece.name = String.Format( "Inst{0}{1}", instNum, Convert.ToChar( 'A'+patternNum ) );
		gridPiece.len = lenBars;

		return patt;
	}

	void LoadFile( TextAsset file )
	{
		// File format: an "InsN" header per instrument, then one "n:..." line per note. N and n
		// are single digits, and n starts at 1.
		int inst = -1;
		int note = 0;
		int curPatternNum = -1;
		int numPatternsInFile = -1;
		var lensSteps = new List<int>();

		var patterns = new List<Pattern>();

		int lineNum = 0;
		foreach(string line in new LineReader( () => new StringReader( file.text ) ))
		{
			lineNum++;

			if(string.IsNullOrWhiteSpace(line))
			{
				continue;
			}

			// Start of new instrument line?
			if(line.StartsWith( "Ins" ))
			{
				inst = int.Parse(line.Substring( 3, 1 ));

				note = 0;

				curPatternNum++;

				patterns.Clear();
				lensSteps.Clear();
				numPatternsInFile = -1;
			}
			else
			{
				note=int.Parse(line.Substring(0,1));

				if(line[1] != ':')
				{
					Debug.LogErrorFormat("Missing colon. Line {0}", lineNum);
				}

				Pattern.NotePattern [] notePatterns = ParseLine( line.Substring( 2 ), lineNum );

				// First pass
				if(numPatternsInFile == -1)
				{
					// The first note line sets the pattern count and lengths and creates the
					// pieces. Later lines only fill note rows.
					numPatternsInFile = notePatterns.Length;

					int startBarOffset = 0;

					for( int p=0; p<numPatternsInFile; p++ )
					{
						var patt = CreatePattern( notePatterns[p].steps.Length, new Vector2Int( startBarOffset, inst ), inst, p );
						patterns.Add( patt );
						lensSteps.Add( notePatterns[p].steps.Length );
						patt.SetNotePattern( note, notePatterns[p] );
								
						// Pieces are laid out left to right. Patterns of 32 and 16 steps start at
						// bars 0 and 2.
						startBarOffset += notePatterns[p].steps.Length/STEPS_PER_BAR;
					}
				}
				else
				{
					// Later note lines must split into the same patterns, with the same lengths,
					// as the first line. Mismatches are only logged.
					if(numPatternsInFile != notePatterns.Length)
					{
						Debug.LogErrorFormat("Wrong num patterns. Line {0}", lineNum);
					}

					for( int i=0; i<Math.Min(numPatternsInFile, notePatterns.Length); i++ )
					{
						if(notePatterns[i].steps.Length != lensSteps[i])
						{
							Debug.LogErrorFormat("Pattern wrong len. Line {0}", lineNum);
						}

						patterns[i].SetNotePattern( note, notePatterns[i] );
					}
				}
			}
		}



		
	} 

	// Update is called once per frame
	void Update()
	{
		
	}
}
