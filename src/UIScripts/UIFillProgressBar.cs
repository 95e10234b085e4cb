// The game's fill gauge (UIFillProgressBar): it keeps a current value out of valueMax and shows the
// ratio as the fill of its UIFilledSprite, easing there over time unless effectSmoothChange is off.
using UnityEngine;

public class UIFillProgressBar : MonoBehaviour
{
	public float valueMax = 100f;
	public float valueCurrent = 0f;
	public bool effectSmoothChange = true;

	// Fraction of a full bar the shown fill moves per second while easing.
	const float SmoothSpeed = 2f;

	float mShown = -1f;

	// Sets the value as a fraction (0..1) of valueMax.
	public void SetValueF(float ratio) { valueCurrent = ratio * valueMax; }

	public void SetValueCurrent(float value) { valueCurrent = value; }

	void Update()
	{
		float target = (valueMax > 0f) ? Mathf.Clamp01(valueCurrent / valueMax) : 0f;
		float step = SmoothSpeed * Time.deltaTime;
		if (mShown < 0f || !effectSmoothChange || System.Math.Abs(target - mShown) <= step) mShown = target;
		else mShown += (target > mShown) ? step : -step;

		UIFilledSprite fill = GetComponentInChildren<UIFilledSprite>();
		if (fill != null) fill.fillAmount = mShown;
	}
}
