/*
 * Scales a pause panel in and out with 0.2-second linear iTween tweens that ignore Time.timeScale,
 * and passes the resume button's click on to the callback given to Show.
 */
using UnityEngine;
using System;

/// <summary>
/// 一時停止中に表示するパネル。Time.timeScaleが0の間に動くので、演出は時間の縮尺を無視する
/// </summary>
public class PausePanel : MonoBehaviour
{
	/// <summary>
	/// 再開ボタン
	/// </summary>
	public UIButton resumeButton;

	private Action onResume;

	void Awake()
	{
		transform.localScale = Vector3.zero;
		EventDelegate.Add(resumeButton.onClick, OnResumeButtonClick);
	}

	/// <summary>
	/// パネルを表示する。再開ボタンでonResumeを呼ぶ
	/// </summary>
	public void Show(Action onResume)
	{
		this.onResume = onResume;
		resumeButton.enabled = true;
		iTween.Stop(gameObject);
		transform.localScale = Vector3.zero;
		iTween.ScaleTo(gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "time", 0.2f, "easetype", iTween.EaseType.linear, "ignoretimescale", true));
	}

	void OnResumeButtonClick()
	{
		SEManager.Instance.next.Play();
		// Disabled so a second click while the panel shrinks does nothing; Show enables the button
		// again.
		resumeButton.enabled = false;
		iTween.Stop(gameObject);
		iTween.ScaleTo(gameObject, iTween.Hash("x", 0.0f, "y", 0.0f, "time", 0.2f, "easetype", iTween.EaseType.linear, "ignoretimescale", true));

		var callback = onResume;
		// Cleared before the call, so the callback runs once per Show, and a Show made from inside
		// it keeps its new callback.
		onResume = null;
		if (callback != null)
		{
			callback();
		}
	}
}
