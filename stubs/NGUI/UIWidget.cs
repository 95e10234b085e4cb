// Stands in for the NGUI widget kit: UIWidget and the widgets the game uses (UISprite, UIFilledSprite,
// UILabel, UITexture). They keep their state; nothing is drawn. As in NGUI 2, a widget's size is its
// transform's local scale.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mDepth = 0;

	public Color color { get { return mColor; } set { mColor = value; } }

	public float alpha { get { return mColor.a; } set { mColor.a = value; } }

	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public virtual Texture mainTexture { get { return null; } set { } }

	// The widget's corner at local (0,0) relative to its pivot, in units of its size.
	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}
}

public class UISprite : UIWidget
{
	// The atlas is an asset reference; typed Object so that the engine's scene-content rule
	// leaves it empty, as the editor does, while copies keep it.
	[SerializeField] Object mAtlas;
	[SerializeField] string mSpriteName = "";

	UIAtlas.Sprite mSprite;
	UIAtlas mBlankAtlas;

	// Missing art: a placeholder's sprite, whose atlas the prefab would give, has a blank atlas
	// (no sprites), as long as the code sets none.
	public UIAtlas atlas
	{
		get
		{
			if (mAtlas == null && gameObject.placeholder && mBlankAtlas == null)
				mBlankAtlas = new GameObject("BlankAtlas", null, true, true, 0).AddComponent<UIAtlas>();
			return (mAtlas as UIAtlas) ?? mBlankAtlas;
		}
		set
		{
			if (mAtlas == value) return;
			mAtlas = value;
			mSprite = null;
			// As NGUI: a sprite given an atlas without a name shows the atlas's first sprite.
			if (string.IsNullOrEmpty(mSpriteName) && value != null && value.spriteList.Count > 0)
				mSpriteName = value.spriteList[0].name;
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName == value) return;
			mSpriteName = string.IsNullOrEmpty(value) ? "" : value;
			mSprite = null;
		}
	}

	public override Texture mainTexture
	{
		get
		{
			UIAtlas a = atlas;
			Material mat = (a != null) ? a.spriteMaterial : null;
			return (mat != null) ? mat.mainTexture : null;
		}
	}

	// The atlas entry of the current sprite name (the atlas's first sprite when no name is set),
	// or null when the atlas does not hold it.
	public UIAtlas.Sprite GetAtlasSprite()
	{
		if (mSprite != null && mSprite.name == mSpriteName) return mSprite;
		mSprite = null;
		UIAtlas a = mAtlas as UIAtlas;
		// No atlas here stands for the scene's atlas asset, absent on these machines: a named
		// sprite gets a blank entry of that name.
		if (a == null) return string.IsNullOrEmpty(mSpriteName) ? null : (mSprite = new UIAtlas.Sprite { name = mSpriteName });
		if (!string.IsNullOrEmpty(mSpriteName))
		{
			mSprite = a.GetSprite(mSpriteName);
		}
		else if (a.spriteList.Count > 0)
		{
			mSprite = a.spriteList[0];
			mSpriteName = mSprite.name;
		}
		return mSprite;
	}
}

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mLineWidth = 0;
	[SerializeField] bool mShrinkToFit = false;
	[SerializeField] int mLineHeight = 0;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public int lineWidth { get { return mLineWidth; } set { mLineWidth = value; } }

	public int lineHeight { get { return mLineHeight; } set { mLineHeight = value; } }

	public bool shrinkToFit { get { return mShrinkToFit; } set { mShrinkToFit = value; } }
}

public class UITexture : UIWidget
{
	// Typed Object so that the engine's scene-content rule leaves it empty (no texture).
	[SerializeField] Object mTexture;
	[SerializeField] Shader mShader;

	public override Texture mainTexture { get { return mTexture as Texture; } set { mTexture = value; } }

	public Shader shader { get { return mShader; } set { mShader = value; } }
}
