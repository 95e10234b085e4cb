// Stands in for the NGUI widget kit: UISpriteAnimation, which steps its sprite through the atlas's
// sprites whose names start with the prefix (in name order) at framesPerSecond on the engine clock.
// The game's version adds mActive (public), loopCount (a non-looping animation plays that many
// times, then stops on its last frame) and the isAnimationWait flag.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] int mFPS = 30;
	[SerializeField] string mPrefix = "";
	[SerializeField] bool mLoop = true;

	// True while playing.
	public bool mActive = true;
	public int loopCount = 1;
	// Set while the game waits on this animation (an attack motion); kept for the game's own use.
	public bool isAnimationWait = false;

	UISprite mSprite;
	float mDelta = 0f;
	int mIndex = 0;
	int mLoopsDone = 0;
	List<string> mSpriteNames = new List<string>();

	public int framesPerSecond { get { return mFPS; } set { mFPS = value; } }

	public string namePrefix
	{
		get { return mPrefix; }
		set
		{
			if (mPrefix != value)
			{
				mPrefix = value;
				RebuildSpriteList();
			}
		}
	}

	public bool loop { get { return mLoop; } set { mLoop = value; } }

	// False once a non-looping animation has shown its last frame.
	public bool isPlaying { get { return mActive; } }

	void Start() { RebuildSpriteList(); }

	void Update()
	{
		if (mActive && mSpriteNames.Count > 1 && mFPS > 0)
		{
			mDelta += Time.deltaTime;
			float rate = 1f / mFPS;
			if (rate < mDelta)
			{
				mDelta = (rate > 0f) ? mDelta - rate : 0f;
				if (++mIndex >= mSpriteNames.Count)
				{
					mIndex = 0;
					mActive = loop || ++mLoopsDone < loopCount;
				}
				if (mActive) mSprite.spriteName = mSpriteNames[mIndex];
			}
		}
	}

	void RebuildSpriteList()
	{
		if (mSprite == null) mSprite = NGUITools.FindComponent<UISprite>(gameObject);
		mSpriteNames.Clear();
		if (mSprite != null && mSprite.atlas != null)
		{
			List<UIAtlas.Sprite> sprites = mSprite.atlas.spriteList;
			for (int i = 0; i < sprites.Count; ++i)
			{
				UIAtlas.Sprite sprite = sprites[i];
				if (string.IsNullOrEmpty(mPrefix) || sprite.name.StartsWith(mPrefix, System.StringComparison.Ordinal))
					mSpriteNames.Add(sprite.name);
			}
			mSpriteNames.Sort(System.StringComparer.Ordinal);
		}
	}

	// Plays again from the first frame.
	public void Reset()
	{
		mActive = true;
		mIndex = 0;
		mLoopsDone = 0;
		if (mSprite != null && mSpriteNames.Count > 0) mSprite.spriteName = mSpriteNames[mIndex];
	}
}
