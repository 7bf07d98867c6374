// Stand-in for the engine's audio (AudioSource, AudioClip, AudioSettings, AudioListener, AudioMixer). No sound
// is made: a source keeps its play position on the same simulated clock as AudioSettings.dspTime, and what it
// plays and when goes to Runtime.OnSound (printed when Runtime.PrintSounds is on), so a run shows the beat.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }
		float[] data;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
			return true;
		}
	}

	public struct AudioConfiguration
	{
		public int sampleRate;
	}

	public static class AudioSettings
	{
		static AudioConfiguration configuration = new AudioConfiguration { sampleRate = 44100 };

		/// <summary>The audio clock: simulated seconds since start, unaffected by Time.timeScale.</summary>
		public static double dspTime { get { return Time.clock; } }
		public static AudioConfiguration GetConfiguration() { return configuration; }
		public static bool Reset(AudioConfiguration config) { configuration = config; return true; }
	}

	public static class AudioListener
	{
		public static bool pause;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake;

		// Playing from startDsp, where the clip position is startOffset; until endDsp when scheduled.
		bool playing, paused;
		double startDsp, endDsp = double.MaxValue;
		float startOffset, pausedAt;

		public bool isPlaying { get { Refresh(); return playing; } }

		public float time
		{
			get
			{
				Refresh();
				if (paused) return pausedAt;
				if (!playing) return 0f;
				return startOffset + (float)Math.Max(0, AudioSettings.dspTime - startDsp);
			}
			set
			{
				if (paused) { pausedAt = value; return; }
				if (!playing) return;
				startDsp = Math.Max(startDsp, AudioSettings.dspTime);
				startOffset = value;
			}
		}

		// A clip that ran out, or reached its scheduled end, stops and rewinds.
		void Refresh()
		{
			if (!playing) return;
			double now = AudioSettings.dspTime;
			bool ended = now >= endDsp || (clip != null && !loop && startOffset + (now - startDsp) >= clip.length);
			if (ended) { playing = false; startOffset = 0; endDsp = double.MaxValue; }
		}

		public void Play()
		{
			float from = paused ? pausedAt : 0f;
			Begin(AudioSettings.dspTime, from);
		}

		public void PlayScheduled(double dspTime) { Begin(dspTime, 0f); }

		void Begin(double at, float offset)
		{
			paused = false;
			playing = true;
			startDsp = at;
			startOffset = offset;
			endDsp = double.MaxValue;
			Runtime.Sound(gameObject.name, at);
		}

		public void SetScheduledEndTime(double dspTime) { endDsp = dspTime; }

		public void Stop()
		{
			playing = paused = false;
			startOffset = 0;
		}

		public void Pause()
		{
			if (!isPlaying) return;
			pausedAt = time;
			paused = true;
			playing = false;
		}

	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer;
	}
}
