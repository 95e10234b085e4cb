/*
 * Popup that shows or hides its game object. On AfterInit it fills a vertical list with one row
 * per held title id that resolves to a PlayerTitleStructure. Each row is placed at the index
 * AddListGameObject returns, then initialised and drawn; no click handler is attached to the rows
 * here.
 */
using UnityEngine;
using Models;
using Utility;
using C.Mypage;
/** 
  * タイトル選択ポップアップ
  */
internal class TitleSelectPopupController : C.drataLorBehaviour
{
	/**
	  * ポップアップを開く
	  */
	public void Open()
	{
		gameObject.SetActive( true );
	}

	/**
	  * ポップアップを閉じる
	  */
	public void Close()
	{
		gameObject.SetActive( false );
	}

	/// VirticalListViewControllerの参照
	public GameObject ListObjectRoot = null;
	/// タッチ可能にするタッチエリアのインスタンス
	public GameObject go_BoxColider = null;

	/// <summary>
	/// Inits the completed.
	/// 初期化完了
	/// </summary>
	public override void AfterInit()
	{
		listViewController = ListObjectRoot.GetComponent<C.Object.VirticalListViewController>();
		listViewController.SetupScrollAreaButtonEvent( go_BoxColider, false );
		UpdateTitle();
	}

	/// <summary>
	/// タイトル一覧を更新する
	/// </summary>
	private void UpdateTitle()
	{
		// If ListObjectRoot has no VirticalListViewController, this logs an error and stops.
		if (listViewController == null) {
			Debug.LogError ("ListViewController null");
			return;
		}
		User user = G.Instance.User;
		foreach (string titleId in user.St.HoldingPlayerTitleIds)
		{
			var result = PlayerTitleStructure.Get(titleId);
			// Ids with no matching structure are skipped without creating a row.
			if (result == null)
				continue;

			GameObject titleObject = GetInstantiate(TitlePrefab);

			int addPosition = listViewController.AddListGameObject(titleObject);

			var statusButton = titleObject.GetComponent<TitleSelectButtonObjectController> ();
			statusButton.SetPosition (addPosition, listViewController);
			statusButton.Init (result);
			statusButton.UpdateView ();
		}
	}

	/// タイトルのプレハブ
	public GameObject TitlePrefab;

	/// タイトル用のリストコントローラ
	private C.Object.VirticalListViewController listViewController;
}
