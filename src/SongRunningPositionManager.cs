/*
 * Moves the play-position marker to a column and hides it for negative columns.
 */
using UnityEngine;

public class SongRunningPositionManager : MonoBehaviour
{
	const int colCount = 16;
	public GameObject songRunningPosition;
	float left;

	void Start()
	{
		left = songRunningPosition.transform.localPosition.x;
	}

	public void Move(int col)
	{
		if (col < 0)
		{
			songRunningPosition.GetComponent<UISprite>().enabled = false;
		}
		else
		{
			songRunningPosition.GetComponent<UISprite>().enabled = true;
		}

		int scoreCellWidth = 66;

		Vector3 pos = songRunningPosition.transform.localPosition;
		// The marker jumps without tweening, so column 2 sits at left + 132 because columns are 66
		// apart.
		pos.x = left + col * scoreCellWidth;
		songRunningPosition.transform.localPosition = pos;
	}
}
