/*
 * Keeps an 11 by 16 grid of ScoreCell objects and creates each one on first use. Removal only
 * hides a cell and never destroys it. Callers pass whole grids of ScoreCell.Types or their integer
 * values. Each non-Null entry is shown, retyped and tinted with its row's instrument color at the
 * current CellAlpha, and a Null entry hides the cell. A reusable score popup is kept for each
 * cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScoreCellManager : CellManagerAbstract
{
	public InstSelectKeyManager instSelectKeyManager;

	public GameObject ScoreCellObj;
	public GameObject PopUpScoreObj;

	public bool isFillInScore;

	public bool ignoreAnimation;

	GameObject[,] scoreCells;
	int cellWidth = 66;
	int cellHeight = 24;

	float cellAlpha = 1f;
	/// <summary>
	/// The new alpha is written into each existing cell's baseColor. Base and FillInAnswer cells
	/// take it on their next Update, and blinking cells take it at their next toggle.
	/// </summary>
	public float CellAlpha
	{
		get { return cellAlpha; }
		set
		{
			cellAlpha = value;
			for (int row = 0; row < 11; row++)
			{
				Color rowColor = GetCellColor(row);
				for (int col = 0; col < 16; col++)
				{
					if (null != scoreCells[row, col])
					{
						scoreCells[row, col].GetComponent<ScoreCell>().baseColor = rowColor;
					}
				}
			}
		}
	}

	/// <summary>
	/// Popups are keyed by row * 100 + col, so row 3, column 5 reuses key 305.
	/// </summary>
	Dictionary<int, GameObject> popupCache = new Dictionary<int, GameObject>();

	protected override void Start()
	{
		base.Start();

		scoreCells = new GameObject[11, 16];

		InitCells();
	}

	Color GetCellColor(int row)
	{
		Color instColor = null != instSelectKeyManager ? instSelectKeyManager.GetInstColor(row) : Color.white;
		// Only RGB comes from the instrument, and alpha is always replaced by cellAlpha. Without
		// an InstSelectKeyManager every row is white.
		return new Color(instColor.r, instColor.g, instColor.b, this.cellAlpha);
	}

	void InitCells()
	{
		for (int row = 0; row < 11; row++)
		{
			Color rowColor = GetCellColor(row);
			for (int col = 0; col < 16; col++)
			{
				// Creating and then hiding every cell means all 176 objects exist after Start, so
				// later calls only toggle and retype them.
				SetCell(row, col, ScoreCell.Types.Base, rowColor);
				RemoveCell(row, col);
			}
		}
	}

	public void SetCells(ScoreCell.Types[,] cells, bool needResetEffect = false)
	{
		for (int row = 0; row < 11; row++)
		{
			Color rowColor = GetCellColor(row);
			for (int col = 0; col < 16; col++)
			{
				if (cells[row, col] == ScoreCell.Types.Null && null != scoreCells[row, col])
				{
					RemoveCell(row, col);
				}
				else if (cells[row, col] != ScoreCell.Types.Null)
				{
					SetCell(row, col, cells[row, col], rowColor, needResetEffect);
				}
			}
		}
	}

	public void SetCellsByIntArray(int[,] cells)
	{
		for (int row = 0; row < 11; row++)
		{
			Color rowColor = GetCellColor(row);
			for (int col = 0; col < 16; col++)
			{
				if (cells[row, col] == 0 && null != scoreCells[row, col])
				{
					RemoveCell(row, col);
				}
				else if (cells[row, col] != 0)
				{
					// Integers map by enum order: 1 is Base, 2 is FillInPreview and 7 is
					// SkullDamage, while 0 hides the cell.
					SetCell(row, col, (ScoreCell.Types)cells[row, col], rowColor);
				}
			}
		}
	}

	public void PopupScore(int row, int col, string str, Color color)
	{
		if (PopUpScoreObj == null) return;

		var key = row * 100 + col;
		if (!popupCache.ContainsKey(key))
		{
			popupCache.Add(key, NGUITools.AddChild(gameObject, PopUpScoreObj));
		}
		var popup = popupCache[key];
		popup.SetActive(true);

		Vector3 pos = popup.transform.localPosition;
		// The popup is centered on the cell as in GetCellLocalPosition and floats up 24 units over
		// 0.125 s. _PopupScore hides it 0.25 s later.
		pos.x = bottomLeft.x + (col + 1) * cellWidth - cellWidth / 2;
		pos.y = bottomLeft.y + (row + 1) * cellHeight - cellHeight / 2;
		popup.transform.localPosition = pos;
		popup.GetComponentInChildren<UILabel>().text = str;
		popup.GetComponentInChildren<UISprite>().color = color;
		iTween.MoveTo(popup, iTween.Hash(
			"y", pos.y + 24f,
			"islocal", true,
			"time", 0.125f,
			"easetype", iTween.EaseType.easeInOutQuad
		));

		StartCoroutine(_PopupScore(popup));
	}
	IEnumerator _PopupScore(GameObject popup)
	{
		yield return new WaitForSeconds(.25f);
		popup.SetActive(false);
	}

	public void SetCell(int row, int col, ScoreCell.Types cellType, Color color, bool needResetEffect = false)
	{
		GameObject cell = null;
		bool isNeedAnimeNewCell = false;
		if (null == scoreCells[row, col])
		{
			cell = NGUITools.AddChild(gameObject, ScoreCellObj);
			cell.transform.localPosition = GetCellLocalPosition(row, col);
			scoreCells[row, col] = cell;
		}
		else
		{
			cell = scoreCells[row, col];
			// This is true only when the cell was already visible. New or hidden cells get the
			// scale-in, and so does every cell when needResetEffect is set.
			isNeedAnimeNewCell = cell.activeSelf;
			cell.SetActive(true);
		}

		if (!ignoreAnimation)
		{
			// Stopping any running tween and resetting the scale to 1 makes ScaleFrom, which
			// animates from 2x back to the current scale, end at full size.
			iTween.Stop(cell.gameObject);
			cell.transform.localScale = new Vector3(1, 1);
			if (needResetEffect || !isNeedAnimeNewCell)
			{
				iTween.ScaleFrom(cell.gameObject, iTween.Hash(
					"x", 2f,
					"y", 2f,
					"time", .1f,
					"easetype", iTween.EaseType.linear
				));
			}
		}

		cell.GetComponent<UISprite>().color = color;
		// Type is set last, so ScoreCell restores its color and blink timer on its next Update
		// when the type differs.
		cell.GetComponent<ScoreCell>().Type = cellType;
	}

	public override void RemoveCell(int row, int col)
	{
		if (null != scoreCells[row, col])
		{
			scoreCells[row, col].SetActive(false);
		}
	}

	public GameObject GetCell(int row, int col)
	{
		if (row < 0 || 11 <= row || col < 0 || 16 <= col)
		{
			return null;
		}
		return scoreCells[row, col];
	}

	public Vector3 GetCellLocalPosition(int row, int col)
	{
		Vector3 cellPos = Vector3.zero;
		// This gives the cell's center with integer halving: column 0, row 0 sits at bottomLeft
		// plus (66 - 33, 24 - 12) = (33, 12).
		cellPos.x = bottomLeft.x + (col + 1) * cellWidth - cellWidth / 2;
		cellPos.y = bottomLeft.y + (row + 1) * cellHeight - cellHeight / 2;
		return cellPos;
	}

	public bool IsActiveCell(int row, int col)
	{
		GameObject cell = GetCell(row, col);
		return null != cell && cell.activeSelf;
	}
}
