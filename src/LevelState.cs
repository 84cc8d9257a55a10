/*
 * Holds level-completion state and an audio clip; Escape quits the application.
 */
using UnityEngine;

public class LevelState : Coplanar.SingletonMono<LevelState>
{
    public bool levelComplete = false;
    public AudioClip fullTrackClip;

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}
}
