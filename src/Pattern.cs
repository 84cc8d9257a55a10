using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// One tile's note data plus one audio clip per instrument lane.
/// </summary>
public class Pattern : MonoBehaviour
{
	public int length_bars;

    // each array element corresponds to a GridManager.numInstruments lane
    // index 0:     unused
    // index 1+:    the track for each instrument lane
	public AudioClip[] clips;

	public class NotePattern
	{
        public NotePattern(int len)
        {
            steps = new bool[len];
        }

        public NotePattern(bool[] src)
        {
            // The array is cloned, so later changes to src don't reach this pattern.
            steps = (bool[])src.Clone();
        }
		public bool[] steps;
	}

    public void Init( int lenBars, GridManager grid_ )
    {
        grid = grid_;
        // One row per note. SetNotePattern takes 1-based note numbers.
        notePatterns = new NotePattern[PatternManager.NUM_NOTES];
        length_bars = lenBars;
    }

    [SerializeField] GridManager grid;

	NotePattern [] notePatterns; // One pattern per note

	// Start is called before the first frame update
	void Start()
	{
        clips = new AudioClip[grid.numInstruments+1];

		// For each lane, load the appropraite track
		for( int i=0; i<grid.numInstruments; i++ )
		{
            // For piece Inst1A, lane 3 and song 2, the path is Levels/song2/Inst1A_3.
            string fileName = string.Format( "Levels/song{2}/{0}_{1}", name, i+1, grid.songNum );
			clips[i+1] = Resources.Load( fileName ) as AudioClip;

            if( clips[i+1] == null )
            {
				Debug.LogErrorFormat("Failed to load {0}", fileName );
            }
		}	
	}

	public void SetNotePattern(int i_1, NotePattern notePattern)
	{
		notePatterns[i_1-1] = notePattern;
	}

    internal int GetInst()
    {
        // The lane is the row the tile sits in, so moving a tile changes which clip it plays.
        return grid.RoundWorldToGrid(transform.localPosition).y;
    }

    internal AudioClip GetClip(int inst)
    {
        if(inst < 0 || inst >= clips.Length)
        {
            return null;
        }

        return clips[inst];
    }

	public List<int> GetNotes( int step )
    {
        var notes = new List<int>();

        for(int i=0; i<PatternManager.NUM_NOTES; i++)
        {
            // Steps past the end of a note row count as silent.
            if(step < notePatterns[i].steps.Length && notePatterns[i].steps[step])
            {
                notes.Add(i);
            }
        }

        return notes;
	}
}
