/*
 * Shows an in-app web view over the scene, by default the news HTML file in Japanese or English;
 * while it is open the bgm is stopped and the news is marked as seen. Every Load builds a new
 * WebViewObject.
 */
using UnityEngine;

public class WebView : MonoBehaviour {
    
    // URLを指定せずに表示すと、News URLを表示する
    // URLを指定すると、そのURLを表示する

    public UIButton closeButton;
    public AudioSource bgm;

    WebViewObject webViewObject;

    void Awake()
    {
        EventDelegate.Add(closeButton.onClick, Hide);
    }

    /// <summary>
    /// Every call destroys any existing WebViewObject and creates a fresh one.
    /// </summary>
    void InitIfNeeded()
    {
        if (null != webViewObject)
        {
            Destroy(webViewObject.gameObject);
        }
        webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
        webViewObject.Init(
            cb: ((msg) =>
            {
                // Pages send "close" to hide the panel; any other message is opened as a URL
                // outside the app.
                if (msg == "close")
                {
                    Hide();
                }
                else
                {
                    Application.OpenURL(msg);
                }
            })
        );

        // Margins scale with Screen.width / 1136: at 2272×1280, scale 2 and top 0 give 80, 80, 80
        // and 240.
        var scale = Screen.width / 1136.0f;
        var top = Screen.height - scale * 640;
        webViewObject.SetMargins(
            Mathf.RoundToInt(scale * 40.0f),
            Mathf.RoundToInt(top / 2.0f + scale * 40.0f),
            Mathf.RoundToInt(scale * 40.0f),
            Mathf.RoundToInt(top / 2.0f + scale * 120.0f)
        );
    }

    public void Show(string url = "") {
        Load(url.Length == 0 ? GetDefaultURL() : url);
        this.gameObject.SetActive(true);
        bgm.Stop();
        webViewObject.SetVisibility(true);
        // Clearing isNewsHtmlUpdated keeps S00Top from opening the news automatically again.
        SettingsManager.Instance.isNewsHtmlUpdated = false;
        SettingsManager.Instance.Save();
    }

    public void Hide() {
        SEManager.Instance.prev.Play();

        if (null != webViewObject)
        {
            webViewObject.SetVisibility(false);
        }
        bgm.Play();
        this.gameObject.SetActive(false);
    }

    public void Load(string url)
    {
        InitIfNeeded();
        webViewObject.LoadURL(url.Length == 0 ? GetDefaultURL() : url);
    }

    protected virtual string GetDefaultURL()
    {
        return "file://" + SettingsManager.Instance.GetNewsHtmlFilePath(Application.systemLanguage == SystemLanguage.Japanese ? "jp" : "en");
    }
}
