/*
 * Slides this object over 0.3 s between local x 0 (Show) and local x -Screen.width (Hide), e.g.
 * -1080 on a 1080-pixel-wide screen. Any earlier tween is stopped first.
 */
using UnityEngine;

public class LeftBarButtons : MonoBehaviour
{

    public void Show()
    {
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash("x", 0f, "y", 0f, "islocal", true, "time", 0.3f));
    }

    public void Hide()
    {
        iTween.Stop(gameObject);
        iTween.MoveTo(gameObject, iTween.Hash("x", -Screen.width, "y", 0f, "islocal", true, "time", 0.3f));
    }
}
