/*
 * Each frame, including in the editor, forces the sibling UIRoot to fixed-size scaling with height
 * manualHeight, raised when the screen is narrower than manualWidth:manualHeight, and lifts its
 * height limits.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIRootScale : MonoBehaviour {
	UIRoot uiRoot_;

	public int manualWidth = 320;
	public int manualHeight = 480;

	public float ratio {get {
		if (!uiRoot_) return 1.0f;
		return Screen.height / (float)uiRoot_.manualHeight;
	}}

	void Awake () {
		uiRoot_ = GetComponent<UIRoot>();
	}

	void Update () {
		if (!uiRoot_ || manualWidth <= 0 || manualHeight <= 0) return;

		// 範囲外対策
		int h = manualHeight;
		// Screen 640x1136 with 320x480 gives 363520/307200 ≈ 1.183, so h becomes 568.
		float ratio = (float)(Screen.height * manualWidth) / (float)(Screen.width * manualHeight);
		if (ratio > 1f)
			h = (int)(h * ratio);

		if (uiRoot_.scalingStyle != UIRoot.Scaling.FixedSize)
			uiRoot_.scalingStyle = UIRoot.Scaling.FixedSize;

		if (uiRoot_.manualHeight != h)
			uiRoot_.manualHeight = h;

		if (uiRoot_.minimumHeight > 1)
			uiRoot_.minimumHeight = 1;

		if (uiRoot_.maximumHeight < int.MaxValue)
			uiRoot_.maximumHeight = int.MaxValue;
	}
}
