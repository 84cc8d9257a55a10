/*
 * Drives a shader float on its MeshRenderer from Visualizer data for one instrument, passed as
 * inst+1, for either the live or the correct grid. With onlyNewPulses it adds a weight for each
 * pulse GetNewPulses returns. Otherwise it shapes the current intensity of every note, or of just
 * the chosen note, with SineBump. The result is written as intensity*scale + offset through a
 * MaterialPropertyBlock.
 */
using UnityEngine;

public class PulseSource : MonoBehaviour
{
	public Visualizer vis;
	public float offset;
	public int inst;
	public bool live;
	public bool scaleByNote;
	public float scale = 1;
	/// <summary>
	/// -1 means all notes; any other value selects that one note index.
	/// </summary>
	public int note = -1;
	public string uniformName = "_Pulse";
	public bool onlyNewPulses;

    MeshRenderer mr;

	MaterialPropertyBlock props;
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
		{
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
		}

		props.SetFloat(uniformName, intensity*scale + offset);
   		mr.SetPropertyBlock(props);
    }


	/// <summary>
	/// Clamps to 0..1 and maps through half a sine wave, giving 0 at both ends, about 0.707 at 0.25
	/// and a peak of 1 at 0.5.
	/// </summary>
	float SineBump( float x )
	{
        x = Mathf.Clamp(x, 0, 1 );
        return Mathf.Sin(x*Mathf.PI);
	}

	/// <summary>
	/// With scaleByNote set, higher notes weigh more: note index 5 is passed as 6.
	/// </summary>
	float NoteScale( float i )
	{
		if(scaleByNote) return i;
		return 1;
	}
}
