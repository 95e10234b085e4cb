/*
 * Lists the user's cards that are not already placed in the selected deck, so the player can put
 * one into the chosen deck slot or eject the card that slot holds. AfterInit reads the UpdateDeck
 * object from shared storage, or creates one, and picks the deck by its selected index before
 * building the view. A coroutine creates the list rows one per frame. Re-sorting waits for that
 * coroutine and then refills the existing rows by index instead of creating new ones. Clicking a
 * row or the eject button changes the deck, updates the request data and starts a scene change.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using Utility;
using Models;
using C.Ucard.Object;

namespace C
{
public class UcardOrganizeListController : UcardListBase {

	public GameObject UcardZone;
	public GameObject EjectButton;
	public GameObject goBackButton;

	GameObject Ucard;

	public GameObject go_BoxColider;

	public GameObject Unit;
	public GameObject EjectBtnPrefab;
	public UserBattleDeckStructure deck;
	public Object.TableListViewController listViewController;

	Coroutine fillRoutine;

	/// <summary>
	/// The value sits in shared storage so the scene shown before this one can pass in the deck and
	/// slot to edit; the as cast yields null when the stored value is not an UpdateDeck.
	/// </summary>
	private UpdateDeck updateDeck
	{
		get{
			// 遷移前のシーンで遷移後シーン(UcardOrganize)のデフォルト値を設定
			return G.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeck;
		}
		set{
			// 遷移前のシーンで遷移後シーン(UcardOrganize)のデフォルト値を設定
			G.Instance.Storage.Set("SceneChangeDefferedApi", value);
		}
	}

	public override void AfterInit ()
	{
		this.User = G.Instance.User;

		// Get
		this.listViewController = UcardZone.GetComponent<Object.TableListViewController>();

		if(this.updateDeck == null){
			this.updateDeck = new UpdateDeck ();
			this.updateDeck.Init ();
		}

		var deckList = this.User.St.GetAllDecks ();
		// SelectedDeckIndex must fall inside the deck list, or this indexing throws.
		this.deck = deckList [this.updateDeck.SelectedDeckIndex];

		UpdateView ();
		SetButtonEvents ();
	}

	public void SetButtonEvents()
	{
		SetButtonEvent (goBackButton, "OnClick", this.gameObject, "goBack");
	}

	public void goBack(GameObject go){
		StartCoroutine( ChangeScene("UcardOrganize", "default") );
	}

	/**  オーバーライド or Use From Base  **/
	public override void UpdateView()
	{
		// カード情報を削除
		listViewController.ClearGameObjects ();
		
		// 外すボタン描画
		if(IsShowEjectButton){ setEjectButton();}
		
		// ソートボタン描画
		setupSortButtonObjects();
		
		// ユニットボタン（カード情報）描画
		fillRoutine = StartCoroutine( setUcards());
		
		// ソート状態に応じて、ソートボタンのイメージ変更
		updateSortSelectImage(SortKey);

		// カード情報更新
		SetUcardCountLabel (User.St.MaxUcardCount, User.St.CurrentUcardCount);
	}

	/// <summary>
	/// Refills the existing rows in the new order rather than clearing and rebuilding the list.
	/// </summary>
	public override void UpdateViewForSort()
	{
		StartCoroutine (SortUcards ());
	}
	public IEnumerator SortUcards()
	{
		yield return null;
		// Waits until setUcards has created every row.
		if(fillRoutine != null){ yield return fillRoutine; }
		
		var ucards = User.St.GetSortedUcards(SortKey, IsAsc);

		// デッキのバトルPTの合計を算出
		int totalDeckPt = deck.TotalBattlePt (); 

		// 入れ替えによる、余剰Pt計算のため入れ替え前のバトルPTを取得
		// (バトルPTOverの判定に使用するため)
		int outPt = swapBattlePT; 
		// When the eject button is shown it was added first, so card rows begin at index 1.
		int index = 0;
		if(IsShowEjectButton){ index++; }
		
		// The same null and already-in-deck filters as setUcards keep the refilled rows lined up
		// with the rows that were created.
		foreach (var ucard in ucards) {
			if(ucard == null){ continue; }
			
			//編成デッキに入っていたら表示しない
			// まだ、空のデッキに入れられないので、入っていたら表示しない
			if(deck.IsPositionedUcard(ucard)){ continue; }
			
			// ボタンオブジェクト複製, Tableにオブジェクトを追加
			var go = listViewController.GetGameObjectByIndex(index);
			var uo = go.GetComponent<UnitObject>();
			
			uo.Init(ucard);
			uo.SetPosition(index, listViewController);
			uo.SetSortKey(SortKey);
			uo.UpdateView();

			if(checkReplaceBattlePTOver(totalDeckPt, outPt, ucard.BattlePt))
			{
				uo.renderCostOverCard();
			}
			index++;
			yield return null;
		}
		yield return null;
	}

	// Ejectボタンを表示するかのBool値
	private bool IsShowEjectButton{
		// The eject button appears only for a non-leader slot that already holds a card.
		get{


			if (deck.IsLeaderPosKey(updateDeck.SelectedDeckUcardPosition)) {
				return false;
			}

			if (!deck.IsPositioned (updateDeck.SelectedDeckUcardPosition)) {
				return false;
			}
			return true;
		}
	}
	/// <summary>
	/// An empty slot gives 0, so the over-limit check subtracts nothing for it.
	/// </summary>
	private int swapBattlePT{
		get{
			var result = 0;
			var ucard = updateDeck.GetSelectedUcard();
			if (ucard != null){result = ucard.BattlePt;}
			
			return result;
		}
	}
	private void setEjectButton()
	{
		var go = GetInstantiate(EjectBtnPrefab);
		go.SetActive(true);
		listViewController.AddListGameObject(go);
		
		SetButtonEvent(go, "OnClick", this.gameObject, "onClickEject");
	}

	/// <summary>
	/// Yields once before starting and once after each row, which spreads instantiation across
	/// frames; SortUcards waits on this coroutine through fillRoutine.
	/// </summary>
	private IEnumerator setUcards(){
		yield return null;
		var ucards = User.St.GetSortedUcards(SortKey, IsAsc);

		// デッキのバトルPTの合計を算出
		int totalDeckPt = deck.TotalBattlePt (); 

		// 入れ替えによる、余剰Pt計算のため入れ替え前のバトルPTを取得
		// (バトルPTOverの判定に使用するため)
		int outPt = swapBattlePT; 

		foreach (var ucard in ucards) {
			if(ucard == null){ continue; }
			
			//編成デッキに入っていたら表示しない
			// まだ、空のデッキに入れられないので、入っていたら表示しない
			if(deck.IsPositionedUcard(ucard)){ continue; }
			
			// ボタンオブジェクト複製, Tableにオブジェクトを追加
			var go = GetInstantiate( Unit ); 
			// The returned row index is used to position this card.
			var index = listViewController.AddListGameObject(go);
			var uo = go.GetComponent<UnitObject>();

			uo.Init(ucard);
			uo.SetSortKey(SortKey);
			uo.SetPosition(index, listViewController);
			uo.UpdateView();

			
			// ユニットのクリックイベント設定
			SetButtonEvent(go, "OnClick", this.gameObject, "onClickDeckUnit");

			if(checkReplaceBattlePTOver(totalDeckPt, outPt, ucard.BattlePt))
			{
				uo.renderCostOverCard();
			}
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Example: a deck total of 50, an outgoing card worth 10 and a candidate worth 15 give 55,
	/// which is marked as over when GetDeckPt returns 52.
	/// </summary>
	private bool checkReplaceBattlePTOver(int totalPT,int outPT, int inPT)
	{
		bool result = false;
		
		// 失ったバトルPT合計よりも入れ替えた、後のバトルPTの方が大きかったらOver
		if(totalPT - outPT +inPT > User.St.GetDeckPt()){ result = true;}
		
		return result;
	}

	// UnitEjectButton
	private void onClickEject(GameObject go){

		// 指定のポジションからユニット Eject
		deck.UnsetUcard(updateDeck.SelectedDeckUcardPosition);

		// デッキ更新
		User.St.UpdateDeck(deck);

		// スタック済みリクエスト処理向けパラメータをセット
		updateDeck.updateRequestData(null);

		// シーン遷移
		if(string.IsNullOrEmpty(updateDeck.RedirectScene)){
			// When RedirectScene is null or empty, control returns to UcardOrganize.
			StartCoroutine( ChangeScene("UcardOrganize", string.Empty) );
		}else{
			StartCoroutine( ChangeScene(updateDeck.RedirectScene, string.Empty) );
		}
	}

	// デッキにセットされているユニット(リーダー以外のUnit)のクリックイベント
	private void onClickDeckUnit(GameObject go){

		// 選択しているユニット(ボタン)
		UnitObject unitSelected = go.GetComponent<UnitObject>();

		// 今回の操作で入る予定の新しいユニット
		var ucardNew = unitSelected.GetStructure ();

		// 指定のポジションに新しいユニットをセット
		// セーブ前にセットする
		deck.SetUcard(updateDeck.SelectedDeckUcardPosition, ucardNew);

        // デッキ更新api処理
        updateDeck.updateRequestData (null);

		// シーン遷移
		if(string.IsNullOrEmpty(updateDeck.RedirectScene)){
			StartCoroutine( ChangeScene("UcardOrganize", string.Empty) );
		}else{
			StartCoroutine( ChangeScene(updateDeck.RedirectScene, string.Empty) );
		}
	}
}
}
