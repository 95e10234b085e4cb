/*
 * Fills one shop row for a stone product. Init stores the product; UpdateView then looks up the
 * product's bonus entry and the user's bonus record by product id to choose between the bonus
 * layout and the default layout. Each layout toggles the two text groups and moves the buy button.
 * The savings label is then shown or hidden from the product's free stones plus any active bonus.
 */
using UnityEngine;
using C.Object;
using Models;
using Utility;

namespace C.Shop.Object
{
	public class MagicStoneRow : ListObjectBase
	{
		public GameObject Num;
		public GameObject Price;
		public GameObject go_Btn;
		public GameObject bonusInfo;

		// ストーン増量中の表示オブジェクト
		public GameObject BaseTexts;
		public GameObject StoneBonusDate;
		public GameObject StoneBonusNum;
		public GameObject StoneBonusAddNum;
		public GameObject StoneBonusPrice;
		public GameObject StoneBonusTextBase;
		public GameObject DefaultTextBase;
		public GameObject LimitCountText;

		private Models.PurchaseProductStructure Structure;
		// 増量パック情報
		private Models.StoneBonusRewardStructure stoneBonus;
		// 購入回数情報 1ユーザ1レコードしか持っていない
		private Models.UserStoneBonusStructure uStoneBonus;
		/// <summary>
		/// Reset to 0 by each UpdateView and filled only when the bonus layout is chosen.
		/// </summary>
		private int bonusCoin;

		public void Init(Models.PurchaseProductStructure productInfo)
		{
			this.Structure = productInfo;
		}

		public Models.PurchaseProductStructure GetStructure()
		{
			return Structure;
		}

		public void UpdateView()
		{
			// 初期化
			this.bonusCoin = 0;
			this.stoneBonus = Models.StoneBonusRewardStructure.Get (Structure.Id);
			this.uStoneBonus = Models.UserStoneBonusStructure.Get (Structure.Id);

			// The bonus applies when there is a bonus entry, its timer is absent or in time, and
			// the user has no record or a record with LimitCount above 0; every other case gets
			// the default layout.
			if(this.stoneBonus != null){

				Models.TimerSettingStructure tStructure = stoneBonus.Timer;
				if(tStructure != null && !tStructure.CheckInTime(System.DateTime.Now)){
					// 期間が切れている
					setDefaultView();
				}else if((uStoneBonus != null && uStoneBonus.LimitCount > 0) || uStoneBonus == null){
					bonusCoin += stoneBonus.BonusCoin;
					setStoneBonusView();
				}else{
					// 回数切れ
					setDefaultView();
				}

			}else{
				// ストーンボーナスの商品ではない（数量増やし）
				setDefaultView();
			}

			int paid_coin = this.Structure.paid_coin;
			// Example: 5 free stones plus a 10-stone bonus shows 15; with 0 the label is hidden.
			int free_coin = this.Structure.free_coin + this.bonusCoin;
			if(free_coin > 0){
				bonusInfo.SetActive(true);
				UpdateText(bonusInfo, string.Format("[33ccff]{0}個[ffffff]お得!!", free_coin));
			}else {
				bonusInfo.SetActive(false);
			}
		}

		public void StartTweenAlpha()
		{
			if (bonusInfo.GetComponent<TweenAlpha> () != null) {
				bonusInfo.GetComponent<TweenAlpha>().enabled = true;
			}
		}

		private void setStoneBonusView()
		{
			StoneBonusTextBase.SetActive(true);	
			StoneBonusPrice.SetActive(true);	
			Price.SetActive(false);
			DefaultTextBase.SetActive(false);

			float xx = -40f;
			string space = string.Empty;

			// 数量によって表示位置を変更
			if(Structure.coin < 10)
			{
				space += "     ";
			}
			else if(10 <= Structure.coin && Structure.coin < 100)
			{
				space += "   ";
			}
			else
			{
				space += " ";
				xx = -48;
				UpdateText(StoneBonusNum, Structure.coin.ToString() + " →");
			}

			Vector3 pos = StoneBonusNum.transform.localPosition;
			StoneBonusNum.transform.localPosition = new Vector3(xx, pos.y, pos.z);

			UpdateText(StoneBonusDate, string.Format("[33ccff]{0}個増量中![ffffff]\n{1}まで", bonusCoin, stoneBonus.Timer.EndDt ));
			UpdateText(StoneBonusNum,Structure.coin.ToString()+ space + "→");
			UpdateText(StoneBonusAddNum, string.Format("[33ccff]{0}", Structure.coin + bonusCoin ));
			UpdateText(StoneBonusPrice, "￥"+Structure.price.ToString());

			// 制限回数
			int limitCount = stoneBonus.LimitCount;
			// When the user's record exists, its remaining count replaces the bonus entry's limit.
			if(uStoneBonus != null){
				limitCount = uStoneBonus.LimitCount;
			}

			UpdateText(LimitCountText, string.Format("増量交換：残り{0}回", limitCount ));
			LimitCountText.SetActive(true);

			Vector3 btnPos = go_Btn.transform.localPosition;
			// The buy button sits at y 10 in this layout and at y 1 in the default layout.
			go_Btn.transform.localPosition = new Vector3(btnPos.x, 10f, btnPos.z);
		}

		private void setDefaultView()
		{
			StoneBonusTextBase.SetActive(false);	
			StoneBonusPrice.SetActive(false);	
			Price.SetActive(true);
			DefaultTextBase.SetActive(true);

			UpdateText(Price, "￥"+Structure.price.ToString());
			UpdateText(Num, Structure.coin.ToString());

			Vector3 btnPos = go_Btn.transform.localPosition;
			go_Btn.transform.localPosition = new Vector3(btnPos.x, 1f, btnPos.z);
		}
	}
}
