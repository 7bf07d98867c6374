// Stand-in for NGUI's UIScrollView: a clipped area whose content the player drags. Headless nothing
// drags it, so its content never leaves the start position and ResetPosition has nothing to undo.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public void ResetPosition()
	{
	}
}
