/*
 * Draws one grid cell according to its Type. Each Update puts baseColor back on the first frame
 * after a type change. A per-type branch then holds the sprite at baseColor, blinks it, hides it
 * behind an "icon_ng" icon, or paints it black under a skull icon that scales in from 3x. The Type
 * setter and Update share isTypeChanged, so those one-off steps run once per change.
 */
using UnityEngine;

public class ScoreCell : MonoBehaviour
{
	public enum Types
	{
		Null,
		Base,
		FillInPreview,
		FillInPreviewRemove,
		FillInAnswer,
		FillInAnswerRemove,
		SkullDecreaseScore,
		SkullDamage
	}

	ScoreCell.Types type;
	public ScoreCell.Types Type
	{
		get { return type; }
		set
		{
			if (type != value) isTypeChanged = true;
			type = value;
		}
	}
	public UISprite icon;
	private UISprite img;
	public Color baseColor;
	private Color removeTargetColor = new Color(0f, 0f, 0f, 1f);
	private float blinkDelta;
	private bool isTypeChanged;

	void Awake()
	{
		img = GetComponent<UISprite>();
	}

	void Start()
	{
		// Whatever color the sprite holds before its first frame becomes baseColor, and the sprite
		// stays blank until Update applies a type.
		baseColor = img.color;

		img.color = Color.clear;
	}

	void Update()
	{
		// The sprite is re-enabled every frame, so only the two Remove branches, which disable it
		// again, keep it hidden.
		img.enabled = true;
		if (isTypeChanged)
		{
			img.color = baseColor;
			blinkDelta = 0f;
		}

		switch (type)
		{
			case ScoreCell.Types.Base:
			case ScoreCell.Types.FillInAnswer:
				if (!img.color.Equals(baseColor))
				{
					img.color = baseColor;
				}
				if (null != icon)
				{
					icon.gameObject.SetActive(false);
				}
				break;
			case ScoreCell.Types.FillInAnswerRemove:
				img.enabled = false;
				icon.spriteName = "icon_ng";
				icon.gameObject.SetActive(true);
				break;
			case ScoreCell.Types.FillInPreview:
				// With 0.04 s frames, blinkDelta reads 0.04, 0.08 and then 0.12, so the fourth
				// Update flips the color and each phase lasts about 0.16 s.
				if (blinkDelta > 0.1f)
				{
					if (img.color.Equals(baseColor))
					{
						img.color = Color.clear;
					}
					else
					{
						img.color = baseColor;
					}
					blinkDelta = 0f;
				}
				else
				{
					blinkDelta += Time.deltaTime;
				}
				icon.gameObject.SetActive(false);
				break;
			case ScoreCell.Types.FillInPreviewRemove:
				// The sprite stays hidden, but its color still alternates as a phase flag, and the
				// icon shows whenever the color was clear before the flip.
				img.enabled = false;
				if (blinkDelta > 0.1f)
				{
					icon.spriteName = "icon_ng";
					if (img.color.Equals(baseColor))
					{
						icon.gameObject.SetActive(false);
						img.color = Color.clear;
					}
					else
					{
						icon.gameObject.SetActive(true);
						img.color = baseColor;
					}
					blinkDelta = 0f;
				}
				else
				{
					blinkDelta += Time.deltaTime;
				}
				break;
			case ScoreCell.Types.SkullDecreaseScore:
				if (isTypeChanged)
				{
					iTween.ScaleFrom(icon.gameObject, iTween.Hash(
						"x", 3f,
						"y", 3f,
						"time", .1f,
						"easetype", iTween.EaseType.linear
					));
				}
				img.color = removeTargetColor;
				icon.spriteName = "icon_skull_1";
				icon.gameObject.SetActive(true);
				break;
			case ScoreCell.Types.SkullDamage:
				if (isTypeChanged)
				{
					iTween.ScaleFrom(icon.gameObject, iTween.Hash(
						"x", 3f,
						"y", 3f,
						"time", .5f,
						"easetype", iTween.EaseType.linear
					));
				}
				img.color = removeTargetColor;
				icon.spriteName = "icon_skull_2";
				icon.gameObject.SetActive(true);
				break;
		}

		isTypeChanged = false;
	}
}
