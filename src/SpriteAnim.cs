using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Flips a UI Image through sprites in time with the music player's beat position.
/// </summary>
public class SpriteAnim : MonoBehaviour
{
	public Sprite[] sprites;
	float st;
	public float offset;

    Image image;

    public MusicPlayer mp;


    // Start is called before the first frame update
    void Start()
    {
		st = Time.time;
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        double beatPos = mp.beatPos;

        // 2 beats for every frame
		int frame = (int)( 2* beatPos/mp.secsPerBeat + offset );

		// Modulo wraps the frame count around the sprite list, a negative one (before the start) too.
		image.sprite = sprites[ (frame % sprites.Length + sprites.Length) % sprites.Length ];
    }
}
