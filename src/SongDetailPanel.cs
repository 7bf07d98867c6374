/*
 * Shows the selected song's details in a panel that slides in from the right while the left bar
 * buttons slide out; Hide reverses both moves. SetSong reads the song's saved state to set the
 * stage number, mission icons, BPM, best score and rank text before showing the panel. The start
 * button loads the main scene only when the player has life or the song has infinite life.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 曲の詳細を表示するパネル
/// </summary>
public class SongDetailPanel : MonoBehaviour
{
    /// <summary>
    /// 暗くなってる所を押して消えるボタン
    /// </summary>
    public UIButton blankArea;
    /// <summary>
    /// ステージ番号
    /// </summary>
    public UILabel stageNo;
    /// <summary>
    /// 曲の名前
    /// </summary>
    public UILabel songTitle;
    /// <summary>
    /// ミッション１のアイコン
    /// </summary>
    public UISprite mission1Icon;
    /// <summary>
    /// ミッション２のアイコン
    /// </summary>
    public UISprite mission2Icon;
    /// <summary>
    /// ミッション３のアイコン
    /// </summary>
    public UISprite mission3Icon;
    /// <summary>
    /// ランク一位時のアイコン
    /// </summary>
    public UISprite rankIcon;
    /// <summary>
    /// ランキングボタン
    /// </summary>
    public UIButton rankingButton;
    /// <summary>
    /// 曲の速さ
    /// </summary>
    public UILabel bpm;
    /// <summary>
    /// ベストスコア
    /// </summary>
    public UILabel bestScore;
    /// <summary>
    /// ランクの２文字タイトル
    /// </summary>
    public UILabel rankTitle;
    /// <summary>
    /// ランク数
    /// </summary>
    public UILabel rank;
    /// <summary>
    /// ゲームスタートボタン
    /// </summary>
    public UIButton gameStartButton;
    /// <summary>
    /// ランキングのパネル
    /// </summary>
    public RankingPanel rankingPanel;

    /// <summary>
    /// メッセージ
    /// </summary>
    public Message message;
    /// <summary>
    /// 左のボタン
    /// </summary>
    public LeftBarButtons leftBarButtons;
    /// <summary>
    /// 選曲ボタン
    /// </summary>
    public UIButton stageSelectButton;
    
    private SongListManager.Song song;
    private SaveDataManager.SongState state;

    void Start ()
    {
        // Tapping the dark area and pressing the stage select button both close the panel.
        EventDelegate.Add(blankArea.onClick, Hide);
        EventDelegate.Add(rankingButton.onClick, OnRankingButtonClick);
        EventDelegate.Add(gameStartButton.onClick, OnGameStartButtonClick);
        EventDelegate.Add(stageSelectButton.onClick, Hide);
        rankTitle.gameObject.SetActive(false);
        rank.gameObject.SetActive(false);
    }

    /// <summary>
    /// 曲の情報をセットしてパネルを表示する。
    /// </summary>
    /// <param name="song">曲</param>
    public void SetSong (SongListManager.Song song)
    {
        this.song = song;

        // The song is kept in a field because the ranking and start buttons use it later; the
        // saved state is looked up in SaveDataManager by stageName.
        state = SaveDataManager.Instance.GetSongState(song.stageName);
        // "{0:00}" pads to two digits, e.g. songNo 7 shows "07".
        stageNo.text = string.Format("{0:00}", song.songNo);
        songTitle.text = song.songTitle;

        mission1Icon.spriteName = (state.isMission1Complete) ? "ui_icon_mission1_on" : "ui_icon_mission1_off";
        mission2Icon.spriteName = (state.isMission2Complete) ? "ui_icon_mission2_on" : "ui_icon_mission2_off";
        mission3Icon.spriteName = (state.isMission3Complete) ? "ui_icon_mission3_on" : "ui_icon_mission3_off";
        if (song.isTutorial)
        {
            rankingButton.gameObject.SetActive(false);
            // int.MaxValue is passed as the no-rank value, the same value that shows "--" below.
            UpdateRankIcon(int.MaxValue);
        }
        else
        {
            rankingButton.gameObject.SetActive(false);
            UpdateRankIcon(state.lastRanking);
        }
        bpm.text = string.Format("{0}", song.bpm);

        bestScore.text = string.Format("{0}", state.bestScore);

        // An int.MaxValue lastRanking means no ranking and is shown as "--"; any other value is
        // printed as is.
        rank.text = (state.lastRanking != int.MaxValue) ? string.Format("{0}", state.lastRanking) : "--";
        Show();
    }

    void Show ()
    {
        // The panel is placed one screen width to the right first, so every Show slides in from
        // off screen over 0.2 s, wherever the panel was before.
        this.transform.localPosition = new Vector3(Screen.width, 0f);
        iTween.MoveTo(this.gameObject, iTween.Hash(
            "x", 0f,
            "isLocal", true,
            "time", 0.2f,
            "easetype", "linear")
        );
        leftBarButtons.Hide();
    }

    public void Hide ()
    {
        SEManager.Instance.prev.Play();
        iTween.MoveTo(this.gameObject, iTween.Hash(
            "x", Screen.width,
            "isLocal", true,
            "time", 0.2f,
            "easetype", "linear")
        );
        // Mirrors Show: the panel moves to x Screen.width and the left buttons slide back in.
        leftBarButtons.Show();
    }

    /// <summary>
    /// ランキングボタンを押した時の処理
    /// </summary>
    void OnRankingButtonClick()
    {
        SEManager.Instance.next.Play();
        rankingPanel.Show(song);
    }

    /// <summary>
    /// ゲームスタートボタンを押した時の処理
    /// </summary>
    void OnGameStartButtonClick()
    {
        StartCoroutine(GameStartCoroutine());
    }

    /// <summary>
    /// ゲームを起動させるコルーチン
    /// </summary>
    /// <returns>コルーチン</returns>
    IEnumerator GameStartCoroutine()
    {
        // A start needs life above 0 unless the song has isLifeInfinity. The chosen stageName goes
        // into StatusHolder before S10Main loads, and the 1 s wait lets the outline animation and
        // the sound run first.
        if (0 < SaveDataManager.Instance.life || song.isLifeInfinity)
        {
            GameObject.Find("BGM").GetComponent<AudioSource>().Stop();
            SEManager.Instance.submit.Play();
            StatusHolder.SelectedStageName = song.stageName;
            gameStartButton.GetComponent<GameStartButton>().OutlineGone();
            yield return new WaitForSeconds(1f);
            Application.LoadLevel("S10Main");
        }
        else
        {
            SEManager.Instance.prev.Play();
            message.Show("NO LIFE", null);
        }
    }

    /// <summary>
    /// ランク情報をアイコン表示を更新する
    /// </summary>
    /// <param name="rank">順位</param>
    void UpdateRankIcon (int rank)
    {
        // Every rank reaches the default case, so the rank icon is hidden for all values.
        switch (rank)
        {
            default:
                rankIcon.gameObject.SetActive(false);
                break;
        }
    }
}
