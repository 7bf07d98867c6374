/*
 * Fills a purchase button's title and price labels from a SettingsManager.PurchaseItem, or hides
 * and disables the button when the item is null.
 */
using UnityEngine;

public class CoinChargeButton : MonoBehaviour
{

    public UILabel title;
    public UILabel price;

    public void SetPurchaseItem(SettingsManager.PurchaseItem purchaseItem)
    {
        // A null item leaves the labels unchanged; only the sprite turns invisible.
        if (purchaseItem == null)
        {
            GetComponent<UISprite>().alpha = 0.0f;
            GetComponent<UIButton>().enabled = false;
        }
        else
        {
            GetComponent<UISprite>().alpha = 1.0f;
            GetComponent<UIButton>().enabled = true;

            this.title.text = purchaseItem.name;
            this.price.text = purchaseItem.priceText;
        }
    }
}
