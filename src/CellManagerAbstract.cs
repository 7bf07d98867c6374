using UnityEngine;

/// <summary>
/// Base of the 11-row by 16-column score grids; cells are placed from bottomLeft, the local
/// position of the grid's lower-left corner.
/// </summary>
public abstract class CellManagerAbstract : MonoBehaviour
{
	public Vector2 bottomLeft;

	protected virtual void Start()
	{
	}

	public abstract void RemoveCell(int row, int col);
}
