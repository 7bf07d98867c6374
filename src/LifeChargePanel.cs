/*
 * Lets the player spend coins to refill life or to raise the life maximum. Show enables the
 * max-increase button by comparing lifeMax with Registory.LIFE_MAX_LIMIT, while Update re-checks
 * every frame whether a refill is possible. Each purchase checks the coin balance first. It then
 * runs a coroutine that validates save data, changes life and coins, saves and synchronizes. Only
 * after that does it queue and send a negative coin log entry.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ライフチャージ画面
/// </summary>
public class LifeChargePanel : FullScreenPanelAbstract {
    /// <summary>
    /// 背景ボタン
    /// </summary>
    [SerializeField] 
    public UIButton background;
    
    /// <summary>
    /// ライフ回復ボタン
    /// </summary>
    [SerializeField]
    public UIButton recoverLifeButton;

    /// <summary>
    /// ライフ回復ボタン価格部分
    /// </summary>
    [SerializeField]
    public UILabel recoverLifeButtonPrice;

    /// <summary>
    /// Covers the recover button when life is already full; Update toggles it.
    /// </summary>
    [SerializeField]
    public UISprite recoverLifeInactiveLayer;

    /// <summary>
    /// ライフ最大値増加ボタン
    /// </summary>
    [SerializeField]
    public UIButton increaseLifeMaxButton;

    /// <summary>
    /// ライフ最大値増加ボタンラベル
    /// </summary>
    [SerializeField]
    public UILabel increaseLifeMaxButtonLabel;

    /// <summary>
    /// ライフ最大値増加ボタン価格部分
    /// </summary>
    [SerializeField]
    public UILabel increaseLifeMaxButtonPrice;

    /// <summary>
    /// Covers the max-increase button once lifeMax reaches Registory.LIFE_MAX_LIMIT; Show toggles
    /// it.
    /// </summary>
    [SerializeField]
    public UISprite increaseLifeMaxInactiveLayer;

    /// <summary>
    /// 閉じるボタン
    /// </summary>
    [SerializeField]
    public UIButton closeButton;

    [SerializeField]
    public Message message;

    [SerializeField]
    public LoadingPanel loadingPanel;

    /// <summary>
    /// 起動処理
    /// </summary>
    void Start () {
        // Tapping the background closes the panel the same way the close button does.
        EventDelegate.Add(background.onClick, OnCloseButtonClick);
        EventDelegate.Add(recoverLifeButton.onClick, OnRecoverLifeButtonClick);
        EventDelegate.Add(increaseLifeMaxButton.onClick, OnIncreaseLifeMaxButtonClick);
        EventDelegate.Add(closeButton.onClick, OnCloseButtonClick);
        // The recover price is a constant, so its label is set once here; the max-increase labels
        // depend on lifeMax and are set in Show instead.
        recoverLifeButtonPrice.text = string.Format("{0} COINS", Registory.RECOVER_LIFE_PRICE);
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    void Update () {
        // Re-evaluated every frame so the button disables itself as soon as Life reaches lifeMax,
        // including right after a refill.
        var existRecoverLife = SaveDataManager.Instance.Life < SaveDataManager.Instance.lifeMax;
        recoverLifeInactiveLayer.gameObject.SetActive(!existRecoverLife);
        recoverLifeButton.enabled = existRecoverLife;
    }

    public void Show()
    {
        // Example: lifeMax 5 below the limit gives the label "INCREASE\nMAX\n5 to 6" and the
        // price; at the limit the button is disabled and shows "MAXIMUM" and "--".
        var existIncreaseLifeMax = SaveDataManager.Instance.lifeMax < Registory.LIFE_MAX_LIMIT;
        increaseLifeMaxInactiveLayer.gameObject.SetActive(!existIncreaseLifeMax);
        increaseLifeMaxButton.enabled = existIncreaseLifeMax;
        increaseLifeMaxButtonLabel.text = existIncreaseLifeMax ? string.Format("INCREASE\nMAX\n{0} to {1}", SaveDataManager.Instance.lifeMax, SaveDataManager.Instance.lifeMax + 1) : "MAXIMUM";
        increaseLifeMaxButtonPrice.text = existIncreaseLifeMax ? string.Format("{0} COINS", Registory.INCREASE_LIFE_MAX_PRICE) : "--";
        base.Show();
    }

    /// <summary>
    /// 終了ボタンを押した時の処理
    /// </summary>
    void OnCloseButtonClick()
    {
        SEManager.Instance.prev.Play();
        base.Hide();
    }

    /// <summary>
    /// ライフ回復ボタンを押した時のイベント
    /// </summary>
    void OnRecoverLifeButtonClick()
    {
        // A purchase needs coin at least equal to the price. With too few coins, the message is
        // shown and the panel closes instead.
        if (Registory.RECOVER_LIFE_PRICE > SaveDataManager.Instance.coin)
        {
            SEManager.Instance.prev.Play();
            message.Show("NEED MORE COIN", null);
            Hide();
        }
        else
        {
            StartCoroutine(RecoverLifeCoroutine());
        }
    }

    /// <summary>
    /// ライフ回復コルーチン
    /// </summary>
    /// <returns>コルーチン</returns>
    IEnumerator RecoverLifeCoroutine()
    {
        loadingPanel.FadeIn();
        yield return SaveDataSynchronizer.Instance.Validate();

        // Life and coins change only when validation passes. The coin log entry is queued after
        // synchronization, with the price negated so that it records a spend.
        if (SaveDataSynchronizer.Instance.IsValid)
        {
            SaveDataManager.Instance.Life = SaveDataManager.Instance.lifeMax;
            SaveDataManager.Instance.coin -= Registory.RECOVER_LIFE_PRICE;
            SaveDataManager.Instance.Save();

            yield return SaveDataSynchronizer.Instance.Synchronize();
            CoinLogManager.Instance.Reserve(CoinLogManager.Type.RecoverLife, -Registory.RECOVER_LIFE_PRICE, string.Empty);
            yield return StartCoroutine(CoinLogManager.Instance.SendAllCoroutine());
            loadingPanel.FadeOut();
            SEManager.Instance.submit.Play();
            message.Show("LIFE RECOVERED", null);
            Hide();
        }
    }

    /// <summary>
    /// ライフ上限増加ボタンを押したときに呼び出されるイベント
    /// </summary>
    void OnIncreaseLifeMaxButtonClick()
    {
        if (Registory.INCREASE_LIFE_MAX_PRICE > SaveDataManager.Instance.coin)
        {
            SEManager.Instance.prev.Play();
            message.Show("NEED MORE COIN", null);
            Hide();
        }
        else
        {
            StartCoroutine(IncreaseLifeMaxCoroutine());
        }
    }

    /// <summary>
    /// ライフ最大量増加コルーチン
    /// </summary>
    /// <returns>コルーチン</returns>
    IEnumerator IncreaseLifeMaxCoroutine()
    {
        loadingPanel.FadeIn();
        yield return SaveDataSynchronizer.Instance.Validate();

        if (SaveDataSynchronizer.Instance.IsValid)
        {
            // lifeMax is raised before Life is set, so life refills to the new maximum; e.g.
            // lifeMax 5 becomes 6 and Life becomes 6.
            SaveDataManager.Instance.lifeMax += 1;
            SaveDataManager.Instance.Life = SaveDataManager.Instance.lifeMax;
            SaveDataManager.Instance.coin -= Registory.INCREASE_LIFE_MAX_PRICE;
            SaveDataManager.Instance.Save();

            yield return SaveDataSynchronizer.Instance.Synchronize();
            CoinLogManager.Instance.Reserve(CoinLogManager.Type.IncreaseLifeMax, -Registory.INCREASE_LIFE_MAX_PRICE, string.Empty);
            yield return StartCoroutine(CoinLogManager.Instance.SendAllCoroutine());
            loadingPanel.FadeOut();
            SEManager.Instance.submit.Play();
            message.Show("LIFE MAX INCREASED", null);
            Hide();
        }
    }
}
