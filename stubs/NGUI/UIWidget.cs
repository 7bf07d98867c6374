// Stand-in for NGUI's UIWidget: the colour and pixel size of something drawn on the UI. Nothing is
// drawn headless; the values are kept for the scripts (and tests) that read them.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public virtual int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}
}
