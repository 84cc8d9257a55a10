/*
 * Schedules bar-by-bar playback of two grids against the audio DSP clock. Shortly before each bar
 * boundary it finds the patterns starting in that bar, queues their clips with PlayScheduled on a
 * pool of AudioSources, and records them so their steps can be sent to the visualizer as they
 * pass. The live grid is audible until the level is complete; the correct grid never plays audio
 * and only drives the visualizer. Stop resets nextBar and the playing lists, and each wrap to bar
 * 0 advances startTime by one loop length. On completion the mixer fades out, a full-track clip is
 * scheduled, and two beats later the loop restarts with the monster shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Coplanar;
using UnityEngine.Audio;

public class MusicPlayer : SingletonMono<MusicPlayer>
{
	public GameObject playhead;
	public GameObject sourcesRoot;

	List<AudioSource> sources = new List<AudioSource>();

	public double bpm;
	public int numSources;	

	public Visualizer visualizer;
	/// <summary>
	/// How far ahead of a bar boundary its clips are scheduled.
	/// </summary>
	const float CUE_TIME = 0.1f;
	const int sampleRate = 44100;


	public double secsPerBeat;
	double secsPerStep;

	public GridManager liveGrid;
	public GridManager correctGrid;

	bool playing;

	/// <summary>
	/// DSP time at which bar 0 of the current loop starts.
	/// </summary>
	double startTime;
	int nextBar;  // The next bar index whose clips will be played
	int nextSrc; // The next AudioSource we'll cycle to

	bool playheadStarted;


	PatternPlayingState correctPlayingState = new PatternPlayingState();
	PatternPlayingState livePlayingState = new PatternPlayingState();

    // Which beat the song is currently on. Range [0,inf]
    public double beatPos; 

    public GameObject monster;

    public AudioMixer mixer;
    public float fadeOutTime;        
    public float fadedb;

    double riserStartTime;
    double postRiserStartTime;
    bool shouldPlayPostRiser;

    /// <summary>
    /// Previous frame's dspTime, used only to log if the clock ever runs backwards.
    /// </summary>
    double lastDspTime = -1;

	void Awake()
	{
		// At 120 bpm this gives 0.5 s per beat and 0.125 s per step.
		secsPerBeat = 60.0/bpm;
		secsPerStep = secsPerBeat / PatternManager.STEPS_PER_BEAT;

		for( int i=0; i<numSources; i++ )
		{
			// The pool size is fixed here; PlayClip cycles through it.
			var src = Instantiate(Config.I.musicSourcePrefab).GetComponent<AudioSource>();
			src.transform.SetParent(sourcesRoot.transform);
			sources.Add( src );
		}		


        SetPlayheadPos(0);
	}

    IEnumerator Start()
    {
        yield return new WaitForSeconds(0.2f);
        Play();
    }

	public void Play()
	{
		Play(AudioSettings.dspTime + CUE_TIME);
	}

	public void Play(double startTime_)
	{
        Debug.LogFormat( $"Play {startTime_}" );
		Stop(true);

		playing = true;
		startTime = startTime_;
	}

    /// <summary>
    /// Unlike Play, this does not stop the sources, so the full track scheduled at completion keeps
    /// playing.
    /// </summary>
    void PlayPostRiser(double startTime_)
    {
        livePlayingState.Clear();
        correctPlayingState.Clear();
        playing = false;
		nextBar = 0;
        playheadStarted = false;
        SetPlayheadPos(0);

        Debug.Log("PlayPostRiser");

        playing = true;
		startTime = startTime_;
        SetPlayheadPos(0);
        playheadStarted = false;

        monster.SetActive(true);
    }

	public void StopButton()
	{
        if(LevelState.I.levelComplete) return;
		Stop();
	}

	public void RestartButton()
	{
        if(LevelState.I.levelComplete) return;

        Play();
	}



	void StopAllClips()
	{
		foreach( var src in sources )
		{
			src.Stop();
		}	
	}

	/// <summary>
	/// With movePlayhead false the playhead stays where it is. The loop state is still reset.
	/// </summary>
	public void Stop(bool movePlayhead = true)
	{
		StopAllClips();

		livePlayingState.Clear();
		correctPlayingState.Clear();

		playing = false;
		nextBar = 0;

		playheadStarted = false;

		if(movePlayhead)
		{
			SetPlayheadPos(0);
		}
	}



	/// <summary>
	/// Returns elapsed bars since startTime, negative during the CUE_TIME lead-in. It also stores
	/// the beat position in the public beatPos. At 120 bpm, 3 s after start gives beatPos 6 and bar
	/// 1.5.
	/// </summary>
	double BarPos()
	{		
		double dspPos = AudioSettings.dspTime - startTime;
		beatPos = (dspPos / secsPerBeat);

		return (beatPos/PatternManager.BEATS_PER_BAR);
	}
	
	public void Update()
	{     
        double dspTime = AudioSettings.dspTime;
        if(dspTime < lastDspTime)
        {
            Debug.LogError("Dsp wrapped");
        }
        lastDspTime = dspTime;

        // Unlike the stop and restart buttons, these keys are not blocked after completion.
        if(Input.GetKeyDown(KeyCode.Space)) Play();
        if(Input.GetKeyDown(KeyCode.LeftControl)) Play();

		if( playing )
		{
			double playedTime = AudioSettings.dspTime-startTime;
			double nextBarTime = nextBar*PatternManager.BEATS_PER_BAR*secsPerBeat;

			// At 120 bpm a bar lasts 2 s, so bar 3 (due at 6 s) is scheduled once more than 5.9 s
			// have played.
			if( playedTime > nextBarTime -CUE_TIME )
			{
				// Reached last bar. Last clip is now playing. Loop back to start
				if( nextBar == liveGrid.size.x )
				{
					nextBar = 0;

					// Increases loop time by the projected elapsed time.
					// Clips might deviate a bit, but no more than CUE_TIME
					startTime += liveGrid.size.x * secsPerBeat * PatternManager.BEATS_PER_BAR; 
				}
				
				PlayPatterns( liveGrid, nextBar, nextBarTime, livePlayingState, !LevelState.I.levelComplete );

				PlayPatterns( correctGrid, nextBar, nextBarTime, correctPlayingState, false );

				nextBar++;
			}

			// Adding size.x before the modulo keeps small negative positions in range: with 8
			// bars, -0.05 becomes 7.95.
			float barPos = ((float)BarPos() + liveGrid.size.x) % liveGrid.size.x;

			// Keeps the playhead at 0 until the scheduled start is actually reached.
			if(BarPos() > 0)
			{
				playheadStarted = true;
			}

			if(playheadStarted)
			{
				SetPlayheadPos(barPos);
			}
				

			UpdatePlayingPatterns( livePlayingState, false );
			UpdatePlayingPatterns( correctPlayingState, true );
		}

        // Starts the post-riser loop once its start is within 0.2 s, and only once per completion.
        if(postRiserStartTime - AudioSettings.dspTime < 0.2 && shouldPlayPostRiser && LevelState.I.levelComplete)
        {
            PlayPostRiser( postRiserStartTime );
            shouldPlayPostRiser = false;
        } 


	}

	/// <summary>
	/// Converts each pattern's elapsed time to a step number and sends a step's notes to the
	/// visualizer the first time that step is seen. A pattern is dropped after its last step: for a
	/// 2-bar pattern, step 31.
	/// </summary>
	void UpdatePlayingPatterns( PatternPlayingState playingState, bool correct )
	{
        var toRemove = new List<PatternPlayInst>();

		foreach( var pi in playingState.playingPatterns )
		{
			double time = AudioSettings.dspTime - pi.dspStartTime;
			if(time > 0)
			{
				// 0.3 s into a pattern at 0.125 s per step gives step 2.
				int step = (int)( time / secsPerStep );
				if(step != pi.lastStep)
				{
                    var notes = pi.pattern.GetNotes( step );

                    if(notes.Count > 0)
                    {
						visualizer.PlayNotes( pi.inst, notes, correct );				
                    }

					pi.lastStep = step;

					if(step == pi.pattern.length_bars*PatternManager.STEPS_PER_BAR-1)
					{
                        toRemove.Add(pi);
					} 
				}
			}
		}

        // Removal is deferred because changing the list inside the foreach above would throw.
        foreach(var pi in toRemove)
        {
            playingState.playingPatterns.Remove(pi);
        }
	}

    class PatternPlayingState
    {
        public void PlayPattern( Pattern pattern, double dspStartTime )
        {
            playingPatterns.Add(new PatternPlayInst
            {
                pattern = pattern,
                dspStartTime = dspStartTime,
                inst = pattern.GetInst()
            });
        }

        public void Clear()
        {
            playingPatterns.Clear();
        }

        public List<PatternPlayInst> playingPatterns = new List<PatternPlayInst>();
    }

    class PatternPlayInst
    {
        public Pattern pattern;
        public double dspStartTime;
        public int inst;
        /// <summary>
        /// Starting at -1 makes step 0 count as new.
        /// </summary>
        public int lastStep = -1;
    }

	void PlayPatterns( GridManager grid, int nextBar, double nextBarTime, PatternPlayingState playingState, bool playMusic )
	{
		foreach( var pat in grid.GetStartingPatterns(nextBar) )
		{
            int instNum = pat.GetInst();
            // Row 0 is skipped, so patterns resting there never sound or reach the visualizer.
            if(instNum == 0) continue;

			// Uses the parameter, which is already 0 after a loop wrap, together with the advanced
			// startTime, so the first bar of the new loop lands exactly one loop length after the
			// previous one.
			double noteTime = nextBar*PatternManager.BEATS_PER_BAR*secsPerBeat;

            playingState.PlayPattern( pat, noteTime + startTime );

            if(playMusic)
            {
                AudioClip clip = pat.GetClip( instNum );
                if(clip)
                {
                    PlayClip( clip, noteTime + startTime );
                }
            }
		}
	}

	// Play an audio clip at specified time
	private void PlayClip( AudioClip clip, double time )
	{
		// Round-robin over the pool; after the last source it wraps to index 0.
		sources[nextSrc].clip = clip;
		sources[nextSrc].PlayScheduled( time );

		nextSrc = (nextSrc+1)%sources.Count;
	}

    public void OnGameFinished()
    {
        StartCoroutine(OnGameFinished_CR());
    }

    /// <summary>
    /// Lerps the mixer's "volume" parameter from 0 to fadedb over fadeOutTime, measured with
    /// Time.time, which follows the time scale.
    /// </summary>
    IEnumerator OnGameFinished_CR()
    {
        // Fade out instruments
        float startTime = Time.time;
        float f = Time.time - startTime;

        while(f<fadeOutTime)
        {
            mixer.SetFloat("volume", Mathf.Lerp(0, fadedb, f/fadeOutTime));
            yield return null;
            f = Time.time - startTime;
        }

        yield return new WaitForSeconds(0.4f);

        StopAllClips();

        // Restores the level for the full track, which bypasses the faded grid audio.
        mixer.SetFloat("volume", 1);

        riserStartTime = AudioSettings.dspTime + 0.2;
        // The post-riser loop starts two beats after the full track, 1 s later at 120 bpm.
        postRiserStartTime = riserStartTime + secsPerBeat * 2;
        Debug.LogFormat($"riserStartTime {riserStartTime}  postRiserStartTime{postRiserStartTime}");
        shouldPlayPostRiser = true;

        PlayClip( LevelState.I.fullTrackClip, riserStartTime );
    }

	// Pos in bars
	void SetPlayheadPos( float barPos )
	{
		// Offsets the playhead half a bar left of the given bar position.
		playhead.transform.localPosition = liveGrid.ToWorldF( new Vector2( barPos-0.5f, 0 ) );
	}
}
