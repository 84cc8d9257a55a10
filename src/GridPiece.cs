/*
 * Makes a draggable block that covers len bars in a GridManager. It registers itself on Start and
 * picks its detail sprite by its own name: first from the Resources root, then from the song's
 * sprites folder. Pressing the mouse lifts it out of the grid and draws it above other pieces.
 * Dragging moves it by the mouse offset, and releasing hands it back to the grid to snap or
 * revert. All three mouse handlers do nothing once the level is complete.
 */
using UnityEngine;
using Coplanar;

public class GridPiece : MonoBehaviour
{
	public GridManager gridManager;
	public int len;

    SpriteRenderer detailSr;

	bool moving;
	Vector2 moveMouseStart;
    Vector2 movePieceStart;

    void Awake()
    {   
        // The first child must carry the SpriteRenderer that shows the detail sprite.
        detailSr = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }

    public void Register()
    {
        gridManager.Register( this );
    }

	// Start is called before the first frame update
	void Start()
	{
		Register();

        Sprite sprite = (Sprite) Resources.Load( name, typeof(Sprite) );

        if(sprite == null)
        {
            sprite = (Sprite) Resources.Load( $"Levels/song{gridManager.songNum}/sprites/{name}", typeof(Sprite) );
        }

        detailSr.sprite = sprite;
    }

	// Update is called once per frame
	void Update()
	{
	}


	void OnMouseDown()
	{
        if(LevelState.I.levelComplete) return;

		StartMove();

        // These overwrite the screen-space moveMouseStart set in StartMove, so OnMouseDrag works
        // in grid-relative units.
        movePieceStart = transform.localPosition;
        moveMouseStart = gridManager.MousePos;
	}

	void OnMouseUp()
	{
        if(LevelState.I.levelComplete) return;

		StopMove();
	}       

	void OnMouseDrag()
	{
        if(LevelState.I.levelComplete) return;

        transform.localPosition = movePieceStart + (gridManager.MousePos - moveMouseStart);
	}

	public void StartMove()
	{
		moving = true;
		gridManager.StartMove( this );
		// Renders the dragged piece above the resting pieces, which use 0 and 1.
		GetComponent<SpriteRenderer>().sortingOrder = 10;
        this.detailSr.sortingOrder = 11;

        moveMouseStart = Input.mousePosition;
	}

	public void StopMove()
	{
		gridManager.StopMove( this );
		moving = false;
		GetComponent<SpriteRenderer>().sortingOrder = 0;
        this.detailSr.sortingOrder = 1;
	}
}
