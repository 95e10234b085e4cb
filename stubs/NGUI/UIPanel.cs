// Stands in for the NGUI widget kit: UIPanel (alpha, clip range), UIRoot, UIDraggablePanel (content
// bounds from its widgets, reset to the top-left of the clip area), UIDragPanelContents and SpringPanel.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector4 mClipRange = Vector4.zero;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	// Centre x, y and size z, w of the clip area in the panel's local space.
	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
}

public class UIDraggablePanel : MonoBehaviour
{
	// Which axes a drag may move; the game sets zero to freeze the panel.
	public Vector3 scale = new Vector3(1f, 1f, 0f);

	// Scrolls so that the content's top-left corner sits at the clip area's top-left corner (on the
	// axes the panel moves along).
	public void ResetPosition()
	{
		UIPanel panel = NGUITools.FindComponent<UIPanel>(gameObject);
		if (panel == null) return;
		SpringPanel sp = NGUITools.FindComponent<SpringPanel>(gameObject);
		if (sp != null) sp.enabled = false;

		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 cr = panel.clipRange;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		float ox = b.min.x + hx;
		float oy = b.max.y - hy;

		Vector3 pos = transform.localPosition;
		if (scale.x != 0f) pos.x += cr.x - ox;
		if (scale.y != 0f) pos.y += cr.y - oy;
		transform.localPosition = pos;

		cr.x = ox;
		cr.y = oy;
		panel.clipRange = cr;
	}
}

public class UIDragPanelContents : MonoBehaviour
{
	// Object-typed so that the engine's scene-content rule leaves it empty, as the editor does.
	[SerializeField] Object mDraggablePanel;

	public UIDraggablePanel draggablePanel { get { return mDraggablePanel as UIDraggablePanel; } set { mDraggablePanel = value; } }
}

// Eases a panel's local position to the target, moving its clip area the other way so the view
// follows, and disables itself on arrival.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	float mThreshold = 0f;

	void Update()
	{
		float delta = Time.deltaTime;
		Transform t = transform;
		if (mThreshold == 0f) mThreshold = (target - t.localPosition).magnitude * 0.005f;

		Vector3 before = t.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, delta);

		if (mThreshold >= (after - target).magnitude)
		{
			after = target;
			enabled = false;
		}
		t.localPosition = after;

		UIPanel panel = NGUITools.FindComponent<UIPanel>(gameObject);
		if (panel != null)
		{
			Vector3 offset = after - before;
			Vector4 cr = panel.clipRange;
			cr.x -= offset.x;
			cr.y -= offset.y;
			panel.clipRange = cr;
		}
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = NGUITools.FindComponent<SpringPanel>(go);
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.mThreshold = 0f;
		sp.enabled = true;
		return sp;
	}
}
