/*
 * Shows a sliding ranking view for one song. Show(song) fills the song header, hides every cell
 * and asks PlayLogManager for that stage's ranking. On success the cells are filled and the scroll
 * view is animated up into place. An empty result or a failed request shows a message, and
 * dismissing it closes the panel.
 */
using UnityEngine;
using System.Collections;

public class RankingPanel : FullScreenSlideUpPanelAbstract
{
    /// <summary>
    /// 曲番号
    /// </summary>
    public UILabel stageNo;
    /// <summary>
    /// 曲名
    /// </summary>
    public UILabel songTitle;
    /// <summary>
    /// めやす曲速
    /// </summary>
    public UILabel bpm;
    /// <summary>
    /// 曲難易度
    /// </summary>
    public UILabel level;

    /// <summary>
    /// スクロールビュー
    /// </summary>
    public UIScrollView scrollView;

    /// <summary>
    /// UIGrid
    /// </summary>
    public UIGrid grid;

    /// <summary>
    /// 閉じるボタン
    /// </summary>
    public UIButton closeButton;

    /// <summary>
    /// メッセージ
    /// </summary>
    public Message message;

    /// <summary>
    /// 読み込みパネル
    /// </summary>
    public LoadingPanel loadingPanel;

    /// <summary>
    /// ランキングリスト達
    /// </summary>
    RankingListCell[] cells;

    /// <summary>
    /// 初期化
    /// </summary>
    void Start()
    {
        // The cells are collected from the grid's children once, so the number of rows shown is
        // capped by how many cells the grid holds.
        cells = grid.GetComponentsInChildren<RankingListCell>();
        EventDelegate.Add(closeButton.onClick, Hide);
    }

    public void Show(SongListManager.Song song)
    {
        Show();
        loadingPanel.FadeIn ();
        // Cells are hidden before the request so that rows from a previously viewed song do not
        // show while loading.
        ClearRanking();
        stageNo.text = string.Format("{0:00}", song.songNo);
        songTitle.text = song.songTitle;
        bpm.text = string.Format("{0}", song.bpm);
        level.text = song.level;
        StartCoroutine(PlayLogManager.Instance.GetRankingCoroutine(song.stageName, (result, data) =>
        {
            loadingPanel.FadeOut();
            if (result)
            {
                if (data.Count > 0)
                {
                    StartCoroutine(UpdateRankingCoroutine(data));
                }
                else
                {
                    message.Show("NO DATA", Hide);
                }
            }
            else
            {
                message.Show("NEED TO CONNECT NETWORK", Hide);
            }
        }));
    }

    protected override void Hide()
    {
        SEManager.Instance.prev.Play();
        base.Hide();
    }

    IEnumerator UpdateRankingCoroutine(System.Collections.Generic.List<PlayLogManager.RankingData> data)
    {
        // Example: on a 1920-pixel-tall screen the scroll view starts at y -2018, below the
        // screen. After one frame it is tweened to -98 over 0.3 s.
        scrollView.transform.localPosition = new Vector3(scrollView.transform.localPosition.x, -Screen.height - 98f);
        for (var i = 0; i < cells.Length; i++)
        {
            var cell = cells[i];
            if (data.Count > i)
            {
                cell.gameObject.SetActive(true);
                cell.SetData(data[i]);
            }
            else
            {
                cell.gameObject.SetActive(false);
            }
        }
        // ResetPosition runs after the cells are toggled so that it sees only the rows that are
        // active.
        scrollView.ResetPosition();
        yield return null;
        iTween.MoveTo(scrollView.gameObject, iTween.Hash("y", -98f, "islocal", true, "time", 0.3f, "easetype", "linear"));
    }

    void ClearRanking()
    {
        foreach (var cell in cells)
        {
            cell.gameObject.SetActive(false);
        }
    }
}
