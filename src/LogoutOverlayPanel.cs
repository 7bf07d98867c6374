/*
 * Fades the background and welsalioLogo in, holds two seconds, fades only the logo back out, then
 * quits the application; the quit button quits at once.
 */
using UnityEngine;
using System.Collections;

public class LogoutOverlayPanel : MonoBehaviour
{

    public UIButton quitButton;
    public UISprite background;
    public UISprite welsalioLogo;

    // Use this for initialization
    void Start()
    {
        EventDelegate.Add(quitButton.onClick, Application.Quit);
        background.alpha = 0.0f;
        welsalioLogo.alpha = 0.0f;
        StartCoroutine(AnimationCoroutine());
    }

    IEnumerator AnimationCoroutine()
    {
        // Steps of 0.02 every 0.02 s need about 50 steps, so the fade-in lasts at least a second.
        while (welsalioLogo.alpha < 1.0f)
        {
            background.alpha += 0.02f;
            welsalioLogo.alpha += 0.02f;
            yield return new WaitForSeconds(0.02f);
        }

        yield return new WaitForSeconds(2.0f);

        while (welsalioLogo.alpha > 0.0f)
        {
            welsalioLogo.alpha -= 0.02f;
            yield return new WaitForSeconds(0.02f);
        }

        Application.Quit();
    }
}
