using UnityEngine;
using System;

/// <summary>
/// 一言メッセージのダイアログ。OKボタンで閉じて、閉じた後の処理を呼ぶ
/// </summary>
public class Message : MonoBehaviour
{
    /// <summary>
    /// メッセージ本文
    /// </summary>
    public UILabel label;

    /// <summary>
    /// OKボタン
    /// </summary>
    public UIButton okButton;

    private Action onClose;

    void Awake()
    {
        // Starts collapsed; Awake runs before any Start, so no Show can have come earlier.
        transform.localScale = Vector3.zero;
        EventDelegate.Add(okButton.onClick, OnOkButtonClick);
    }

    /// <summary>
    /// メッセージを表示する。onCloseはnullでもよい
    /// </summary>
    public void Show(string text, Action onClose)
    {
        label.text = text;
        this.onClose = onClose;
        okButton.enabled = true;
        transform.localScale = Vector3.zero;
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "time", 0.2f, "easetype", iTween.EaseType.linear));
    }

    void Hide()
    {
        okButton.enabled = false;
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash("x", 0.0f, "y", 0.0f, "time", 0.2f, "easetype", iTween.EaseType.linear));
    }

    void OnOkButtonClick()
    {
        SEManager.Instance.next.Play();
        Hide();
        // Cleared before the call, so a Show made by the callback keeps its own handler.
        var callback = onClose;
        onClose = null;
        if (callback != null)
        {
            callback();
        }
    }
}
