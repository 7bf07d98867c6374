// Stand-in for unity-webview's WebViewObject (a native web view over the game screen). Nothing is
// rendered: it prints what it shows - the URL when a page is shown and, for a file:// page, the
// page's <title> (or its first non-empty line). CallFromJS is what the page's script would call;
// the host calls it to pass the page's message (e.g. "close") to the callback given to Init.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    Action<string> callback;
    string url;
    bool visible;

    public void Init(Action<string> cb = null)
    {
        callback = cb;
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
    }

    public void SetVisibility(bool v)
    {
        visible = v;
        if (visible && url != null)
        {
            PrintPage();
        }
    }

    public void LoadURL(string url)
    {
        this.url = url;
        if (visible)
        {
            PrintPage();
        }
    }

    public void CallFromJS(string message)
    {
        if (callback != null)
        {
            callback(message);
        }
    }

    void PrintPage()
    {
        Debug.Log("[WebView] " + url);
        if (!url.StartsWith("file://"))
        {
            return;
        }
        string path = Uri.UnescapeDataString(url.Substring("file://".Length));
        if (!File.Exists(path))
        {
            Debug.Log("[WebView] page not found: " + path);
            return;
        }
        string html = File.ReadAllText(path);
        Match title = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        string text = title.Success
            ? title.Groups[1].Value
            : html.Split('\n').Select(x => x.Trim()).FirstOrDefault(x => x.Length > 0) ?? "";
        Debug.Log("[WebView] " + WebUtility.HtmlDecode(text.Trim()));
    }
}
