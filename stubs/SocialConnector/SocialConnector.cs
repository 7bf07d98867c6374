// Stand-in for SocialConnector (the OS share sheet): Share prints what would be shared.
using UnityEngine;

public static class SocialConnector
{
    public static void Share(string text, string url)
    {
        Debug.Log("[Share] " + text + (string.IsNullOrEmpty(url) ? "" : " " + url));
    }
}
