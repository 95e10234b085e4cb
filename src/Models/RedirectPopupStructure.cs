/*
 * Describes redirect popups, each with asset keys paired by index with sprite names, a timer key
 * and restrictions, and filters them to those whose timer is active. In GetOpenAll, open popups
 * are returned, and for closed ones the stored per-timer reset flag in PlayerPrefs is removed.
 * Restriction queries wrap Restrictions in a new RestrictionHandler per call.
 */
using System;
using System.Collections.Generic;
using Models.Util;
using UnityEngine;
using Utility;

namespace Models
{
	// RedirectPopupStructureの構造
	//     
	//     RedirectPopupStructureID : IDとして1～のintが入っている前提です
	//             AbinfoKeys : アセットバンドル情報のリスト。今はスライドの可能性を考慮して、リストにしています
	//             SpriteNames : アセットバンドルの中身のアセットの名前。AbinfoKeysとそれぞれ一つずつ対応しています。
	//             TimerKey : 出現させる時間帯
	//             Restrictions : 制限の一覧
	// 
	public class RedirectPopupStructure : BaseStructure
	{
		public RedirectPopupStructure()
		{
		}
		
		public List<string> AbinfoKeys { get; set; }
		public List<string> SpriteNames { get; set; }
		public string TimerKey { get; set; }
		public List<RestrictionData> Restrictions { get; set; }
		
		public static RedirectPopupStructure Get(string key)
		{
			List<RedirectPopupStructure> all = All();
			if (all == null) {
				return null;
			}
			
			for (int i = 0, max = all.Count; i < max; ++i) {
				RedirectPopupStructure st = all[i];
				// Compares Id with plain string equality instead of IsKey, and returns null when
				// there is no popup list.
				if (st.Id == key) {
					return st;
				}
			}
			return null;
		}
		
		public TimerSettingStructure Timer
		{
			get {
				return TimerSettingStructure.Get(TimerKey);
			}
		}
		
		//----------------------- ロード後の付帯情報（利用時に使うもの） ---------------------------
		/**必ずnullチェックをしてください*/
		public List<RestrictionBase> GetAllRestrictions() {
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}
		
		/**必ずnullチェックをしてください*/
		public bool AllRestrictionIsCleared(UserStructure user) {
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}
		
		/**必ずnullチェックをしてください*/
		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user,restrictionValue);
		}
		
		/**必ずnullチェックをしてください*/
		public T GetRestrictionOf<T>() where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
		}
		
		public static List<RedirectPopupStructure> All()
		{
			return G.Instance.User.St.RedirectPopups;
		}
		
		public static List<RedirectPopupStructure> GetOpenAll()
		{
			List<RedirectPopupStructure> all = All();
			List<RedirectPopupStructure> ret = new List<RedirectPopupStructure>();
			if (all != null) {
				for (int i = 0; i < all.Count; ++i) {
					// Timer is dereferenced without a check, so each popup's TimerKey must resolve
					// to a timer setting.
					DateTime now = DateTime.Now;
					if (all[i].Timer.CheckInTime(now)) {
						ret.Add(all[i]);
					} else {
						//PlayerPrefs削除
						if (PlayerPrefs.HasKey("RedirectPopupDairyResetFlag" + all[i].TimerKey)) {
							PlayerPrefs.DeleteKey("RedirectPopupDairyResetFlag" + all[i].TimerKey);
						}
					}
				}
			}
			
			return ret;
		}
		
		public bool IsCompleted(UserStructure user)
		{
			// Completion is recorded among the user's completed subtutorial keys under this
			// popup's Id.
			return (user.CompletedSubtutorialKeys.Contains(Id));
		}
		
		public List<AssetBundleInfoStructure> AbInfos
		{
			get
			{
				List<AssetBundleInfoStructure> ret = new List<AssetBundleInfoStructure>();
				
				// One lookup per key, kept in AbinfoKeys order so entry i lines up with
				// SpriteNames[i].
				for (int i = 0; i < AbinfoKeys.Count; i++) {
					ret.Add(AssetBundleInfoStructure.Get(AbinfoKeys[i]));
				}
				
				return ret;
			}
		}
	}
}
