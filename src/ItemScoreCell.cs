using UnityEngine;

/// <summary>
/// An item lying on the grid; its sprite shows the type.
/// </summary>
public class ItemScoreCell : MonoBehaviour
{
	public ItemScoreCellManager.ItemType type;
	/// <summary>
	/// Chance in percent that a pandora box helps rather than disturbs.
	/// </summary>
	public int pandoraBoxGoodEffectRatio;

	public void SetItem(ItemScoreCellManager.ItemType type, int pandoraBoxGoodEffectRatio)
	{
		this.type = type;
		this.pandoraBoxGoodEffectRatio = pandoraBoxGoodEffectRatio;
		GetComponent<UISprite>().spriteName = GetSpriteName(type);
	}

	static string GetSpriteName(ItemScoreCellManager.ItemType type)
	{
		switch (type)
		{
		case ItemScoreCellManager.ItemType.Heart:
			return "icon_heart";
		case ItemScoreCellManager.ItemType.Star:
			return "icon_star";
		default:
			return "icon_pandorabox";
		}
	}
}
