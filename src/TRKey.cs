/*
 * One step key. Presses and drags go to whichever of mainScript and drumMachineScript is set. It
 * also pulses a guide sprite when S10Main reports the key needs a tap, and spawns a short effect
 * sized by instrument row.
 */
using UnityEngine;
using System.Collections;

public class TRKey : MonoBehaviour {
    public S10Main mainScript;
    public S20TRLite drumMachineScript;
    public int keyNum;
    public GameObject effectObj;
    public GameObject playEffectContainer;

    public UIButton btn;
    public UISprite guide;
    private Color startColor;
    private bool needToTap = false;
    public bool NeedToTap {
        get { return needToTap; }
    }


    private void Start() {
        startColor = btn.defaultColor;
    }

    private void Update() {
        if (guide.gameObject.activeSelf) {
            // Alpha swings between about 0.27 and 0.93 via sin(time * 10) / 3 + 0.6, one cycle
            // every 0.63 s.
            guide.color = new Color(guide.color.r, guide.color.g, guide.color.b, (float)System.Math.Sin(Time.time * 10) / 3F + 0.6f);
        }
    }

    public void Reflesh() {
        if (null != mainScript) {
            needToTap = mainScript.NeedToActivateTRKeyGuide(keyNum);
            guide.gameObject.SetActive(mainScript.NeedToActivateTRKeyGuide(keyNum));
        }
    }

    private void OnPress(bool isDown) {
        if (isDown) {
            if (mainScript != null) {
                mainScript.OnTRKeyClick(keyNum);
            }
            if (drumMachineScript != null) {
                drumMachineScript.OnTRKeyClick(keyNum);
            }
        }
    }

    /// <summary>
    /// The dragged object is the key where the drag began. This key is forwarded with that start
    /// key, then every key from the lower index up to but not including the higher one. In
    /// S20TRLite both calls copy the start key's value, so a drag from 3 over 7 sets 7, then 3 to
    /// 6.
    /// </summary>
    void OnDragOver(GameObject draggedObject) {
        if (!(gameObject.Equals(draggedObject))) {
            TRKey key = draggedObject.GetComponent<TRKey>();
            if (!key) { return; }
            int dragStartKeyNum = key.keyNum;

            if (mainScript != null) {
                mainScript.OnTRKeyClick(keyNum, dragStartKeyNum);
            }
            if (drumMachineScript != null) {
                drumMachineScript.OnTRKeyClick(keyNum, dragStartKeyNum);
            }

            int fromKeyNum = Mathf.Min(keyNum, dragStartKeyNum);
            int toKeyNum = Mathf.Max(keyNum, dragStartKeyNum);
            for (int i = fromKeyNum; i < toKeyNum; i++) {
                if (mainScript != null) {
                    mainScript.OnTRKeySwipe(i, dragStartKeyNum);
                }
                if (drumMachineScript != null) {
                    drumMachineScript.OnTRKeySwipe(i, dragStartKeyNum);
                }
            }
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

    public void PlayEffect(int curInst) {
        if (effectObj != null) {
            StartCoroutine(_PlayEffect(curInst));
        }
    }

    public IEnumerator _PlayEffect(int curInst) {
        GameObject efx = NGUITools.AddChild(playEffectContainer, effectObj);
        // Higher rows give a taller effect: row 0 gives 276 and row 10 gives 516. For 276, y = 276
        // / 2 - 30 = 108.
        int height = 24 * (curInst+1) + 252;
        efx.GetComponent<UISprite>().height = height;

        Vector3 p = transform.localPosition;
        p.y = (height / 2f) - 30;
        efx.transform.localPosition = p;

        yield return new WaitForSeconds(0.5f);
        NGUITools.Destroy(efx);
    }
}
