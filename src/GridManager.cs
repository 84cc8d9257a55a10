/*
 * Keeps a grid of rows by bars in which each cell holds the GridPiece covering it, and converts
 * between grid coordinates and local positions using barXStep and rowYStep. Pieces fill their
 * cells when they register. They leave their cells when a drag starts. On drop they take the new
 * cells if these are free, or else go back to where the drag began. After each drop the cell
 * contents are compared by name against correctGrid to detect a solved level. MusicPlayer reads
 * bar columns through GetStartingPatterns, and LoadFinished can lay the patterns out at random
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Coplanar;

public class GridManager : MonoBehaviour
{
	public GridManager correctGrid;
	public bool shuffle;

	// size in bars
	public Vector2Int size;
	public int songNum;
	public int numInstruments;
	public bool alwaysSnap;

	/// <summary>
	/// One generator shared by every grid instance, used only by ShuffleList.
	/// </summary>
	static System.Random rng = new System.Random();
	
	public class Row
	{
        public GridPiece[] cells;

		public Row(int len)
		{
			cells = new GridPiece[len];
		}
	}

	public float rowYStep;
	public float barXStep;

	// GridPieces are considered not in the grid when they're being moved
	GridPiece movingPiece;
	/// <summary>
	/// Cell where the current drag began; StopMove falls back to it when the drop cell is taken or
	/// out of range.
	/// </summary>
	Vector2Int moveStart;

	/// <summary>
	/// Indexed rows[y].cells[x]; a piece of length n is stored in n consecutive cells of one row.
	/// </summary>
	Row[] rows;

	void Awake()
	{
		InitRows ();
	}

	/// <summary>
	/// Rebuilds every row empty, so any pieces already emplaced are forgotten.
	/// </summary>
	void InitRows()
	{
		rows = new Row[ size.y ];

		for( int i=0; i<size.y; i++ )
		{
			rows[i] = new Row(size.x);

			for( int j=0; j<size.x; j++ )
			{
				rows[i].cells[j] = null;
			}
		}
	}

    public void LoadFinished()
    {
        if(shuffle)
        {
            Shuffle();
        }
    }

	/// <summary>
	/// In-place Fisher-Yates: each pass swaps position n with a random index from 0 to n, working
	/// down from the end.
	/// </summary>
	public static void ShuffleList<T>(IList<T> list)
	{  
		int n = list.Count;  
		while (n > 1) 
		{  
			n--;  
			int k = rng.Next(n + 1);  
			T value = list[k];  
			list[k] = list[n];  
			list[n] = value;  
		}
	}

	// Try to place the patterns in the grid. If they don't fit try again
	void Shuffle()
	{		
		var pieces = GetComponentsInChildren<Pattern>().ToList();
		InitRows();

		// Make 10 attempts
		bool shuffleFail = false;
		for( int attempts=0; attempts<10; attempts++ )
		{
			shuffleFail = false;
			var cur = new Vector2Int(0,numInstruments);

			ShuffleList( pieces );

			foreach( var piece in pieces )
			{
				int barLen = piece.length_bars;

				// Next line?
				if( cur.x + barLen > size.x )
				{
					cur.x = 0;
					cur.y--;

					// Out of space
					if( cur.y < 0 )
					{					
						shuffleFail = true;
						break;
					}
				}

				// Set the position
				piece.transform.localPosition = ToWorld( cur );			

				cur.x += barLen;
			}

			if(!shuffleFail)
			{
				break;
			}
			else
			{
				Debug.LogWarning( "Shuffle didn't fit" );
			}
		}

		// Rounds every child piece onto its nearest cell and sets its row alpha.
		foreach( var piece in GetComponentsInChildren<GridPiece>() )
		{
			SnapPiece( piece );			
		}

	}

    /// <summary>
    /// Rejects any span that leaves the grid, then requires every covered cell to be null. With
    /// size.x 4, a 2-bar piece at x=3 fails because 3+2 &gt; 4.
    /// </summary>
    public bool IsFreeAndValid(Vector2Int pos, int len)
    {
        if( pos.y < 0 || pos.y >= size.y ||
			pos.x < 0 || pos.x+len > size.x )
		{
			return false;
		}

		bool free = true;

		for( int j=pos.x; j<pos.x+len; j++ )
		{
			free &= (rows[pos.y].cells[j] == null);
		}

		return free;
    }

	// Convert world pos (in gameobject local space) to grid coords where 0, 0 is the central square
	public Vector2Int RoundWorldToGrid(Vector2 a)
	{
		// With barXStep 2, x = 3.1 becomes 1.55 and rounds to column 2.
		float x = a.x/barXStep;
		float y = a.y/rowYStep;
		return new Vector2Int( Mathf.RoundToInt(x), Mathf.RoundToInt(y) );
	}

	/// <summary>
	/// Writes without bounds or overlap checks; passing null clears the span.
	/// </summary>
	void Emplace( GridPiece p, Vector2Int pos, int len )
	{
		for( int i=0; i<len; i++ )
		{
			rows[ pos.y ].cells[ pos.x + i ] = p;
		}
	}

	// Piece was placed into the grid
	public void Register( GridPiece piece )
	{
		var gridPos = RoundWorldToGrid( piece.transform.localPosition );

		Emplace( piece, gridPos, piece.len );

		SnapPiece( piece );
	}

	/// <summary>
	/// Must run while the piece is still at its registered position, because Remove finds its cells
	/// from the current transform.
	/// </summary>
	public void StartMove( GridPiece piece )
	{
		movingPiece = piece;
		moveStart = RoundWorldToGrid( piece.transform.localPosition );
		Remove( piece );
	}

	public void StopMove( GridPiece piece )
	{
        var gridPos = RoundWorldToGrid( piece.transform.localPosition );

		Vector2Int newPos;
		// An occupied or off-grid drop puts the piece back into its starting cells.
		if( IsFreeAndValid( gridPos, piece.len ) )
		{
			Emplace( piece, gridPos, piece.len );
			newPos = gridPos;
		}	
		else
		{
			Emplace( piece, moveStart, piece.len );
			newPos = moveStart;
		}

		piece.transform.localPosition = ToWorld( newPos );
		
		SnapPiece( piece );

		CheckIfCorrect();
	}

	/// <summary>
	/// Compares rows 1 through numInstruments cell by cell by piece name; two empty cells match,
	/// and row 0 is not compared. A multi-bar piece is compared once for every cell it covers.
	/// </summary>
	void CheckIfCorrect()
	{
		// No correct grid - no riddle solving
		if(!correctGrid) return;

		bool match = true;

		int len = numInstruments;

		for( int i=0; i<len; i++ )
		{
			for( int j=0; j<size.x; j++ )
			{
				match &= ( rows[i+1].cells[j]?.name == correctGrid.rows[i+1]?.cells[j]?.name );
			}
		}

		if(match)
		{
			OnCorrect();
		}
	}

	/// <summary>
	/// Setting levelComplete stops further drags and grid audio. The music player then runs its
	/// fade-and-finish sequence.
	/// </summary>
	void OnCorrect()
	{
		LevelState.I.levelComplete = true;
		MusicPlayer.I.OnGameFinished();
	}
	 
	public Vector3 ToWorld( Vector2Int pos )
	{
		return new Vector3(pos.x*barXStep, pos.y*rowYStep, 0);
	}

    /// <summary>
    /// Accepts fractional coordinates, so MusicPlayer can place the playhead between bars.
    /// </summary>
    public Vector3 ToWorldF( Vector2 pos )
	{
		return new Vector3(pos.x*barXStep, pos.y*rowYStep, 0);
	}

	public void SnapPiece( GridPiece piece )
	{
		var p = RoundWorldToGrid(piece.transform.localPosition);

		piece.transform.localPosition = ToWorld(p);

		var color = Color.white;

		// Row 0 is shown half transparent; MusicPlayer skips patterns there.
		if(p.y == 0)
		{
			color.a = 0.5f;
		}
		else
		{
			color.a = 1f;
		}

		piece.GetComponent<SpriteRenderer>().color = color;
	}


	/// <summary>
	/// Clears cells from the piece's current position, so it has to be called before the piece
	/// moves.
	/// </summary>
	void Remove( GridPiece piece )
	{
		var gridPos = RoundWorldToGrid( piece.transform.localPosition );
		Emplace( null, gridPos, piece.len );
	}

	public Vector2 MousePos
	{
		get {
            // Subtracts the grid's world position to give a grid-relative offset, which GridPiece
            // compares with its localPosition while dragging.
            return Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
		}
	}

    // Find the vertical stack at barIndex
	public List<Pattern> GetStartingPatterns(int barIndex)
	{
		var patts = new List<Pattern>();

		for( int i=0; i<size.y; i++ )
		{
			var piece = rows[i].cells[barIndex];
			// The origin check keeps a multi-bar piece from being returned again at each later bar
			// it covers.
			if( piece != null && RoundWorldToGrid( piece.transform.localPosition ) == new Vector2Int(barIndex,i) )
			{
                var patt = piece.GetComponent<Pattern>();
				patts.Add( patt );
			}
		}

		return patts;
	}

	void Start()
	{}

	// Update is called once per frame
	void Update()
	{
		// A piece of length n is snapped once for each of its n cells.
		if(alwaysSnap)
		{
			foreach(var row in rows)
			{
				foreach(var piece in row.cells)
				{
					if(piece)
					{
						SnapPiece( piece );
					}
				}
			}			
		}
	}
}
