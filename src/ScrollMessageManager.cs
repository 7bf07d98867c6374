/*
 * Scrolls the static message as a ticker. A change rebuilds the label from repeated copies, and
 * every 0.5 s the label shifts 40 units left.
 */
using UnityEngine;

public class ScrollMessageManager : MonoBehaviour
{
	public static string message = string.Empty;
	public UILabel messageLabel;
	private int panelWidth = 456;
	string _message;
	int oneMessageWidth;
	float stepTime;

	void Update()
	{
		if (!message.Equals(_message))
		{
			_message = message;
			messageLabel.text = message + "      ";
			oneMessageWidth = messageLabel.width;
			while (messageLabel.width < panelWidth + oneMessageWidth)
			{
				messageLabel.text += message + "      ";;
			}
		}
		stepTime += Time.deltaTime;
		if (stepTime >= .5f)
		{
			Vector3 pos = messageLabel.transform.localPosition;
			pos.x -= 40f;
			// Jumping back by one copy's width lands on identical text: with a width of 200, the
			// label wraps at x ≤ -100.
			if (pos.x <= - oneMessageWidth / 2f)
			{
				pos.x += oneMessageWidth;
			}
			messageLabel.transform.localPosition = pos;
			stepTime = 0f;
		}
	}
}
