/*
 * Item menu hub: five buttons lead to the item list, sell, cube trade, compound and organize
 * scenes, and the compound button is greyed out and blocked unless the "item_function" restriction
 * is cleared. Awake wires the buttons, and Init fills buttonObjList, fades the animated parts to
 * transparent and shows the item count. Init must run before StartSceneAnimation, because the
 * button animations loop over that list. Enter and exit animations combine TweenAlpha fades with
 * iTween moves on staggered delays. A tappable guide character restarts its position tween and
 * grows that tween's duration over repeated taps.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Models;

namespace C
{
	public class UItemIndexController : drataLorSceneBehaviour 
	{
		// ボタンアニメーションにかかる時間
		private const float ButtonAniDuration = 0.3f;
		// ガイドアニメーションにかかる時間
		private const float GuideAniDuration = 0.8f;
		// ItemNumBoxアニメーションにかかる時間
		private const float ItemNumBoxAniDuration = 0.8f;

		// --- 画面を構成するゲームオブジェクトたち ---
		public GameObject Guide;
		public GameObject GuideDelayParts;
		public GameObject MessageWindow;
		public GameObject Message;
		public GameObject Buttons;
		public GameObject UitemNum;
		public GameObject ItemNumBox;

		public GameObject go_Btn_Compound;
		public GameObject go_Btn_List;
		public GameObject go_Btn_Organize;
		public GameObject go_Btn_Sell;
		public GameObject go_Btn_Cube;

		public GameObject BackGroundBG;
		public GameObject TitleImage;

		public GameObject UItemIndexEffect;
				
		
		// トークボックスのラベルの参照
		private UILabel ML;
		// メッセージウィンドウが画面中央に表示されているか
		public bool IsShowWindow = false;
		// 新しいメッセージがある場合 true
		public bool IsIndicate = false;
		// 現在のメッセージ
		public string MessageTxt;

		// 現在のメッセージの再生時間
		public float WaitingTime;
		
		// メッセージの文字列を退避するためだけの変数
		public string OriginalMessage;

		// メッセージボックスを切り替える時の経過時間(カウントアップ式)
		private float Timer;

		// テキスト全体(区切る前)の文字数
		private int TxtLength = 0;

		/// <summary>
		/// True once the "item_function" restriction is cleared; it decides whether the compound
		/// button works.
		/// </summary>
		private bool ItemFuncIsOpened;

		//ボタンオブジェクトをListで保持しておく
		private List<GameObject> buttonObjList = new List<GameObject>();
		
		// ゲッター
		public bool GetItemFuncIsOpened{ get{ return this.ItemFuncIsOpened; } }
		/// <summary>
		/// Counts calls to activeCharaPopHitOK while GuideDelayParts is hidden.
		/// </summary>
		public int pushCount;

		public void Awake()
		{
			this.initUpdateTargetRef();
		}
		
		/// <summary>
		/// 更新したいControllerやリソースのパスの参照をここで更新する。
		/// </summary>
		private void initUpdateTargetRef()
		{
			SetButtonEvent(go_Btn_List, "OnClick", this.gameObject, "RedirectNextScene", true);
			SetButtonEvent(go_Btn_Sell, "OnClick", this.gameObject, "RedirectNextScene", true);
			SetButtonEvent(go_Btn_Cube, "OnClick", this.gameObject, "RedirectNextScene", true);
			SetButtonEvent(go_Btn_Compound, "OnClick", this.gameObject, "RedirectNextScene", true);
			SetButtonEvent(go_Btn_Organize, "OnClick", this.gameObject, "RedirectNextScene", true);
		}
		
		public void Init()
		{

            //アイテム合成が解放されているか
            GeneralRestrictionStructure Grs = GeneralRestrictionStructure.Get("item_function");
            ItemFuncIsOpened = Grs.AllRestrictionIsCleared(Utility.G.Instance.User.St);

			//アニメーションさせたいボタンをListで管理
			buttonObjList.Add(go_Btn_Compound);
			buttonObjList.Add(go_Btn_List);
			buttonObjList.Add(go_Btn_Organize);
			buttonObjList.Add(go_Btn_Sell);
			buttonObjList.Add(go_Btn_Cube);

			if(!ItemFuncIsOpened)
            {
                // ボタンを非アクティブにするっ
				GameObject img =  go_Btn_Compound.transform.FindChild("Image").gameObject;
				// Dimming to 30% grey and turning off the collider together make the button look
				// and act locked.
				img.GetComponent<UISprite>().color = new Color(0.3f,0.3f,0.3f,1);

				go_Btn_Compound.GetComponent<BoxCollider>().enabled = false;
			}

			//アニメーションとするものを透明にしておく
			initGuideAnimation (0);
			initItemNumBoxAnimation (0);
			initButtonAnimation (0);

			UpdateView ();
			
		}
		
		public void goNext(GameObject go)
		{
			this.RedirectNextScene (go);
		}
		
		public void RedirectNextScene(GameObject go)
		{
			if(go_Btn_Compound == go)
			{
				// The locked check is repeated here, so a call through goNext cannot open the
				// compound scene either.
				if(ItemFuncIsOpened == true)
					this.changeScene("UItemCompoundList");
				
			}else if(go_Btn_List == go){
				
				this.changeScene("UItemList");
				
			}else if(go_Btn_Organize == go){
				
				this.changeScene("UItemOrganize");
				
			}else if(go_Btn_Sell == go){
				
				this.changeScene("UItemSellList");
				
			}else if(go_Btn_Cube == go){
				
				this.changeScene("UitemCubeCompoundList");
				
			}
			
		}
		
		/**
		 * シーン遷移
		 */
		public void changeScene(string name)
		{
			StartCoroutine(ChangeScene(name));
		}
		
		
		/**
		 * ユーザデータを更新したら、更新したい値をここで更新する
		 */
		public void UpdateView()
		{
			this.setUitemNum();
		}


		
		/**
		 * ユーザのアイテム所持数を出力する
		 */
		void setUitemNum()
		{
			User user = Utility.G.Instance.User;
			int max = user.St.MaxUitemCount;
			int now = user.St.GetAllUitems().Count;
			UitemNum.GetComponent<UILabel>().text = string.Format("{0}/{1}", now, max);
		}
		


		/**
		 * 遷移の際のアニメーション
		 */
		public System.Collections.IEnumerator StartSceneAnimation()
		{
			//--- UItemIndexの画面遷移時の追加サブチュートリアル
			if (!Utility.G.Instance.User.St.CompletedSubtutorialKeys.Contains ("uitem_index")) {
				SubTutorial.SubTutorialController subTutorialController = GameObject.FindGameObjectWithTag ("SubTutorialSet").GetComponent<C.SubTutorial.SubTutorialController> ();
				subTutorialController.ForceSettingSubTutorialSettings ("UItemIndex");
				subTutorialController.AfterInit ();
			}
			
			StartCoroutine (StartButtonAnimation());
			// Timeline: buttons start at 0 s, the guide coroutine at 0.1 s, and the item box at
			// 0.3 s, which fades in at 0.5 s after its own wait.
			yield return new WaitForSeconds(0.1f);//6/1EX-2 ウエイト追加
			StartCoroutine (StartGuideAnimation());

			yield return new WaitForSeconds(0.2f);//6/1EX-2 ウエイト追加
			StartCoroutine (StartItemNumBoxAnimation ());

			yield return null;
		}

		/**
		 * 終了時のアニメーション
		 */ 
		public System.Collections.IEnumerator StopSceneAnimation()
		{
			StopButtonAnimation ();
			StopGuideAnimation ();
			StartCoroutine (StopItemNumBoxAnimation ());
			yield return null;
		}

		void initButtonAnimation (float alphaVal)
		{
			
			//ボタンのアニメーション
			for (int i=0; i<buttonObjList.Count; i++) {
				
				// Fades each button to alphaVal over 0.3 s.
				TweenAlpha.Begin (buttonObjList [i], ButtonAniDuration, alphaVal);
				
			}
			
		}
		
		/**
		 * ボタンアニメーション
		 */
		IEnumerator StartButtonAnimation()
		{
			initButtonAnimation (1);

			var idx = 0;
			// Staggers the buttons by 0.1 s; with five buttons the last starts at 0.4 s, and each
			// rises 5 units over 0.5 s.
			while(idx < buttonObjList.Count) {
				TweenAlpha.Begin (buttonObjList [idx], ButtonAniDuration, 1);
				
				iTween.MoveTo (buttonObjList [idx],
				               iTween.Hash ("easetype",
				             "easeOutCubic",
				             "y",
				             buttonObjList [idx].transform.localPosition.y + 5,
				             "time",
				             0.5f,
				             "islocal",
				             true
				             )
				               );
				
				yield return new WaitForSeconds (0.1f);

				idx++;
			}

			yield return new WaitForSeconds (0.1f);
			
		}
		
		void StopButtonAnimation()
		{
			initButtonAnimation (0);
		}


		void initGuideAnimation(float alphaVal)
		{
			var tmpSprite = Guide.transform.FindChild("img").GetComponent<UISprite>();
			tmpSprite.color = new Color (1, 1, 1, alphaVal);
		}

		/**
		 * ガイドアニメーション
		 */
		IEnumerator StartGuideAnimation()
		{
			initGuideAnimation(0);
			yield return new WaitForSeconds(0.2f);

			TweenAlpha.Begin(Guide.transform.parent.gameObject, GuideAniDuration, 1);
			// MoveFrom slides the guide in from local x 302 to where it already stands, after a
			// 0.5 s delay.
			iTween.MoveFrom(Guide.transform.parent.gameObject, iTween.Hash ("islocal", true, "delay", 0.5f, "x", 302f,
			                                    "time", GuideAniDuration));

			yield return new WaitForSeconds(0.05f);
			initGuideAnimation(1);

			TweenAlpha.Begin(GuideDelayParts, GuideAniDuration, 1);
			iTween.MoveFrom(GuideDelayParts, iTween.Hash ("islocal", true, "delay", 0.5f, "x", 302f,
			                                              "time", GuideAniDuration));
			

			yield return new WaitForSeconds (0.05f);
			
		}
		
		void StopGuideAnimation()
		{
			initGuideAnimation(0);
		}


		void initItemNumBoxAnimation(float alphaVal)
		{
			// 0.8 / 8 gives a quick 0.1 s fade.
			TweenAlpha.Begin(ItemNumBox, ItemNumBoxAniDuration/8, alphaVal);
		}

		IEnumerator StopItemNumBoxAnimation()
		{
			initItemNumBoxAnimation(0);
			yield return null;
		}
		
		/**
		 * USER所持数描画部分のアニメーション
		 */
		public IEnumerator StartItemNumBoxAnimation()
		{
			yield return new WaitForSeconds(0.2f);

			TweenAlpha.Begin(ItemNumBox, ItemNumBoxAniDuration, 1);
			iTween.MoveFrom(ItemNumBox, iTween.Hash ("islocal", true, "delay", 0.5f, "x", -320f,
			                                         "time", ItemNumBoxAniDuration));

			yield return null;
		}
		
		
		
		
//**キャラポップ展開**//
		/**
		 * キャラポップの展開、閉じるの実行
		 */
		public void pushTalkButton()
		{
			// Taps do anything only while the buttons are active.
			if( Buttons.activeSelf )
			{	//タップしちゃダメだよ演出
				activeCharaPopHit(false);
			
				//タップで展開
				TweenPosition tp =  Guide.GetComponent<TweenPosition>();
				if(tp != null)
				{
					tp.enabled = false;
					// Each tap lengthens the guide tween by 0.00618 s while it is under 1.5 s;
					// going from 1.0 s takes 81 taps.
					if( GuideDelayParts.activeSelf && 1.5f > tp.duration )
					{
						tp.duration+=0.00618f;
					}
					tp.Reset();
					tp.enabled = true;
				}
				if( GuideDelayParts.activeSelf )
				{
					tp =  GuideDelayParts.GetComponent<TweenPosition>();
					if(tp != null)
					{
						tp.enabled = false;
						tp.Reset();
						tp.enabled = true;
					}
				}
			
				//SEを出す
				SoundManager.Instance.PlaySE("SE084");
			}
		}
		


		/**
		 * キャラポップOK演出
		 */
		void activeCharaPopHitOK()
		{
			activeCharaPopHit(true);	//キャラポップOK
			
			if( GuideDelayParts.activeSelf == false )
			{
				// Starting from 0, the 33rd call with the parts hidden brings pushCount to 33 and
				// shows GuideDelayParts.
				if((pushCount+1) > 32)
				{
					pushCount++;
					GuideDelayParts.SetActive(true);
				}
				else
				{
					pushCount++;
				}
			}
		}
		
		/**
		 * キャラポップOK演出
		 */
		void activeCharaPopHit(bool active)
		{
			GameObject gpb = Guide.transform.FindChild("hit").gameObject;
			gpb.SetActive(active);
		}
		
		
		
		/**
		 * 下部のボタンのコライダーをタップできるようにするメソッド
		 */
		public void changeButtonCollider(bool vis)
		{
			for(int i=0;i<buttonObjList.Count;i++){
				
				buttonObjList[i].GetComponent<BoxCollider>().enabled = vis;
				
			}

			//機能のアクティブ化によるボタン固定
			if(ItemFuncIsOpened != true)
			{
				go_Btn_Compound.GetComponent<BoxCollider>().enabled = false;
			}
			
		}
		
		


	}
}
