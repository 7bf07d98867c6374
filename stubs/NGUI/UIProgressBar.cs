// Stand-in for NGUI's UIProgressBar: a value from 0 to 1; onChange runs when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float clamped = Mathf.Clamp01(value);
			if (mValue != clamped)
			{
				mValue = clamped;
				EventDelegate.Execute(onChange);
			}
		}
	}
}
