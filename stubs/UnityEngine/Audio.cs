// A stand-in for the Unity engine: clips, sources and the DSP clock. The engine's audio device
// (Engine.PlayAudio) prints each clip that starts.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public static class AudioSettings
	{
		public static double dspTime
		{
			get { return Time.frameCount / 60.0; }
		}
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
		internal AudioClip scheduledClip;
		internal double startTime;

		// A time that has passed starts the clip at once.
		public void PlayScheduled(double time)
		{
			scheduledClip = clip;
			startTime = System.Math.Max(time, AudioSettings.dspTime);
			if(!Engine.scheduled.Contains(this)) Engine.scheduled.Add(this);
		}

		public void Stop()
		{
			Engine.scheduled.Remove(this);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			values[name] = value;
			return true;
		}
	}
}
