using UnityEngine;
using System.Linq;

/// <summary>
/// 読み込み中に画面を覆うパネル。進捗バーつき
/// </summary>
public class LoadingPanel : MonoBehaviour
{
    /// <summary>
    /// 進捗バー
    /// </summary>
    public UIProgressBar progressBar;

    /// <summary>
    /// シーン開始時に表示しておくか（S00Top、S10Mainは読み込み中から始まる）
    /// </summary>
    public bool showOnLoad = true;

    const float fadeTime = 0.3f;

    UIWidget[] widgets;
    float[] widgetAlphas;
    float alpha;
    bool isShowing;

    void Awake()
    {
        // Every widget is faded by the panel's alpha times its own alpha from the scene.
        widgets = GetComponentsInChildren<UIWidget>(true);
        widgetAlphas = widgets.Select(x => x.alpha).ToArray();
        isShowing = showOnLoad;
        alpha = isShowing ? 1f : 0f;
        ApplyAlpha();
        transform.localScale = isShowing ? Vector3.one : Vector3.zero;
    }

    void Update()
    {
        float target = isShowing ? 1f : 0f;
        if (alpha == target)
        {
            return;
        }
        // Unscaled, so a fade still ends while the game is paused.
        alpha = Mathf.MoveTowards(alpha, target, Time.unscaledDeltaTime / fadeTime);
        ApplyAlpha();
        if (alpha == 0f)
        {
            // Fully faded out: collapsed so it no longer covers the screen.
            transform.localScale = Vector3.zero;
        }
    }

    void ApplyAlpha()
    {
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].alpha = widgetAlphas[i] * alpha;
        }
    }

    public void FadeIn()
    {
        isShowing = true;
        transform.localScale = Vector3.one;
    }

    public void FadeOut()
    {
        isShowing = false;
    }

    public bool IsShowing()
    {
        return isShowing;
    }

    public void SetProgress(float progress)
    {
        progressBar.value = progress;
    }
}
