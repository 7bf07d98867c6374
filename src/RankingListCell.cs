/*
 * Fills one ranking row. Ranks 1 to 3 show their rank sprite and leave the rank label empty. Any
 * other rank hides the sprite and prints the number, e.g. rank 4 shows "4". The player name and
 * score are written the same way for every rank.
 */
using UnityEngine;

public class RankingListCell : MonoBehaviour {
    public UISprite rankIcon;
    public UILabel rank;
    public UILabel playerName;
    public UILabel score;

    public void SetData (PlayLogManager.RankingData data)
    {
        switch (data.ranking)
        {
            case 1:
                rankIcon.gameObject.SetActive(true);
                rankIcon.spriteName = "ui_icon_rank1";
                rank.text = string.Empty;
                break;
            case 2:
                rankIcon.gameObject.SetActive(true);
                rankIcon.spriteName = "ui_icon_rank2";
                rank.text = string.Empty;
                break;
            case 3:
                rankIcon.gameObject.SetActive(true);
                rankIcon.spriteName = "ui_icon_rank3";
                rank.text = string.Empty;
                break;
            default:
                rankIcon.gameObject.SetActive(false);
                rank.text = string.Format("{0}", data.ranking);
                break;
        }
        playerName.text = data.playerName;
        score.text = string.Format("{0}", data.score);
    }
}
