// Stand-in for NGUI's UIGrid: Reposition lays the active children out in a row (or column), one
// cell apart, in their order under the grid.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public void Reposition()
	{
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * index, 0f, child.localPosition.z)
				: new Vector3(0f, -cellHeight * index, child.localPosition.z);
			index++;
		}
	}
}
