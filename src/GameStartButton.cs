/*
 * Stops any running tween on both outline objects, then stretches them linearly over 2 s: the
 * first to scale 40×8 and the second to 4×40.
 */
using UnityEngine;

public class GameStartButton : MonoBehaviour
{

    public GameObject outline;
    public GameObject outline2;

    void Start()
    {
    }

    public void OutlineGone ()
    {
        iTween.Stop(outline);
        iTween.Stop(outline2);
        iTween.ScaleTo(outline, iTween.Hash("x", 40f, "y", 8f, "time", 2f, "easetype", iTween.EaseType.linear));
        iTween.ScaleTo(outline2, iTween.Hash("x", 4f, "y", 40f, "time", 2f, "easetype", iTween.EaseType.linear));
    }
}
