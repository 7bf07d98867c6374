using UnityEngine;

/// <summary>
/// 画面全体を覆うパネルの基底クラス。下から上がってきて、下へ戻って消える
/// </summary>
public abstract class FullScreenSlideUpPanelAbstract : MonoBehaviour
{
    /// <summary>
    /// 起動時は閉じておく
    /// </summary>
    protected void Awake()
    {
        transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// パネルを下から表示する
    /// </summary>
    public void Show()
    {
        // Stopping the tween also drops a pending OnHideComplete from an unfinished Hide.
        iTween.Stop(gameObject);
        transform.localScale = Vector3.one;
        transform.localPosition = new Vector3(transform.localPosition.x, -Screen.height);
        iTween.MoveTo(gameObject, iTween.Hash("y", 0f, "islocal", true, "time", 0.3f, "easetype", "linear"));
    }

    /// <summary>
    /// パネルを下へ戻して閉じる
    /// </summary>
    protected virtual void Hide()
    {
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash(
            "y", -Screen.height,
            "islocal", true,
            "time", 0.3f,
            "easetype", "linear",
            "oncomplete", "OnHideComplete"));
    }

    /// <summary>
    /// 画面外に出たら畳んでおく
    /// </summary>
    protected void OnHideComplete()
    {
        transform.localScale = Vector3.zero;
    }
}
