/*
 * Draws the step keys from the pattern grid and the playhead. With an instrument selected, each
 * key shows that row's hit or rest, and while running the playing step turns green. With none
 * selected, keys show fixed colour bands. The caller must set curInst before UpdateColor, as
 * S20TRLite does.
 */
using UnityEngine;

public class TRKeyManager : MonoBehaviour {
    public InstSelectKeyManager instSelectKeyManager;
    public TRKey[] trKeys;

    public int curInst;

    /// <summary>
    /// keyStats is read only when curInst &gt;= 0, so a null grid is accepted when nothing is
    /// selected.
    /// </summary>
    public void UpdateColor(int[,] keyStats, int subbeatPos, bool isTRKeyRunning) {
        if (curInst >= 0) {
            SetInstSelectedColor(keyStats, subbeatPos, isTRKeyRunning);
        }
        else {
            SetNoInstSelectedColor(subbeatPos, isTRKeyRunning);
        }
    }

    /// <summary>
    /// Uses the same sprite and colour for every button state, so hovering or pressing doesn't
    /// change the look set here.
    /// </summary>
    private void SetSpriteToButton(TRKey trKey, string name, Color color) {
        UIButton btn = trKey.gameObject.GetComponent<UIButton>();
        btn.normalSprite = name;
        btn.hoverSprite = name;
        btn.defaultColor = color;
        btn.hover = color;
        btn.pressed = color;
        btn.disabledColor = color;
    }

    private void SetInstSelectedColor(int[,] keyStats, int subbeatPos, bool isPatternRunning) {
        for (int i = 0; i < trKeys.Length; i++) {
            int state = keyStats[this.curInst, i];
            TRKey trKey = trKeys[i];
            if (isPatternRunning) {
                // The playhead overrides the key's own state.
                if (subbeatPos == i) {
                    SetSpriteToButton(trKey, "TR-16key-green", Color.white);
                }
                else if (state > 0) {
                    SetSpriteToButton(trKey, "TR-16key-red", Color.white);
                }
                else {
                    SetSpriteToButton(trKey, "TR-16key-blank", Color.white);
                }
            }
            else {
                if (state > 0) {
                    SetSpriteToButton(trKey, "TR-16key-red", Color.white);
                }
                else {
                    SetSpriteToButton(trKey, "TR-16key-blank", Color.white);
                }
            }
        }
    }

    // 押せるキーを塗る
    private void SetNoInstSelectedColor(int subbeatPos, bool isTRKeyRunning) {
        for (int i = 0; i < trKeys.Length; i++) {
            TRKey trKey = trKeys[i];


            // Bands of four: keys 0–3 red, 4–7 orange, 8–11 yellow and the rest white. While
            // running, the playing key goes blank instead.
            if (i < 4) {
                SetSpriteToButton(trKey, "TR-16key-red", Color.white);
            }
            else if (i < 8) {
                SetSpriteToButton(trKey, "TR-16key-orange", Color.white);
            }
            else if (i < 12) {
                SetSpriteToButton(trKey, "TR-16key-yellow", Color.white);
            }
            else {
                SetSpriteToButton(trKey, "TR-16key-white", Color.white);
            }

            if (isTRKeyRunning && subbeatPos == i) {
                SetSpriteToButton(trKey, "TR-16key-blank", Color.white);
            }
        }
    }

    public void RefleshAll() {
        foreach (TRKey t in trKeys) {
            t.Reflesh();
        }
    }

    /// <summary>
    /// instNum sets the effect height in TRKey.
    /// </summary>
    public void OnClickTRKey(int keyNum, int instNum) {
        TRKey trKey = trKeys[keyNum];

        trKey.PlayEffect(instNum);
        trKey.Reflesh();

    }
}
