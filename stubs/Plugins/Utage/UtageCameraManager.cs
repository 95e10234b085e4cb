// Stand-in for the Utage visual-novel kit's camera manager: it fits the kit's game screen
// (defaultWidth x defaultHeight pixels, pixelsToUnits pixels per world unit) to the screen's
// aspect, keeping the width when the screen is narrower, and tells the UI root its scale and height.
using UnityEngine;

public class UtageCameraManager : MonoBehaviour
{
	public int defaultWidth = 800;
	public int defaultHeight = 600;
	public float pixelsToUnits = 100f;

	public int CurrentHeight
	{
		get
		{
			float screenAspect = (float)Screen.width / Screen.height;
			float gameAspect = (float)defaultWidth / defaultHeight;
			return screenAspect < gameAspect ? Mathf.RoundToInt(defaultWidth / screenAspect) : defaultHeight;
		}
	}

	/// <summary>World units per pixel for the 2D root.</summary>
	public float GetRoot2DScale()
	{
		return 1f / pixelsToUnits;
	}
}
