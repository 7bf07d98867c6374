// Stand-in for NGUI's UICamera, which turns touches into messages to the touched object. Headless
// there are no touches: the host and tests call these instead. A message reaches every component of
// the object, but never an inactive object, one whose UIButton is disabled or one whose collider is
// disabled (NGUI hits colliders); then nothing is sent and false is returned.
using UnityEngine;

public static class UICamera
{
	public static bool Click(GameObject go)
	{
		if (!Send(go, "OnPress", true))
		{
			return false;
		}
		Send(go, "OnPress", false);
		Send(go, "OnClick", null);
		return true;
	}

	// A drag that starts on from and passes over over; true when over got OnDragOver.
	public static bool DragOver(GameObject from, GameObject over)
	{
		if (!Send(from, "OnPress", true))
		{
			return false;
		}
		Send(from, "OnDragStart", null);
		bool delivered = Send(over, "OnDragOver", from);
		Send(from, "OnDragEnd", null);
		Send(from, "OnPress", false);
		return delivered;
	}

	public static bool Swipe(GameObject go, Vector2 delta)
	{
		if (!Send(go, "OnDragStart", null))
		{
			return false;
		}
		Send(go, "OnDrag", delta);
		Send(go, "OnDragEnd", null);
		return true;
	}

	static bool Send(GameObject go, string message, object arg)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return false;
		}
		UIButton button = go.GetComponent<UIButton>();
		Collider2D collider = go.GetComponent<Collider2D>();
		if ((button != null && !button.enabled) || (collider != null && !collider.enabled))
		{
			return false;
		}
		if (arg == null)
		{
			go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
		return true;
	}
}
