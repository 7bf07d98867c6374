/*
 * Runs the coin purchase screen on top of the Soomla store. Show fades in the loading panel and
 * either initializes the store or, if it is already up, requests market details at once. The
 * refresh result copies store prices into SettingsManager's purchase items, saves them and rebinds
 * the grid's buttons by index. Buy buttons call StoreInventory.BuyItem. A later currency balance
 * change runs ChargeCoroutine, which logs, validates, credits, saves and synchronizes. Store
 * failures go to ErrorLogManager and to the message box, whose dismissal hides the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Soomla;
using Soomla.Store;
using System.Linq;

/// <summary>
/// コインチャージパネルのクラス
/// </summary>
public class CoinChargePanel : FullScreenPanelAbstract
{
    /// <summary>
    /// メッセージ
    /// </summary>
    [SerializeField]
    public Message message;

    /// <summary>
    /// 読み込みパネル
    /// </summary>
    [SerializeField]
    public LoadingPanel loadingPanel;

    /// <summary>
    /// 閉じるボタン
    /// </summary>
    [SerializeField]
    public UIButton closeButton;

    /// <summary>
    /// アイテムリスト
    /// </summary>
    [SerializeField]
    public UIGrid grid;

    /// <summary>
    /// リストのデフォルトY座標
    /// </summary>
    float gridDefaultY;

    /// <summary>
    /// スタート時の処理
    /// </summary>
    void Start()
    {
        EventDelegate.Add(closeButton.onClick, OnCloseButtonClick);
        // ストアの初期化とか
        StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
        // 現在の通貨をリフレッシュしたとき
        StoreEvents.OnCurrencyBalanceChanged += OnCurrencyBalanceChanged;
        // マーケットの情報を取得できたとき
        StoreEvents.OnMarketItemsRefreshFinished += OnMarketItemsRefreshFinished;
        // マーケットの情報を取得できなかったとき
        StoreEvents.OnMarketItemsRefreshFailed += OnMarketItemsRefreshFailed;
        // ストアからエラーが来たとき
        StoreEvents.OnUnexpectedStoreError += OnUnexpectedStoreError;
    }

    void OnDestroy()
    {
        // StoreEvents is used through its type name, so these events are static; removing the
        // handlers stops a destroyed panel from being called by later store events.
        StoreEvents.OnSoomlaStoreInitialized -= OnSoomlaStoreInitialized;
        StoreEvents.OnCurrencyBalanceChanged -= OnCurrencyBalanceChanged;
        StoreEvents.OnMarketItemsRefreshFinished -= OnMarketItemsRefreshFinished;
        StoreEvents.OnMarketItemsRefreshFailed -= OnMarketItemsRefreshFailed;
        StoreEvents.OnUnexpectedStoreError -= OnUnexpectedStoreError;
    }

    EventDelegate.Callback GetOnBuyButtonClickCallback (SettingsManager.PurchaseItem item)
    {
        // Returns a closure over item so each button buys its own product. BuyItem's outcome
        // reaches this panel only through the store events subscribed in Start; an exception
        // thrown here is only logged.
        return () =>
        {
            SEManager.Instance.next.Play();
            Debug.Log("SOOMLA/UNITY Wants to buy: " + item.name);
            try
            {
                StoreInventory.BuyItem(item.itemId);
            }
            catch (Exception ex)
            {
                Debug.Log("SOOMLA/UNITY " + ex.Message);
            }
        };
    }

    public void Show()
    {
        base.Show();
        loadingPanel.FadeIn ();
        // When the store is already initialized, the handler is called directly so the market
        // refresh still runs every time the panel opens.
        if (SoomlaStore.Initialized)
        { // IAP already initialized
            Debug.Log("SoomlaStore already initialized.");
            OnSoomlaStoreInitialized();
        }
        else
        {
            try
            {
                // If initialization throws, the error is queued and sent, the loading panel is
                // removed, and the panel hides once the network message is dismissed.
                SoomlaStore.Initialize(new TRStoreAssets());
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
                ErrorLogManager.Instance.Reserve(e.ToString());
                StartCoroutine(ErrorLogManager.Instance.SendAllCoroutine());
                loadingPanel.FadeOut();
                message.Show("NEED TO CONNECT NETWORK", () => Hide());
            }
        }
    }

    protected override void Hide()
    {
        // Fading out first keeps the loading overlay from staying on screen after the panel
        // closes, whichever path closed it.
        loadingPanel.FadeOut();
        base.Hide();
    }

    /// <summary>
    /// 閉じるボタンを押してしまった時の処理
    /// </summary>
    void OnCloseButtonClick()
    {
        SEManager.Instance.next.Play();
        Hide();
    }

    /// <summary>
    /// アイテムリストの表示情報を更新する
    /// </summary>
    public void UpdateItemList()
    {
        // Buttons are matched to SettingsManager.purchaseItems by index; with 6 buttons and 4
        // items, buttons 4 and 5 get null.
        CoinChargeButton[] purchaseButtons = grid.GetComponentsInChildren<CoinChargeButton>();

        for (var i = 0; i < purchaseButtons.Length; i++)
        {
            // ロードしてきた購入情報が無い場合はnullを入れる
            SettingsManager.PurchaseItem purchaseItem = SettingsManager.Instance.purchaseItems.Count > i ? SettingsManager.Instance.purchaseItems[i] : null;
            // 対象のボタンに現在の情報を加える
            purchaseButtons[i].SetPurchaseItem(purchaseItem);
            // クリック時のイベントを登録する
            UIButton button = purchaseButtons[i].GetComponent<UIButton>();
            // This runs after every refresh, so without the clear each button would gain one more
            // buy callback every time.
            button.onClick.Clear();
            EventDelegate.Add(button.onClick, GetOnBuyButtonClickCallback(purchaseItem));
        }
    }

    /// <summary>
    /// ストアの初期化が終わった時の処理
    /// </summary>
    void OnSoomlaStoreInitialized()
    {
        Debug.Log("OnSoomlaStoreInitialized");
        // The result arrives in OnMarketItemsRefreshFinished or OnMarketItemsRefreshFailed, and
        // both fade out the loading panel shown by Show.
        SoomlaStore.RefreshMarketItemsDetails();
    }

    /// <summary>
    /// ストアの金額が変動したときの処理
    /// </summary>
    /// <param name="virtualCurrency">Virtual currency.</param>
    /// <param name="balance">Balance.</param>
    /// <param name="amountAdded">Amount added.</param>
    void OnCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded)
    {
        StartCoroutine(ChargeCoroutine(virtualCurrency, balance, amountAdded));
    }

    /// <summary>
    /// ストアから金額が変動した時の処理のコルーチン
    /// </summary>
    /// <returns>The coroutine.</returns>
    /// <param name="virtualCurrency">Virtual currency.</param>
    /// <param name="balance">Balance.</param>
    /// <param name="amountAdded">Amount added.</param>
    IEnumerator ChargeCoroutine(VirtualCurrency virtualCurrency, int balance, int amountAdded)
    {
        loadingPanel.FadeIn();
        // The charge is queued and sent before validation, so the coin log entry is written
        // whether or not the credit below is applied.
        CoinLogManager.Instance.Reserve(CoinLogManager.Type.Charge, amountAdded, string.Empty);
        yield return StartCoroutine(
            CoinLogManager.Instance.SendAllCoroutine()
        );


        yield return SaveDataSynchronizer.Instance.Validate();

        // Coins are added, saved and synchronized only when validation passes; e.g. amountAdded
        // 100 shows "100 COINS CHARGED", and the panel hides when the message is dismissed.
        if (SaveDataSynchronizer.Instance.IsValid)
        {
            SaveDataManager.Instance.coin += amountAdded;
            SaveDataManager.Instance.Save();

            yield return SaveDataSynchronizer.Instance.Synchronize();
            loadingPanel.FadeOut();
            SEManager.Instance.submit.Play();
            message.Show(string.Format("{0} COINS CHARGED", amountAdded), () =>
            {
                Hide();
            });
        }
    }

    /// <summary>
    /// アイテム情報が取れた時の処理
    /// </summary>
    /// <param name="items">Items.</param>
    void OnMarketItemsRefreshFinished(List<MarketItem> items)
    {
        Debug.Log("OnMarketItemsRefreshFinished");
        loadingPanel.FadeOut();

        // 情報をセットして保存する
        foreach (var item in items)
        {
            // 前回の保存情報でストアで取得したIDと同じものを探す
            var purchaseItem = SettingsManager.Instance.purchaseItems.FirstOrDefault(x => x.productIdForAndroid == item.ProductId);
            // 対象が無い場合は、次のアイテムへ進む
            if (purchaseItem == null)
                continue;
            // 金額表記を変更する
            purchaseItem.priceText = item.MarketPriceAndCurrency;
        }

        // 変数の内容を更新したので、保存する
        SettingsManager.Instance.Save();

        UpdateItemList();
    }

    /// <summary>
    /// アイテム情報が取れなかったときの処理
    /// </summary>
    /// <param name="message">Message.</param>
    void OnMarketItemsRefreshFailed(string message)
    {
        Debug.Log("OnMarketItemsRefreshFailed");
        // The list is still rebuilt on failure, using whatever price text SettingsManager already
        // holds.
        Debug.Log(message);
        loadingPanel.FadeOut();
        UpdateItemList();
    }

    /// <summary>
    /// ストアから何かしらエラーが来た時の処理
    /// </summary>
    /// <param name="errorCode">Error code.</param>
    void OnUnexpectedStoreError(int errorCode)
    {
        SoomlaUtils.LogError("OnUnexpectedStoreError", "error with code: " + errorCode);
        // The error code is logged, queued and sent, then shown to the player; dismissing the
        // message hides the panel.
        ErrorLogManager.Instance.Reserve("SOOMLA OnUnexpectedStoreError with code: " + errorCode);
        StartCoroutine(ErrorLogManager.Instance.SendAllCoroutine());
        loadingPanel.FadeOut();
        message.Show("CHARGE FAILED\nERROR CODE:" + errorCode, () => Hide());
    }
}
