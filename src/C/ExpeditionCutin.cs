/*
 * Positions a card cut-in under a given parent, loads the card's 640x158 asset-bundle image into
 * the Image object, and then slides the cut-in in two linear tween stages. Init must run before
 * LoadImage, because LoadImage reads the card stored by Init. A caller can poll DoesLoadComplete
 * until the load callback has fired. StartCutin moves the object by MoveAmount0, and its finish
 * message calls StartCutout, which moves it on by MoveAmount1 from wherever the first stage
 * stopped.
 */
using UnityEngine;
using Utility;

namespace C
{
	/// <summary>
	/// [クエスト] クエスト購入のカードカットイン。
	/// </summary>
	public class ExpeditionCutin : drataLorSceneBehaviour {
		//-- INSPECTOR -----------------------
		public UnityEngine.GameObject Image;
		public float DelayTime0;
		public Vector3 MoveAmount0;
		public float MoveTime0;
		public float DelayTime1;
		public Vector3 MoveAmount1;
		public float MoveTime1;

		//-- FIELD -----------------------
		//カードのデータ
		private Models.CardStructure Card;
		//ローディング完了フラグ
		private bool loadComplete;
		//-- INSPECTOR END -----------------------

		//-- PUNCTUATION -----------
		public static Vector3 defaultScale = new Vector3(320, 79, 1);
		//-- Public Method ------------------

		///ローディング完了を伝える
		public bool DoesLoadComplete()
		{
			return this.loadComplete;
		}

		///カードのデータを入れる
		public void Init( Models.CardStructure card, Transform parent, Vector3 localPosition )
		{
			this.Card = card;

			transform.parent = parent;
			transform.localPosition = localPosition;
			// The scale is set absolutely, whatever the new parent's scale is.
			transform.localScale = defaultScale;
		}
		///カードの画像を読み込む
		public void LoadImage()
		{
			//最初にロードの状態をセットする
			this.loadComplete = false;

			Models.AssetBundleInfoStructure abInfo = this.Card.Image640x158AbInfo;
			// With no bundle info this returns after loadComplete was reset to false, and no load
			// is started.
			if( abInfo == null ) return;
			
			//画像の読み込み
			var smgr = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
			smgr.SetCallback( ( Texture2D texture ) =>
			{
				//ロード完了
				this.loadComplete = true;

				// The flag is set before the null check, so a failed load still reports
				// completion.
				if ( texture == null ) return;

				//画像を表示させる
				base.SetUITexture(Image, texture);
			} );
			// The coroutine runs on the G singleton, so it is not tied to this cut-in's own
			// lifetime.
			Singleton<G>.Instance.StartCoroutine( smgr.Load(null, false, true) );
		}
		///カットイン 
		public void StartCutin()
		{
			TweenPosition tween = TweenPosition.Begin(this.gameObject, MoveTime0, transform.localPosition);
			tween.to = transform.localPosition + MoveAmount0;
			tween.delay = DelayTime0;
			tween.method = UITweener.Method.Linear;
			tween.eventReceiver = this.gameObject;
			// When the tween finishes, it sends this method name to the event receiver, chaining
			// the cut-out onto the cut-in.
			tween.callWhenFinished = "StartCutout";
		}

		///カットアウト
		public void StartCutout()
		{
			TweenPosition tween = TweenPosition.Begin(this.gameObject, MoveTime1, transform.localPosition);
			tween.to = transform.localPosition + MoveAmount1;
			tween.delay = DelayTime1;
			tween.method = UITweener.Method.Linear;
			tween.eventReceiver = this.gameObject;
			// Begin can hand back the tweener left from the cut-in, so clearing the name stops
			// StartCutout from running again.
			tween.callWhenFinished = "";
		}
	}
}
