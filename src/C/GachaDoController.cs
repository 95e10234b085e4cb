/*
 * Plays the gacha reveal as a book animation, then leaves the scene. AfterInit loads the gacha
 * log, takes the card to show, and finds the highest rank among the logged cards, which picks the
 * book colours. It disables the tap collider until the closed book has appeared and wires a tap to
 * redirectToNextScene. It then runs the timed animation sequence. Either the end of the sequence
 * or a tap reaches goNextScene, which stores the follow-up scene name and switches to "Newcomer";
 * a missing log or card jumps straight there.
 */
using Models;

using Utility;
using System.Collections;
using Utility.Server;

using System;
using UnityEngine;

namespace C {
	public class GachaDoController : GachaBase {
		public GameObject Card;
		public GameObject CardData;
		public GameObject AnimationGroup01;
		public GameObject AnimationGroup02;
		public GameObject NonAnimationGroup01;
		public GameObject Background;
		public GameObject BookAnimation;
		public GameObject FirstBook;
		public GameObject BookCover;
		public GameObject EnergyEffect;
		public GameObject LeafEffect;
		public GameObject Overlay;
		public GameObject Whiteout;
		public Models.User User;
		public GameObject go_BoxColider;

		private float speed = 1.0f;
		private Models.CardStructure cardStructure;
		private GachaLogStructure gachaLogStructure { get; set; }
		/// <summary>
		/// Starts at 1 and only ever rises, so it is at least 1 even when no logged card is found.
		/// </summary>
		private int highRank = 1;				// Character max rank
		private string voiceAudioName { get; set; }

		public override void AfterInit()
		{
			this.User = Utility.G.Instance.User;

			gachaLogStructure = GetGachaLog();
			if (gachaLogStructure == null) {
				// With no log, goNextScene goes straight to the "GachaIndex" scene.
				goNextScene ();
				return;
			}

			cardStructure = gachaLogStructure.GetViewCard();
			if (cardStructure == null) {
				goNextScene ();
				return;
			}

			this.setHighRank ();

			// The collider is enabled 1.5 s into ShowBookAnimation1, so taps cannot skip the
			// reveal before the closed book shows.
			this.go_BoxColider.GetComponent<BoxCollider> ().enabled = false;
			this.SetButtonEvent (go_BoxColider, "OnClick", this.gameObject, "redirectToNextScene");
			this.StartCoroutine (this.StartAnimation ());
		}

		private void setHighRank ()
		{
			var keys = gachaLogStructure.CardKeys;
			this.highRank = 1;
			// Keys that resolve to no card are skipped; for logged ranks 2, 4 and 3, highRank ends
			// as 4.
			for (int i = 0; i < keys.Count; i++) {
				CardStructure ustr = CardStructure.Get (keys[i]);
				if (ustr != null) {
					CardRankStructure rank = ustr.Rank;
					if (highRank < rank.IntVal) {
						highRank = rank.IntVal;
					}
				}
			}
		}

		public IEnumerator StartAnimation() {
			// Yielding on StartCoroutine waits for each animation to finish before the next
			// starts.
			yield return this.StartCoroutine (this.ShowBookAnimation1());
			yield return this.StartCoroutine (this.ShowBookAnimation2());
			// Unlike redirectToNextScene, this call does not check
			// SceneChangeManager.Instance.OnSceneChange first.
			this.goNextScene();
		}

		public IEnumerator ShowBookAnimation1(){
			this.renderBook ();

			// The phase waits 1.0 s, shows the book and effect, waits 0.5 s to enable tapping,
			// then holds 2.0 s: 3.5 s in all.
			yield return new WaitForSeconds (1.0f);
			SoundManager.Instance.PlaySE ("SE017");						// SE 魔法陣が光る音
			Background.SetActive (true);
			this.FirstBook.SetActive (true);						// 閉じた本の表示開始
			this.EnergyEffect.SetActive (true);
			yield return new WaitForSeconds (0.5f);
			this.go_BoxColider.GetComponent<BoxCollider> ().enabled = true;
			yield return new WaitForSeconds (2.0f);
		}

		/// <summary>
		/// Maps highRank 1 to 6 to a rank icon name; any other value returns String.Empty.
		/// </summary>
		private String detectCardRankIcon(){
			String icon = String.Empty;
			// Character max rank.
			String rankAbbr = this.cardStructure.Rank.Abbr;
			switch (this.highRank) {
				case 1: icon = "IconRank01_N"; break;
				case 2: icon = "IconRank02_N+"; break;
				case 3: icon = "IconRank03_R"; break;
				case 4: icon = "IconRank04_SR"; break;
				case 5: icon = "IconRank05_UR"; break;
				case 6: icon = "IconRank06_LGR"; break;
			}
			return icon;
		}


		public void renderBook(){
			var FirstBookImageComponent = FirstBook.GetComponent<UISprite>();
			var BookCoverImageComponent = BookCover.GetComponent<UISprite>();
			String rankAbbr = this.cardStructure.Rank.Abbr;
			// Ranks 1 and 2 give a blue book, 3 red, and 4 to 6 gold; other values keep the prefab
			// sprites.
			switch (this.highRank) {
				case 1:
				case 2:
					FirstBookImageComponent.spriteName = "book_close_blue";
					BookCoverImageComponent.spriteName = "book_open_blue";
					break;
				case 3:
					FirstBookImageComponent.spriteName = "book_close_red";
					BookCoverImageComponent.spriteName = "book_open_red";
					break;
				case 4:
				case 5:
					FirstBookImageComponent.spriteName = "book_close_gold";
					BookCoverImageComponent.spriteName = "book_open_gold";
					break;
				case 6:
					FirstBookImageComponent.spriteName = "book_close_gold";
					BookCoverImageComponent.spriteName = "book_open_gold";
					break;
			}
		}

		public IEnumerator ShowBookAnimation2(){
			// Every wait is divided by speed; at 1.0 the phase lasts 0.4 + 0.6 + 2.0 + 0.4 = 3.4
			// s, and at 2.0 it would take half that.
			yield return new WaitForSeconds ((0.4f / this.speed));
			SoundManager.Instance.PlaySE ("Jingle009");						// 魔導書オープン音
			EnergyEffect.SetActive (false);								//地面エフェクト表示終了
			this.FirstBook.SetActive (false);								//閉じた本の表示終了
			this.LeafEffect.SetActive (true);								//本の後ろのエフェクト（リーフエフェクト）表示
			this.BookAnimation.SetActive (true);							//本が開くアニメーション開始
			yield return new WaitForSeconds ((0.6f / this.speed));
			this.Whiteout.SetActive (true);
			yield return new WaitForSeconds ((2.0f / this.speed));
			// Enabling NcChangeAlpha starts the whiteout fade while the overlay appears.
			this.Whiteout.GetComponent<NcChangeAlpha> ().enabled = true;		//ホワイトアウトのフェード開始
			this.Overlay.SetActive (true);									//オーバーレイ表示
			yield return new WaitForSeconds ((0.4f / this.speed));
			this.BookAnimation.SetActive (false);							//本の表示終了
		}

		public void redirectToNextScene() {
			// A tap while a scene change is already in progress is ignored.
			if (SceneChangeManager.Instance.OnSceneChange) {
				return;
			}
			goNextScene();
		}
		
		public void goNextScene() {
			if (gachaLogStructure == null) {
				this.changeSceneCoroutine ("GachaIndex", "default");
				return;
			}

			// More than one key in UcardKeys sends the Newcomer scene on to "GachaResult";
			// otherwise it goes on to "GachaIndex".
			if (gachaLogStructure.UcardKeys.Count > 1) {
				G.Instance.Storage.Set("NewCommerNextSceneName", "GachaResult");
			} else {
				G.Instance.Storage.Set("NewCommerNextSceneName", "GachaIndex");
			}

			this.changeSceneCoroutine ("Newcomer", "default");
		}

		public void changeSceneCoroutine(string SceneName, string loadingType) {
			this.StartCoroutine (ChangeScene (SceneName, loadingType));
		}

		//[ボイス]
		private void startVoice()
		{
			AssetBundleInfoStructure ab_info = this.cardStructure.Voice1AbInfo;
			if(ab_info == null)
			{
				return;
			}
			AssetBundleRequestManager<AudioClip> procObj = new AssetBundleRequestManager<AudioClip>(ab_info);
			procObj.SetCallback((audio) => {
				if( audio == null ) { return; }
				SoundManager.Instance.PlayVoice(audio);
				// The clip name is kept so stopVoice can stop the same voice.
				voiceAudioName = audio.name;
			});
			this.StartCoroutine( procObj.Load() );
		}
		private void stopVoice()
		{
			SoundManager.Instance.StopVoice ( voiceAudioName );
		}

	}
}
