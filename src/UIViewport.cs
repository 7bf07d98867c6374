using UnityEngine;

/// <summary>
/// This script isn't necessary for widgets to work, but it's very useful for scaled scroll views, clipped scroll views,
/// or any time you want to show a small portion of one panel within another -- for example a mini-map.
/// 
/// Note that if you only want to show a minimap, you don't need two UIPanels. You can just use one and and adjust
/// the DrawCalls in that panel to only show the area of interest.
/// </summary>

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Viewport rect is normalized with y growing upward, so the bottom-right corner gives
			// y and height is tl.y - br.y. Example: a 1000x500 screen with tl (100,400) and br
			// (300,100) gives rect (0.1, 0.2, 0.2, 0.6).
			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height, (br.x - tl.x) / Screen.width,
			                     (tl.y - br.y) / Screen.height);

			// Orthographic size follows the fraction of screen height shown.
			float size = fullSize * rect.height;
			// Assigned only on change, so unchanged frames write nothing.
			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
