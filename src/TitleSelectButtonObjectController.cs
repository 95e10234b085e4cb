/*
 * List row for one player title: Init stores the structure, UpdateView writes its Name to the
 * label, and AfterInit routes this object's OnClick to OnTitleSelect. OnTitleSelect raises
 * ClickEventHandler with the clicked object when anything has subscribed.
 */
using UnityEngine;
using Models;
using Utility;
using C.Mypage;

/** 
 * タイトルリストオブジェクト
 */
internal class TitleSelectButtonObjectController : C.Object.ListObjectBase
{
	/** 
	  * OnClickイベントハンドラ
	  */
	public event System.Action<GameObject> ClickEventHandler;
	public GameObject Label = null;
	public GameObject Sprite = null;

	/** プレイヤータイトル構造体 */
	private PlayerTitleStructure Title = null;
	/** Getter:  プレイヤータイトル構造体 */
	public PlayerTitleStructure GetTitle() {
		return Title;
	}

	public void Init(PlayerTitleStructure title) {
		Title = title;
	}

	/**
	 * 表示を更新
	 * 
	 */
	public void UpdateView()
	{
		// Init must run first, since Title starts as null.
		UpdateText( Label, Title.Name );
	}

	/**
	 * タイトル選択が呼ばれる
	 * 
	 */
	public void OnTitleSelect(GameObject sender)
	{
		if(ClickEventHandler != null)
		{
			ClickEventHandler( sender );
		}
	}

	/// <summary>
	/// Inits the completed.
	/// 初期化完了
	/// </summary>
	public override void AfterInit()
	{
		SetButtonEvent( this.gameObject, "OnClick", this.gameObject, "OnTitleSelect", true );
	}
};
