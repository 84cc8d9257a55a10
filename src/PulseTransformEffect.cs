/*
 * Computes the same pulse intensity as PulseSource from Visualizer data. It then remaps that value
 * through Config's shared animation curve and smooths it over frames. The smoothed value sets a
 * uniform scale on the transform.
 */
using UnityEngine;

public class PulseTransformEffect : MonoBehaviour
{
	public Visualizer vis;
	public float offset;
	public int inst;
	public bool live;
	public bool scaleByNote;
	public float scale = 1;

    float smoothedValue;
    

    public int note = -1;

    public float scaleFrom;
    public float scaleTo;


    MeshRenderer mr;

	MaterialPropertyBlock props;
    public float lerpRate;
    // Start is called before the first frame update
    void Start()
    {
        mr = GetComponent<MeshRenderer>();
		props = new MaterialPropertyBlock();
    }

    // Update is called once per frame
    void Update()
    {
		float intensity = 0;

		// When onlyNewPulses is false, the else continues into the note == -1 test below, so
		// exactly one of the three branches adds to intensity.
		if(onlyNewPulses)
		{
			foreach(var pulse in vis.GetNewPulses(inst+1, live))
			{
				if(note == -1 || note == pulse)
				{
					intensity += NoteScale(pulse+1);
				}
			}
		}
		else
		
		// Average
		if(note == -1)
		{
			for( int i=0; i<PatternManager.NUM_NOTES; i++ )
			{
				intensity += (SineBump( vis.GetIntensity(inst+1, i, live) ))*NoteScale(i+1);
			}
		}
		else
		{
			// Specific note
			intensity += (SineBump( vis.GetIntensity(inst+1, note, live) )) * NoteScale(note+1);
		}

        intensity = Config.I.animCurve.Evaluate(intensity);

        // Moves a fraction deltaTime*lerpRate of the way toward the target each frame; a product
        // of 1 or more jumps straight there.
        smoothedValue = Mathf.Lerp(smoothedValue, intensity, Time.deltaTime * lerpRate);

        // scaleTo is a multiplier, not a target: scaleFrom 1, scaleTo 0.5 and a smoothed 0.4 give
        // scale 1.2.
        transform.localScale = Vector3.one * (scaleFrom + scaleTo * smoothedValue);
    }


	float SineBump( float x )
	{
        x = Mathf.Clamp(x, 0, 1 );
        return Mathf.Sin(x*Mathf.PI);
	}

	float NoteScale( float i )
	{
		if(scaleByNote) return i;
		return 1;
	}

    public bool onlyNewPulses;
}
