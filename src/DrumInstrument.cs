using UnityEngine;

/// <summary>
/// One drum part: its sample sits in the AudioSource on the same object, and each hit is queued on
/// the DSP clock.
/// </summary>
public class DrumInstrument : MonoBehaviour
{
	private AudioSource source;

	void Awake()
	{
		source = GetComponent<AudioSource>();
	}

	/// <summary>
	/// Starts the sample at dspTime; a hit still sounding is cut by the new one.
	/// </summary>
	public void PlayScheduled(double dspTime)
	{
		source.PlayScheduled(dspTime);
	}

	/// <summary>
	/// Ends the sample at dspTime; the closed and open hi-hats use it to cut each other.
	/// </summary>
	public void SetForceStop(double dspTime)
	{
		source.SetScheduledEndTime(dspTime);
	}
}
