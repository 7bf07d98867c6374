// Stand-in for NGUI's UILabel: a text widget that resizes to its text, as NGUI's "resize freely"
// overflow does. Its width is the longest line at a fixed number of pixels per character.
using UnityEngine;

public class UILabel : UIWidget
{
	const int pixelsPerCharacter = 12;

	public string text = string.Empty;

	public override int width
	{
		get
		{
			int longest = 0;
			if (text != null)
			{
				foreach (string line in text.Split('\n'))
				{
					longest = Mathf.Max(longest, line.Length);
				}
			}
			return longest * pixelsPerCharacter;
		}
	}
}
