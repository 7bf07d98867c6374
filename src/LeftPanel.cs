/*
 * Drives the side panel. A coroutine keeps the coin, life and next-life-time labels current. Three
 * buttons open the life charge panel, open the coin charge panel, or return to the top scene.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 左パネル
/// </summary>
public class LeftPanel : MonoBehaviour {

    /// <summary>
    /// コイン回数
    /// </summary>
    public UILabel coin;

    /// <summary>
    /// ライフ残数
    /// </summary>
    public UILabel life;

    /// <summary>
    /// ライフ増加時刻
    /// </summary>
    public UILabel nextLifeIncreaseTime;

    /// <summary>
    /// ライフチャージボタン
    /// </summary>
    public UIButton chargeLifeButton;

    /// <summary>
    /// コインチャージボタン
    /// </summary>
    public UIButton chargeCoinButton;

    /// <summary>
    /// トップページへ戻るボタン
    /// </summary>
    public UIButton topButton;

    /// <summary>
    /// ライフチャージ画面
    /// </summary>
    public LifeChargePanel lifeChargePanel;

    /// <summary>
    /// コインチャージ画面
    /// </summary>
    public CoinChargePanel coinChargePanel;

    /// <summary>
    /// メッセージ
    /// </summary>
    public Message message;

    /// <summary>
    /// スタート処理
    /// </summary>
    void Start () {
        // The label refresh coroutine starts here and runs for the panel's whole lifetime, since
        // its loop never exits.
        StartCoroutine(SecondTimerCoroutine());
        EventDelegate.Add(chargeLifeButton.onClick, OnChargeLifeButtonClick);
        EventDelegate.Add(chargeCoinButton.onClick, OnChageCoinButtonClick);
        EventDelegate.Add(topButton.onClick, OnTopButtonClick);
    }


    /// <summary>
    /// コインのチャージボタンを押したときのイベント
    /// </summary>
    void OnChageCoinButtonClick ()
    {
        SEManager.Instance.next.Play();
        // CoinChargePanel.Show starts store initialization or a market refresh on every open.
        coinChargePanel.Show();
    }

    /// <summary>
    /// 上へ戻るボタンを押したときのイベント
    /// </summary>
    void OnTopButtonClick ()
    {
        StartCoroutine(GoToTopCoroutine());
    }

    /// <summary>
    /// TOPシーンへ移動するコルーチン
    /// </summary>
    /// <returns>コルーチン</returns>
    IEnumerator GoToTopCoroutine ()
    {
        // The 0.3 s wait lets the sound start before LoadLevel replaces the scene with S00Top.
        SEManager.Instance.prev.Play();
        yield return new WaitForSeconds(0.3f);
        Application.LoadLevel("S00Top");
    }

    /// <summary>
    /// ライフのチャージボタンを押したときのイベント
    /// </summary>
    void OnChargeLifeButtonClick ()
    {
        SEManager.Instance.next.Play();
        lifeChargePanel.Show();
    }

    /// <summary>
    /// 時間系の情報コルーチン
    /// </summary>
    /// <returns>コルーチン</returns>
    IEnumerator SecondTimerCoroutine()
    {
        // UpdateLife runs once before the loop. After that, the labels are rewritten every 0.1 s
        // from SaveDataManager, so coin or life changes made by the charge panels appear within a
        // tenth of a second.
        SaveDataManager.Instance.UpdateLife();
        while (true)
        {
            coin.text = string.Empty + SaveDataManager.Instance.coin;
            life.text = string.Format("{0}", SaveDataManager.Instance.Life);
				nextLifeIncreaseTime.text = SaveDataManager.Instance.GetLifeIncreaseTimeToNext();
            yield return new WaitForSeconds(0.1f);
        }
    }
}
