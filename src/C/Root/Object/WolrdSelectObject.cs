/*
 * A list row for one world: Init fills the name, icon sprite and info text from a WorldStructure
 * and shows the opened card-quest count only when it is above zero. ClickCallbackAction stores a
 * target object and method name and wires this object's click to SelectWolrds, which sends that
 * message with the stored world. ClickCallbackAction must therefore run before the first click can
 * reach the target.
 */
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using C.Object;

namespace C.Root.Object
{
	/// <summary>
	/// WolrdStatus
	/// </summary>
	public class WolrdSelectObject : ListObjectBase
	{
		#region UI
		/// <summary>
		/// ベース画像　World画像
		/// </summary>
		public GameObject BaseImage;
		/// <summary>
		/// ベース名前
		/// </summary>
		public GameObject BaseName;
		/// <summary>
		/// ベーステキスト
		/// </summary>
		public GameObject BaseText;
		/// <summary>
		/// カードクエスト解放数
		/// </summary>
		public GameObject CardQuestNum;
		/// <summary>
		/// 選択ボタン
		/// </summary>
		public GameObject SelectButton;
		#endregion

		#region Private
		/// <summary>
		/// アクション実行元のGameObject
		/// </summary>
		GameObject FuncActGameObject;
		/// <summary>
		/// アクション関数名
		/// </summary>
		string FunctionName;

		/// <summary>
		/// World
		/// </summary>
		public WorldStructure worldStatus;

		string[] texts = new string[]{
			"魔王の居城がある、魔界の辺境。\n白き光の前は、何人かの有力な悪魔が支配し、周辺の力の均衡は保たれていた。",
			"荒れ果てた荒野と対照的に科学が発達した地域を持つ大地。また、悠然に浮かぶ天空城からは天界への道が伸びているという。",
			"自然あふれる天界の地方。\n天界の中では魔界に近い。深い森や断崖を抜けると、巨大な都や太古の戦場跡を見ることができる。",
			"異常気象が渦巻き、灼熱の火山地帯と氷の雪原が隣接する地域。\nサキュバス屋敷や快楽街、ダンタリオ神殿がある。",
			"大海に面した海沿いの地方。\n肥沃な土地が多く、魔法の学校や港町を有する。治安は安定しているものの砂漠の先は危険が多い。",
			" - unknown - \nNo Data..."
		};
		#endregion
		public WolrdSelectObject ()
		{
		}

		#region カスタムメソッド
		/// <summary>
		/// 初期化
		/// </summary>
		public void Awake()
		{
		}
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="worldStatus">World</param>
		public void Init(WorldStructure worldStatus)
		{
			this.worldStatus = worldStatus;
			UpdateText (BaseName, this.worldStatus.Name);
			UISprite spr = BaseImage.GetComponent<UISprite>();
			spr.spriteName = this.worldStatus.WorldMapIconSpriteName;
			UpdateText (BaseText, this.worldStatus.Info);
			// カードクエスト解放数
			WorldStatusStructure worldStatusStruct = G.Instance.User.St.GetWorldStatus (this.worldStatus.Id);
			// Hidden when the user has no status for this world or its opened card-quest count is
			// zero or less.
			if (worldStatusStruct == null || worldStatusStruct.OpendCardQuestCount <= 0) {
				CardQuestNum.SetActive (false);
			}
			else {
				GameObject num = CardQuestNum.transform.FindChild ("Num").gameObject;
				UpdateText (num, worldStatusStruct.OpendCardQuestCount);
				CardQuestNum.SetActive (true);
			}
		}


		/// <summary>
		/// このオブジェクトがクリックされた時のメソッドを定義する
		/// </summary>
		public void ClickCallbackAction(GameObject go, string funcName)
		{
			FuncActGameObject = go;
			FunctionName = funcName;
			// Target and method name are overwritten on each call, and later clicks use the latest
			// pair.
			SetButtonEvent(base.gameObject, "OnClick", base.gameObject, "SelectWolrds", true);
		}

		/// <summary>
		/// WorldをFuncActGameObjectに通知する
		/// </summary>
		void SelectWolrds()
		{
			// The named method on the target receives worldStatus as its argument.
			FuncActGameObject.SendMessage(FunctionName, worldStatus);
		}
		#endregion
	}
}
