/*
 * Draws a score bar against a song's three mission scores. Initialize scales everything to the
 * highest mission score, places the marks along the bar's width and empties the bar; SetScore then
 * sets the fill.
 */
using UnityEngine;

/// <summary>
/// スコアを曲のミッションスコアと比べて見せるバー。右端が最も高いミッションスコア
/// </summary>
public class BestScoreBar : MonoBehaviour
{
	/// <summary>
	/// スコアのバー
	/// </summary>
	public UIProgressBar progressBar;
	/// <summary>
	/// ミッション1〜3のスコアの位置を示す目印（このオブジェクトの子）
	/// </summary>
	public Transform mission1Mark;
	public Transform mission2Mark;
	public Transform mission3Mark;
	/// <summary>
	/// バーの長さ。目印はバーの左端（x = 0）からこの長さの中に置く
	/// </summary>
	public float width = 400f;

	private int maxScore = 1;

	public void Initialize(SongListManager.Song song)
	{
		// Held at 1 or more, so the divisions below are defined even when every mission score is
		// 0. For 1000/2000/3000, the first mark sits at 400 × 1000 / 3000 ≈ 133.
		maxScore = System.Math.Max(System.Math.Max(song.mission1Score, song.mission2Score), System.Math.Max(song.mission3Score, 1));
		PlaceMark(mission1Mark, song.mission1Score);
		PlaceMark(mission2Mark, song.mission2Score);
		PlaceMark(mission3Mark, song.mission3Score);
		SetScore(0);
	}

	public void SetScore(int score)
	{
		progressBar.value = Mathf.Clamp01((float)score / maxScore);
	}

	void PlaceMark(Transform mark, int score)
	{
		Vector3 pos = mark.localPosition;
		pos.x = width * Mathf.Clamp01((float)score / maxScore);
		mark.localPosition = pos;
	}
}
