/*
 * Shows and hides an alert by scaling it between zero and one. It starts hidden from Awake, and
 * repeated Show or Hide calls change nothing.
 */
using UnityEngine;

/// <summary>
/// フレーズの残り時間が少ないことを知らせる警告。毎ステップ呼ばれるので、表示中の再表示は何もしない
/// </summary>
public class AlertPanel : MonoBehaviour
{
	private bool isShowing = false;

	void Awake()
	{
		transform.localScale = Vector3.zero;
	}

	public void Show()
	{
		if (isShowing) return;
		isShowing = true;
		transform.localScale = Vector3.one;
	}

	public void Hide()
	{
		if (!isShowing) return;
		isShowing = false;
		transform.localScale = Vector3.zero;
	}
}
