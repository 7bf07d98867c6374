using UnityEngine;

/// <summary>
/// The 11 part keys, in the order of the noteSlot rows (BD, SD, LT, MT, HT, RS, HC, CH, OH, CC, RC).
/// </summary>
public class InstSelectKeyManager : MonoBehaviour {
    public UIButton[] instKeys;

    /// <summary>
    /// One colour per part, shared by the score cells and the selected-part highlight.
    /// </summary>
    private static readonly Color[] instColors = {
        new Color(1.0f, 0.3f, 0.3f), // BD
        new Color(1.0f, 0.6f, 0.2f), // SD
        new Color(1.0f, 0.9f, 0.2f), // LT
        new Color(0.7f, 1.0f, 0.2f), // MT
        new Color(0.3f, 1.0f, 0.3f), // HT
        new Color(0.2f, 1.0f, 0.7f), // RS
        new Color(0.2f, 0.9f, 1.0f), // HC
        new Color(0.2f, 0.6f, 1.0f), // CH
        new Color(0.4f, 0.4f, 1.0f), // OH
        new Color(0.7f, 0.3f, 1.0f), // CC
        new Color(1.0f, 0.3f, 0.8f), // RC
    };

    /// <summary>
    /// -1 means no part; it is asked too (SelectedInstHighlightManager.Move(-1)) and gets white.
    /// </summary>
    public Color GetInstColor(int row) {
        if (row < 0) {
            return Color.white;
        }
        return instColors[row];
    }

    /// <summary>
    /// Unhighlights the old key, then highlights the new one in its part colour; -1 is none. The
    /// same key for both ends highlighted.
    /// </summary>
    public void SelectInstKey(int oldInstNum, int newInstNum) {
        if (oldInstNum >= 0) {
            GetKey(oldInstNum).ResetColor();
        }
        if (newInstNum >= 0) {
            GetKey(newInstNum).Highlight(GetInstColor(newInstNum));
        }
    }

    public void RefleshAll() {
        foreach (UIButton b in instKeys) {
            b.GetComponent<InstSelectKey>().Reflesh();
        }
    }

    private InstSelectKey GetKey(int num) {
        return instKeys[num].GetComponent<InstSelectKey>();
    }
}
