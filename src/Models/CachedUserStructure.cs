/*
 * Holds another player's cached profile, which the friend and helper subclasses share, and derives
 * display values from it. The rank name falls back to a fixed title when no rank resolves. Wanted
 * gift keys are looked up into gift records. Two cooldown checks compare a stored timestamp with
 * the local clock against intervals read from ConstantsStructure.
 */
using System;
using Models.Util;
using Utility;
using System.Collections.Generic;

namespace Models
{
	// ゲーム内における、ともだち(acceptor・requestor全て)と、ヘルパーユーザーの基底クラス
	// ただしあくまで他ユーザー情報なので、自分のユーザー情報は、UserStructure。
	public class CachedUserStructure : BaseStructure {
		public CachedUserStructure() : base() {}
		// 基本情報
		public string Nickname { get; set; }
		public int Level { get; set; }
		public string Comment { get; set; }
		public UtilTime CreatedDt { get; set; }

		// 所有関係
		public List<string> WantGiftKeys { get; set; }
		public UserCardStructure LeaderUcard { get; set; }

		// その他
		public string RankKey { get; set; } // 主がいない時はnull。
		public UtilTime UseHelpDt { get; set; }
		public UtilTime LastLoginDt { get; set; }
		public UtilTime ReceiveGiftDt { get; set; }
		public bool Favorite { get; set; }

		public bool IsFriend { get; set; }

		// ランク系
		public UserRankStructure Rank { get { return UserRankStructure.Get(this.RankKey); } }
		public string RankName()
		{
			if (this.Rank != null) return this.Rank.Name;
			return "辺境の魔王";
		}
		/// <summary>
		/// Builds a new list on each read, with one GiftStructure.Get lookup per key in key order;
		/// a null WantGiftKeys throws.
		/// </summary>
		public List<GiftStructure> WantGifts
		{ get {
				List<GiftStructure> gifts = new List<GiftStructure>();
				foreach	(string key in WantGiftKeys) {
					gifts.Add(GiftStructure.Get(key));
				}
				return gifts;
		} }

		public virtual int GachaPt { get {
				return 0; } }

		// 自分の場合はいつもtrue, ヘルパーの場合はクールタイムが経過していたらtrue
		public bool CanHelp
		{ get {
				// A null UseHelpDt counts as never used, so help is allowed at once.
				if (this.UseHelpDt == null) return true;
				DateTime last = this.UseHelpDt.GetDateTime();
				DateTime now = DateTime.Now;
				// Elapsed seconds are truncated to int. E.g. help used 90.7 s ago gives 90, which
				// passes only if HELP_INTERVAL_SECS is 90 or less.
				int delta = (int)(now - last).TotalSeconds;
				if (delta >= ConstantsStructure.Get().HELP_INTERVAL_SECS) return true;
				return false;
		} }

		public bool CanReceiveGift
		{ get {
				// Same cooldown rule as CanHelp, using ReceiveGiftDt and
				// RECEIVE_GIFT_INTERVAL_SECS.
				if (this.ReceiveGiftDt == null) return true;
				DateTime last = this.ReceiveGiftDt.GetDateTime();
				DateTime now = DateTime.Now;
				int delta = (int)(now - last).TotalSeconds;
				if (delta >= ConstantsStructure.Get().RECEIVE_GIFT_INTERVAL_SECS) return true;
				return false;
		} }
	}
}
