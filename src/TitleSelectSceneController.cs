/*
 * Scene that lists the user's held player titles and lets one be chosen. AfterInit builds the
 * rows, and each row's click reaches OnSelectPlayerTitle. That method sends a ModifyPlayerTitle
 * request with the title's Id and then switches to the InfoUser scene.
 */
using UnityEngine;
using Models;
using Utility;
using C.Mypage;
/** 
  * タイトル選択シーン
  */
internal class TitleSelectSceneController : C.drataLorSceneBehaviour
{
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
		if (listViewController == null) {
			Debug.LogError ("ListViewController null");
			return;
		}
		User user = G.Instance.User;
		foreach (string titleId in user.St.HoldingPlayerTitleIds)
		{
			var result = PlayerTitleStructure.Get(titleId);
			if (result == null)
				continue;

			GameObject titleObject = GetInstantiate(TitlePrefab);
			int addPosition = listViewController.AddListGameObject(titleObject);
			var titleButton = titleObject.GetComponent<TitleSelectButtonObjectController> ();
			titleButton.SetPosition (addPosition, listViewController);
			titleButton.Init (result);
			// The subscription is made before UpdateView, so every created row reports its clicks
			// to this scene.
			titleButton.ClickEventHandler += OnSelectPlayerTitle;
			titleButton.UpdateView ();
		}
	}

	/// <summary>
	/// プレイヤータイトルが選択された
	/// プレイヤータイトル選択
	/// </summary>
	public void OnSelectPlayerTitle( GameObject sender )
	{
		var title = sender.GetComponent<TitleSelectButtonObjectController> ();
		// Clicks from objects without the row component, or from rows never given a title, are
		// ignored.
		if( null == title )
			return;
		PlayerTitleStructure structure = title.GetTitle();
		if(structure == null)
		{
			return;
		}

		var request = new Models.ModifyPlayerTitle ();
		request.St.TitleId = structure.Id;

		// The scene change runs when the request's callback fires, whatever its result value, and
		// it is started on G.Instance instead of this component.
		StartCoroutine(request.Process((bool result) => {
			// 再度ステータス画面へ参照
			G.Instance.StartCoroutine( ChangeScene( "InfoUser", "default" ) );
		}
		));
	}

	/// タイトルのプレハブ
	public GameObject TitlePrefab;

	/// タイトル用のリストコントローラ
	private C.Object.VirticalListViewController listViewController;
}
