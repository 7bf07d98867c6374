/*
 * Play/stop button for S20TRLite. A press is forwarded there, and S20TRLite calls back SetActive
 * or SetInActive to stop or restart the blinking. btn is fetched in Start, so both setters rely on
 * Start having run.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// While stopped, the button alternates Stop/Start sprites every 0.25 s. SetActive ends the blink.
/// </summary>
public class TRLitePlayStartButton : MonoBehaviour {
    public S20TRLite mainScript;
    private UIButton btn;

    private bool isActive = false;

    public void SetInActive() {
        isActive = false;
        StartCoroutine(Blink());
    }

    public void SetActive() {
        isActive = true;
        // Ends Blink along with any other coroutine on this component, then leaves the Start
        // sprite showing.
        StopAllCoroutines();
        btn.normalSprite = "StartButton";
        btn.hoverSprite = "StartButton";
    }

    private IEnumerator Blink() {
        while (isActive == false) {
            btn.normalSprite = "StopButton";
            btn.hoverSprite = "StopButton";
            yield return new WaitForSeconds(0.25f);

            btn.normalSprite = "StartButton";
            btn.hoverSprite = "StartButton";
            yield return new WaitForSeconds(0.25f);
        }
    }

    void Start() {
        btn = GetComponent<UIButton>();
        StartCoroutine(Blink());
    }

    void OnPress(bool isDown) {
        if (isDown && mainScript != null) {
            mainScript.OnClickPlayStopButton(GetComponent<UIButton>());
        }
    }
}
