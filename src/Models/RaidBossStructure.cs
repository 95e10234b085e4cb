/*
 * Describes one raid boss kind and finds it by key with a linear scan of the boss list in the raid
 * boss status. Its enemy card and image asset bundle info are looked up by key on each read.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
	// RaidBossStructureの構造
	//     
	//     RaidBossId
	//             Name
	//             Rank / レイドボスのランク
	//             StageKeys / レイドの出現ステージ
	//             BossEnemyCardKey / ボスのEnemyCardKey
	//             AbInfoKey / ボスの姿アセットバンドル
	//             EscapeSeconds / 消失する秒数
	//             BattleTurnLimit / レイドのターン数
	// 
	public class RaidBossStructure : BaseStructure
	{
		public RaidBossStructure()
		{
		}
		
		#region --- properties ---
		
		public string Name   { get; set; }
		public int Rank { get; set; }
		public List<string> StageKeys { get; set; }
		public string BossEnemyCardKey { get; set; }
		public string AbInfoKey { get; set; }
		/// <summary>
		/// RaidBossBattleStructure.EscapeDelta adds this to a battle's Created time.
		/// </summary>
		public int EscapeSeconds { get; set; }
		public int BattleTurnLimit { get; set; }
		
		
		public EnemyCardStructure BossEnemyCard
		{
			get { return EnemyCardStructure.Get(BossEnemyCardKey); }
		}
		
		#endregion
		
		#region --- statics ---
		
		public static RaidBossStructure Get(string key)
		{
			// The first entry whose IsKey matches wins; RaidBossBattleStructure.Boss and
			// EscapeDelta go through this search.
			foreach (RaidBossStructure s in All())
			{
				if (s.IsKey(key))
				{
					return s;
				}
			}
			
			return null;
		}
		
		public static List<RaidBossStructure> All()
		{
			// Null while there is no raid boss status.
			if (G.Instance.User.St.RaidBoss == null)
			{
				return null;
			}
			
			return G.Instance.User.St.RaidBoss.BossList;
		}
		#endregion
		
		/// <summary>
		/// ボスの姿アセットバンドル
		/// </summary>
		/// <value>The raid image asset bundle info.</value>
		public AssetBundleInfoStructure RaidImageAssetBundleInfo
		{
			get { return AssetBundleInfoStructure.Get(AbInfoKey); }
		}
	}
}
