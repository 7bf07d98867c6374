/*
 * Slides a highlight bar to the selected instrument row, tinted with that row's color at half
 * alpha, and hides it for negative rows.
 */
using UnityEngine;

public class SelectedInstHighlightManager : MonoBehaviour
{
	const int rowCount = 11;
	public InstSelectKeyManager instSelectKeyManager;
	public GameObject selectedInstHighlight;
	float bottom;
	UISprite sprite;

	void Start()
	{
		bottom = selectedInstHighlight.transform.localPosition.y;
		sprite = selectedInstHighlight.GetComponent<UISprite>();
	}

	public void Move(int row)
	{
		if (row < 0)
		{
			selectedInstHighlight.GetComponent<UISprite>().enabled = false;
		}
		else
		{
			selectedInstHighlight.GetComponent<UISprite>().enabled = true;
		}

		int scoreCellHeight = 24;

		Color c = instSelectKeyManager.GetInstColor(row);
		sprite.color = new Color(c.r, c.g, c.b, .5f);

		// Rows are 24 units apart from the starting y, so row 3 tweens to bottom + 72 over 0.125
		// s.
		iTween.MoveTo(selectedInstHighlight, iTween.Hash(
			"y", bottom + row * scoreCellHeight,
			"islocal", true,
			"time", 0.125f,
			"easetype", iTween.EaseType.easeInOutQuad
		));
	}
}
