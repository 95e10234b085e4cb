using UnityEngine;
using Utility;
using System.Collections.Generic;
using System.Linq;
namespace Models
{
	/// <summary>
	/// Property names are lowercase to match the server JSON field names.
	/// </summary>
	public class PurchaseProductStructure:BaseStructure
	{
		public PurchaseProductStructure()
		{
		}

		/// <summary>
		/// 表示順
		/// </summary>
		/// <value>The sort.</value>
		public int sort { get; set; }

		/// <summary>
		/// 課金アイテム名
		/// </summary>
		/// <value>The title.</value>
		public string title { get; set; }

		/// <summary>
		/// 課金アイテムの説明文
		/// </summary>
		/// <value>The desc.</value>
		public string desc { get; set; }

		/// <summary>
		/// 課金金額
		/// </summary>
		/// <value>The price.</value>
		public int price { get; set; }

		/// <summary>
		/// 個数
		/// </summary>
		/// <value>The coin.</value>
		public int coin { get; set; }

		/// <summary>
		/// アンドロイドですか
		/// </summary>
		/// <value><c>true</c> if android; otherwise, <c>false</c>.</value>
		public bool android { get; set; }

		/// <summary>
		/// 課金アイテム個数
		/// </summary>
		/// <value>課金アイテム個数</value>
		public int paid_coin { get; set; }

		/// <summary>
		/// 無課金アイテム個数
		/// </summary>
		/// <value>無課金アイテム</value>
		public int free_coin { get; set; }

		/// <summary>
		/// 値が同一かチェックす(nullも許容する)
		/// </summary>
		/// <returns><c>true</c>, if value was sameed, <c>false</c> otherwise.</returns>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public static bool SameValue(PurchaseProductStructure x, PurchaseProductStructure y)
		{
			// Two nulls are equal; Id, paid_coin and free_coin are not compared.
			if(x == null && y == null) {
				return true;
			}
			if(x == null || y == null) {
				return false;
			}

			if(x.sort != y.sort) {
				return false;
			}
			if(x.title != y.title) {
				return false;
			}
			if(x.desc != y.desc) {
				return false;
			}
			if(x.price != y.price) {
				return false;
			}
			if(x.coin != y.coin) {
				return false;
			}
			if(x.android != y.android) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// 指定のIDの情報を返す
		/// </summary>
		/// <returns>The get.</returns>
		/// <param name="key">Key.</param>
		public static PurchaseProductStructure Get(string key)
		{
			// Linear search; the first product with a matching Id wins.
			foreach(PurchaseProductStructure a in PurchaseProductStructure.All()){
				if(key == a.Id){
					return a;
				}
			}
			return null;
		}

		/// <summary>
		/// 全データを配列で返す
		/// </summary>
		/// <returns>The all.</returns>
		public static List<PurchaseProductStructure> All()
		{
			return Singleton<G>.Instance.DataThird.St.PurchaseProducts;
		}
	}
}
