using UnityEngine;
using System.Collections;

namespace C
{

	/// <summary>
	/// StoryCharacter
	/// </summary>
	public class StoryCharacter {
		/// <summary>
		/// 名前
		/// </summary>
		public string name { get; set; }
		/// <summary>
		/// 色
		/// </summary>
		public string color { get; set; }

		/// <summary>
		/// 色付きの名前を取得
		/// </summary>
		public string GetName()
		{
			// Without a color the name is plain; otherwise it is wrapped in an NGUI color tag,
			// e.g. "[ff0000]Name".
			if (color == null) {
				return name;
			}
			return string.Format("[{0}]{1}", color, name);
		}
	}


	/// <summary>
	/// StoryPosition
	/// </summary>
	public class StoryPosition {
		/// <summary>
		/// poisition
		/// </summary>
		public Vector3 position { get; set; }
		/// <summary>
		/// scale
		/// </summary>
		public Vector3 scale { get; set; }
	}

	/// <summary>
	/// StoryImage
	/// </summary>
	public class StoryImage {
		/// <summary>
		/// spriteName
		/// </summary>
		public string spriteName { get; set; }
		/// <summary>
		/// atlas
		/// </summary>
		public UIAtlas atlas { get; set; }
		/// <summary>
		/// size
		/// </summary>
		public Vector2 size { get; set; }
	}



	/// <summary>
	/// トランジション情報のファクトリー
	/// </summary>
	public abstract class StoryTransition {
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public abstract IEnumerator Process(GameObject go, float time);

		/// <summary>
		/// Local x only, eased out; y and z are left alone.
		/// </summary>
		public Hashtable getTransitionHash(float x, float time)
		{
			return iTween.Hash(
				"x", x,
				"islocal", true,
				"time", time,
				"easetype", iTween.EaseType.easeOutQuad
			);
		}
	}

	/// <summary>
	/// 左からIN
	/// </summary>
	public class MoveInLeftTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			// MoveFrom starts at x = -600 and slides back to the current spot.
			iTween.MoveFrom(go, getTransitionHash(-600f, time));
			yield return new WaitForSeconds(time);
		}
	}
	/// <summary>
	/// 右からIN
	/// </summary>
	public class MoveInRightTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			iTween.MoveFrom(go, getTransitionHash(600f, time));
			yield return new WaitForSeconds(time);
		}
	}

	/// <summary>
	/// 左にOUT
	/// </summary>
	public class MoveOutLeftTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			iTween.MoveTo(go, getTransitionHash(-600f, time));
			yield return new WaitForSeconds(time);
		}
	}
	/// <summary>
	/// 右にOUT
	/// </summary>
	public class MoveOutRightTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			// Moves 600 to the right of where the object is now, unlike the other moves, which go
			// to a fixed x.
			var beforeX = go.transform.localPosition.x;
			iTween.MoveTo(go, getTransitionHash(600f+beforeX, time));
			yield return new WaitForSeconds(time);
		}
	}

	/// <summary>
	/// 左に移動
	/// </summary>
	public class MoveLeftTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			// The move takes half the time; the rest of the wait is a pause.
			iTween.MoveTo(go, getTransitionHash(-75f, time/2f));
			yield return new WaitForSeconds(time);
		}
	}
	/// <summary>
	/// 真ん中に移動
	/// </summary>
	public class MoveCenterTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			iTween.MoveTo(go, getTransitionHash(0f, time/2f));
			yield return new WaitForSeconds(time);
		}
	}
	/// <summary>
	/// 右に移動
	/// </summary>
	public class MoveRightTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			iTween.MoveTo(go, getTransitionHash(75f, time/2f));
			yield return new WaitForSeconds(time);
		}
	}


	/// <summary>
	/// FadeInTransition
	/// </summary>
	public class FadeInTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			// Alpha is set to 0 at once first, so the fade always starts fully clear.
			TweenAlpha.Begin(go, 0f, 0f);
			var tweenAlpha = TweenAlpha.Begin(go, time/2f, 1f);

			yield return new WaitForSeconds(time);
		}
	}
	/// <summary>
	/// FadeOutTransition
	/// </summary>
	public class FadeOutTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			// Alpha is set to 1 at once first, so the fade always starts fully shown.
			TweenAlpha.Begin(go, 0f, 1f);
			var tweenAlpha = TweenAlpha.Begin(go, time/2f, 0f);

			yield return new WaitForSeconds(time);
		}
	}
	/// <summary>
	/// カード揺れ
	/// </summary>
	public class CardShakeTransition : StoryTransition
	{
		/// <summary>
		/// トランジション情報の生成
		/// </summary>
		public override IEnumerator Process(GameObject go, float time)
		{
			// Shakes the child "Inner" so the parent keeps its place; a missing child throws.
			GameObject goInner = go.transform.FindChild("Inner").gameObject;

			iTween.ShakePosition(goInner, iTween.Hash(
				"amount", new Vector3(4f, 4f, 0f),
				"islocal", true,
				"time", time
			));
			yield return new WaitForSeconds(time);
			// Reset to the origin after the shake, so any offset Inner had before is lost.
			goInner.transform.localPosition = new Vector3(0f, 0f, 0f);
		}
	}
}
