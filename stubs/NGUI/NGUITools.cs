// Stand-in for NGUI's NGUITools: adding a clone of a prefab under a parent, and destroying.
using UnityEngine;

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Transform t = go.transform;
		t.SetParent(parent.transform, false);
		t.localPosition = Vector3.zero;
		t.localScale = Vector3.one;
		go.SetActive(true);
		return go;
	}

	// Unparented at once, so grids and child lookups stop seeing it before the engine removes it.
	public static void Destroy(Object obj)
	{
		if (obj == null)
		{
			return;
		}
		GameObject go = obj as GameObject;
		if (go != null)
		{
			go.transform.parent = null;
		}
		Object.Destroy(obj);
	}
}
