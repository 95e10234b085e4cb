using UnityEngine;
using Utility;
using System.Collections.Generic;
using System.Linq;
namespace Models
{
	/// <summary>
	/// Banner entries are read from the user's data, not from the versioned master data.
	/// </summary>
	public class MypageBannerStructure : BaseStructure
	{
		public MypageBannerStructure()
		{
		}

		/// <summary>
		/// 表示順
		/// </summary>
		/// <value>The order.</value>
		public int Order { get; set; }
		/// <summary>
		/// アセットバンドルキー
		/// </summary>
		/// <value>The ab info key.</value>
		public string AbInfoKey { get; set; }
		/// <summary>
		/// バナーをクリックした時の遷移先
		/// </summary>
		/// <value>The redirect scene.</value>
		public string RedirectScene { get; set; }
		/// <summary>
		/// URL
		/// </summary>
		/// <value>The url.</value>
		public string Url { get; set; }
		/// <summary>
		/// 次画面連携用データ
		/// </summary>
		/// <value>The prepare.</value>
		public Dictionary<string, object> Prepare { get; set; }
		/// <summary>
		/// アセットバンドルの情報
		/// </summary>
		/// <value>The banner asset bundle info.</value>
		public AssetBundleInfoStructure BannerAssetBundleInfo { get { return AssetBundleInfoStructure.Get(AbInfoKey); }}
		/// <summary>
		/// 開放条件
		/// </summary>
		/// <value>The restrictions.</value>
		public List<RestrictionData> Restrictions { get; set; }
		/// <summary>
		/// 登録されている開放条件をすべて取得する
		/// </summary>
		/// <returns>The all restrictions.</returns>
		public List<RestrictionBase> GetAllRestrictions()
		{
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}
		/// <summary>
		/// すべての条件に合格しているか
		/// </summary>
		/// <param name="user">User.</param>
		public bool AllRestrictionIsCleared(UserStructure user)
		{
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}
		/// <summary>
		/// 指定のジャンルをすべてクリア済みか
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="restrictionValue">Restriction value.</param>
		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
		{
			return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
		}
		/// <summary>
		/// 指定の制限を取得する
		/// </summary>
		/// <returns>The restriction of.</returns>
		public T GetRestrictionOf<T>() where T: RestrictionBase
		{
			return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
		}
		/// <summary>
		/// 利用可能なバナー一覧を取得する
		/// </summary>
		public static List<MypageBannerStructure> FindAvailable(UserStructure user)
		{
			// A missing banner list returns null rather than an empty list.
			List<MypageBannerStructure> targets = All ();
			if (targets == null) {
				return null;
			}

			List<MypageBannerStructure> validTargets = new List<MypageBannerStructure> ();
			for (int i = 0, z = targets.Count; i < z; i++) {
				MypageBannerStructure target = targets [i];
				// 表示が無効なら除外
				if (target.Order == -1) {
					continue;
				}
				// 障壁判定
				if (!target.AllRestrictionIsCleared(user)) {
					continue;
				}
				// 障壁無し
				validTargets.Add (target);
			}
			// OrderBy is stable, so banners with equal Order keep their list order.
			validTargets = validTargets.OrderBy((banner) => { return banner.Order; }).ToList();
			return validTargets;

		}
		/// <summary>
		/// 指定のIDの情報を返す
		/// </summary>
		/// <returns>The get.</returns>
		/// <param name="Id">Identifier.</param>
		public static MypageBannerStructure Get (string Id)
		{
			// Linear search; the first banner with a matching Id wins.
			List<MypageBannerStructure> all = MypageBannerStructure.All ();
			if (all == null) {
				return null;
			}
			foreach (MypageBannerStructure a in all) {
				if (a.Id == Id) {
					return a;
				}
			}

			return null;
		}
		/// <summary>
		/// 全データを配列で返す
		/// </summary>
		/// <returns>The all.</returns>
		public static List<MypageBannerStructure> All ()
		{
			return Singleton<G>.Instance.User.St.MypageBanners;
		}
	}
}
