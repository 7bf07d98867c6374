/*
 * Sums the drag deltas and hides the song detail panel when the total points right: between 45°
 * and 135° from up, with positive x. For example, (100, 10) is about 84°.
 */
using UnityEngine;

public class SongDetailPanelBackground : MonoBehaviour
{

    public SongDetailPanel songDetailPanel;

    /// <summary>
    /// ドラッグ時の合計
    /// </summary>
    public Vector2 total;

    void OnDragStart()
    {
        total = Vector2.zero;
    }

    void OnDrag(Vector2 delta)
    {
        total += delta;
    }

    void OnDragEnd()
    {
        var angle = Vector2.Angle(Vector2.up, total);
        if (45f < angle && angle <= 135f && total.x > 0)
        {
            songDetailPanel.Hide();
        }
    }
}
