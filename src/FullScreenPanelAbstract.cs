using UnityEngine;

/// <summary>
/// 画面全体を覆うパネルの基底クラス。拡大して現れ、縮小して消える
/// </summary>
public abstract class FullScreenPanelAbstract : MonoBehaviour
{
    /// <summary>
    /// 起動時は閉じておく
    /// </summary>
    protected void Awake()
    {
        transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// パネルを表示する
    /// </summary>
    public void Show()
    {
        // Restarts from collapsed so every Show animates, even over a running Hide.
        iTween.Stop(gameObject);
        transform.localScale = Vector3.zero;
        iTween.ScaleTo(gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "time", 0.3f, "easetype", iTween.EaseType.linear));
    }

    /// <summary>
    /// パネルを閉じる
    /// </summary>
    protected virtual void Hide()
    {
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash("x", 0.0f, "y", 0.0f, "time", 0.3f, "easetype", iTween.EaseType.linear));
    }
}
