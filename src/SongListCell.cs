/*
 * Shows one song's number and title. Unless the save data marks the song as opened, it shows the
 * lock and disables the button. A click on an opened song goes back to the SongList passed to
 * SetSong.
 */
using UnityEngine;

/// <summary>
/// 曲リストの1行。鍵のかかった曲は印をつけて押せなくする
/// </summary>
public class SongListCell : MonoBehaviour
{
    /// <summary>
    /// 曲番号
    /// </summary>
    public UILabel songNo;

    /// <summary>
    /// 曲名
    /// </summary>
    public UILabel songTitle;

    /// <summary>
    /// 鍵のアイコン
    /// </summary>
    public GameObject lockIcon;

    /// <summary>
    /// セルのボタン
    /// </summary>
    public UIButton button;

    private SongListManager.Song song;
    private SongList songList;

    public void SetSong(SongListManager.Song song, SongList songList)
    {
        this.song = song;
        this.songList = songList;
        // Pads to two digits: song 7 shows as "07".
        songNo.text = string.Format("{0:00}", song.songNo);
        songTitle.text = song.songTitle;

        // Looked up by the song's stage name each time the cell is set.
        var isOpened = SaveDataManager.Instance.GetSongState(song.stageName).isOpened;
        lockIcon.SetActive(!isOpened);
        button.enabled = isOpened;
        if (isOpened)
        {
            EventDelegate.Add(button.onClick, OnCellClick);
        }
    }

    void OnCellClick()
    {
        songList.OnSongSelected(song);
    }
}
