using UnityEngine;

/// <summary>
/// Items (heart, star, pandora box) on the 11 by 16 grid. An item stays for a few bars and is taken
/// when its step is tapped with its part selected.
/// </summary>
public class ItemScoreCellManager : CellManagerAbstract
{
	public enum ItemType
	{
		Heart,
		Star,
		PandoraBox
	}

	/// <summary>
	/// Bars an item stays; UpdateCells counts them down once per bar.
	/// </summary>
	const int ITEM_LIFE_BARS = 2;

	public GameObject ItemScoreCellObj;

	int cellWidth = 66;
	int cellHeight = 24;

	ItemScoreCell[,] cells = new ItemScoreCell[11, 16];
	int[,] remainingBars = new int[11, 16];

	public ItemScoreCell GetCell(int row, int col)
	{
		return cells[row, col];
	}

	/// <summary>
	/// An item already on that step is replaced.
	/// </summary>
	public void SetCell(int row, int col, ItemType type, int pandoraBoxGoodEffectRatio)
	{
		ItemScoreCell cell = cells[row, col];
		if (cell == null)
		{
			GameObject obj = NGUITools.AddChild(gameObject, ItemScoreCellObj);
			// Placed at the centre of its step, as ScoreCellManager places its cells.
			obj.transform.localPosition = new Vector3(
				bottomLeft.x + (col + 1) * cellWidth - cellWidth / 2,
				bottomLeft.y + (row + 1) * cellHeight - cellHeight / 2);
			cell = obj.GetComponent<ItemScoreCell>();
			cells[row, col] = cell;
		}
		cell.SetItem(type, pandoraBoxGoodEffectRatio);
		remainingBars[row, col] = ITEM_LIFE_BARS;

		iTween.Stop(cell.gameObject);
		cell.transform.localScale = Vector3.one;
		iTween.ScaleFrom(cell.gameObject, iTween.Hash(
			"x", 2f,
			"y", 2f,
			"time", .1f,
			"easetype", iTween.EaseType.linear
		));
	}

	/// <summary>
	/// Called once per bar: items whose time is up go.
	/// </summary>
	public void UpdateCells()
	{
		for (int row = 0; row < 11; row++)
		{
			for (int col = 0; col < 16; col++)
			{
				if (cells[row, col] != null && --remainingBars[row, col] <= 0)
				{
					RemoveCellWithAnimation(row, col);
				}
			}
		}
	}

	/// <summary>
	/// The item leaves the grid at once, so GetCell no longer finds it, and shrinks away.
	/// </summary>
	public void RemoveCellWithAnimation(int row, int col)
	{
		ItemScoreCell cell = cells[row, col];
		if (cell == null) return;
		cells[row, col] = null;

		iTween.Stop(cell.gameObject);
		iTween.ScaleTo(cell.gameObject, iTween.Hash(
			"x", 0f,
			"y", 0f,
			"time", 0.3f,
			"easetype", iTween.EaseType.linear,
			"oncomplete", "OnRemoveAnimationFinished",
			"oncompletetarget", gameObject,
			"oncompleteparams", cell.gameObject
		));
	}

	void OnRemoveAnimationFinished(GameObject cell)
	{
		NGUITools.Destroy(cell);
	}

	public override void RemoveCell(int row, int col)
	{
		if (cells[row, col] != null)
		{
			NGUITools.Destroy(cells[row, col].gameObject);
			cells[row, col] = null;
		}
	}
}
