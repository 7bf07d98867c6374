/*
 * Pops a score label onscreen: it scales in from ten times size, holds for one second, then
 * flattens vertically and is parked far away until the next Show.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class RapidSequenceCutIn : MonoBehaviour {
	public UILabel scoreLabel;

	private Vector3 origPos;
	
	/// <summary>
	/// Parking position that hides the cut-in.
	/// </summary>
	private Vector3 divertPos = new Vector3(9999f, 9999f, 0f);
	
	private IEnumerator currentShowCoroutine;

	// Use this for initialization
	void Start () {
	
		origPos = transform.localPosition;
		this.Reset ();
	}
	
	public void Show (string str) {
		scoreLabel.text = str;
		// While a showing runs, only the text changes; the animation is not restarted.
		if (currentShowCoroutine != null) {
			return;
		}
		
		currentShowCoroutine = this._Show ();
		StartCoroutine(currentShowCoroutine);
	}
	
	IEnumerator _Show () {
		iTween.Stop (this.gameObject);
		transform.localPosition = origPos;
		transform.localScale = Vector3.one;
		iTween.ScaleFrom(this.gameObject, iTween.Hash("scale", new Vector3(10f, 10f, 1f),
			"islocal", true, "time", 0.125f, "easetype", iTween.EaseType.easeOutExpo));
		
		yield return new WaitForSeconds(1f);
		
		iTween.ScaleTo(this.gameObject,iTween.Hash("y",0.001f,
			"islocal",true,"time",0.125f, "easetype", iTween.EaseType.easeOutExpo, "oncomplete","Reset"));
		
		// Cleared before the flatten tween ends, so a Show then restarts from the top.
		currentShowCoroutine = null;
	}
	
	void Reset () {
		transform.localPosition = divertPos;
		transform.localScale = Vector3.one;
	}
}
