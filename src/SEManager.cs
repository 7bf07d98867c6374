using UnityEngine;

/// <summary>
/// The sound effects, set in the scene.
/// </summary>
public class SEManager : UniqueNameMonoBehaviour<SEManager> {
	public AudioSource next;
	public AudioSource prev;
	public AudioSource submit;
	public AudioSource getCoin;
	public AudioSource patternFail;
	public AudioSource itemGood;
	public AudioSource itemBad;
	public AudioSource trKeyOK;
	public AudioSource trKeyNG;
}
