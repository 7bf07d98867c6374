using UnityEngine;

/// <summary>
/// One part (instrument) key. Presses and drag-overs are forwarded to whichever of mainScript and
/// drumMachineScript is set, as TRKey does for the step keys.
/// </summary>
public class InstSelectKey : MonoBehaviour {
    public S10Main mainScript;
    public S20TRLite drumMachineScript;
    public int num;

    public UISprite guide;
    private UIButton btn;
    private Color startColor;
    private bool needToTap = false;
    public bool NeedToTap {
        get { return needToTap; }
    }

    private void Awake() {
        // Cached in Awake: the scene scripts may select a part before this key's Start.
        btn = GetComponent<UIButton>();
        startColor = btn.defaultColor;
    }

    private void Update() {
        if (guide.gameObject.activeSelf) {
            // Same pulse as the step keys' guide.
            guide.color = new Color(guide.color.r, guide.color.g, guide.color.b, (float)System.Math.Sin(Time.time * 10) / 3F + 0.6f);
        }
    }

    public void Reflesh() {
        if (null != mainScript) {
            // NeedToTap keeps this result so the tutorial gesture icon can find the key to point
            // at.
            needToTap = mainScript.NeedToActivateInstSelectKeyGuide(num);
            guide.gameObject.SetActive(needToTap);
        }
    }

    private void OnPress(bool isDown) {
        if (isDown) {
            if (mainScript != null) {
                mainScript.OnClickInstSelectKey(num);
            }
            if (drumMachineScript != null) {
                drumMachineScript.OnClickInstSelectKey(num);
            }
        }
    }

    void OnDragOver(GameObject draggedObject) {
        // Only a drag that began on a part key selects; a drag over from the step keys is ignored.
        if (!draggedObject.GetComponent<InstSelectKey>()) { return; }

        if (mainScript != null) {
            mainScript.OnClickInstSelectKey(num, true);
        }
        if (drumMachineScript != null) {
            drumMachineScript.OnClickInstSelectKey(num, true);
        }
    }

    public void Highlight(Color color) {
        btn.defaultColor = color;
        btn.hover = color;
        btn.UpdateColor(true);
    }

    public void ResetColor() {
        btn.defaultColor = startColor;
        btn.hover = startColor;
        btn.UpdateColor(true);
    }
}
