using UnityEngine;
using System.Collections;

/// <summary>
/// ステージクリア時のコインポイント獲得パネル。ポイントが貯まった分だけコインに換える
/// </summary>
public class CoinPointPanel : MonoBehaviour
{
	/// <summary>
	/// コイン1枚に必要なポイント
	/// </summary>
	const int POINTS_PER_COIN = 100;

	/// <summary>
	/// 今回獲得したポイント
	/// </summary>
	public UILabel point;
	/// <summary>
	/// 次のコインまでに貯まっているポイント
	/// </summary>
	public UILabel coinPoint;
	/// <summary>
	/// 今回コインに換わった枚数
	/// </summary>
	public UILabel coin;
	/// <summary>
	/// 閉じるボタン
	/// </summary>
	public UIButton closeButton;

	private bool isShowing = false;

	void Awake()
	{
		transform.localScale = Vector3.zero;
		EventDelegate.Add(closeButton.onClick, OnCloseButtonClick);
	}

	/// <summary>
	/// ポイントを加算して表示し、閉じられるまで待つ
	/// </summary>
	public IEnumerator ShowCoroutine(int point)
	{
		var saveData = SaveDataManager.Instance;
		saveData.coinPoint += point;
		// Only full sets become coins; the remainder stays for the next clear.
		int addCoin = saveData.coinPoint / POINTS_PER_COIN;
		saveData.coinPoint %= POINTS_PER_COIN;
		saveData.coin += addCoin;
		saveData.Save();

		if (addCoin > 0)
		{
			// Reserved after the coin change, so the log's balance includes these coins.
			CoinLogManager.Instance.Reserve(CoinLogManager.Type.CoinPointReward, addCoin, StatusHolder.SelectedStageName);
			StartCoroutine(CoinLogManager.Instance.SendAllCoroutine());
		}

		this.point.text = string.Format("+{0}", point);
		coinPoint.text = string.Format("{0}/{1}", saveData.coinPoint, POINTS_PER_COIN);
		coin.text = string.Format("{0}", addCoin);

		isShowing = true;
		closeButton.enabled = true;
		iTween.Stop(gameObject);
		transform.localScale = Vector3.zero;
		iTween.ScaleTo(gameObject, iTween.Hash("x", 1.0f, "y", 1.0f, "time", 0.3f, "easetype", iTween.EaseType.linear));
		if (addCoin > 0)
		{
			SEManager.Instance.getCoin.Play();
		}

		while (isShowing)
		{
			yield return null;
		}
	}

	void OnCloseButtonClick()
	{
		SEManager.Instance.next.Play();
		closeButton.enabled = false;
		iTween.Stop(gameObject);
		iTween.ScaleTo(gameObject, iTween.Hash("x", 0.0f, "y", 0.0f, "time", 0.3f, "easetype", iTween.EaseType.linear));
		isShowing = false;
	}
}
