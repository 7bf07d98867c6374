using UnityEngine;
using System.Linq;

/// <summary>
/// メニューの曲リスト。曲ごとにセルを並べ、開いている曲を押すと詳細パネルを出す
/// </summary>
public class SongList : MonoBehaviour
{
    /// <summary>
    /// スクロールビュー
    /// </summary>
    public UIScrollView scrollView;

    /// <summary>
    /// セルを並べるグリッド
    /// </summary>
    public UIGrid grid;

    /// <summary>
    /// セルのプレハブ（SongListCellつき）
    /// </summary>
    public GameObject songListCellPrefab;

    /// <summary>
    /// 曲の詳細パネル
    /// </summary>
    public SongDetailPanel songDetailPanel;

    void Start()
    {
        foreach (var song in SongListManager.Instance.songs.OrderBy(x => x.songNo))
        {
            var cell = NGUITools.AddChild(grid.gameObject, songListCellPrefab).GetComponent<SongListCell>();
            // Named by number, so each song's cell can be told apart (and sorts in order).
            cell.name = string.Format("song{0:00}", song.songNo);
            cell.SetSong(song, this);
        }
        grid.Reposition();

        // 前回のスクロール位置に戻す
        var pos = scrollView.transform.localPosition;
        scrollView.transform.localPosition = new Vector3(pos.x, SaveDataManager.Instance.lastSongListScrollViewOffsetY, pos.z);
    }

    void Update()
    {
        // Kept every frame, so the position is there when the scene is left by any way.
        SaveDataManager.Instance.lastSongListScrollViewOffsetY = scrollView.transform.localPosition.y;
    }

    /// <summary>
    /// セルが押された時の処理
    /// </summary>
    public void OnSongSelected(SongListManager.Song song)
    {
        SEManager.Instance.next.Play();
        songDetailPanel.SetSong(song);
    }
}
