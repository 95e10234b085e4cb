/*
 * Chooses the battle effect for a normal attack, a skill or a leader skill. Normal attacks get an
 * effect looked up by a name prefix built from the card's type key and rank. Skill and
 * leader-skill effects are read straight off their structures. One shared instance is created
 * lazily through GetInstance.
 */
namespace C.TutorialBattle.Util {
	using C.NewQuestBattle.Model;
	using Models;
	using UnityEngine;
	
	public class QuestBattleEffectManager
	{
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;
		
		public static QuestBattleEffectManager Instance;
		
		/// <summary>
		/// Creates the shared instance on the first call and returns that same object on every
		/// later call.
		/// </summary>
		public static QuestBattleEffectManager GetInstance()
		{
			if (Instance == null) {
				Instance = new QuestBattleEffectManager();
			}
			return Instance;
		}

		public QuestBattleEffectManager () {

		}

		/// <summary>
		/// Rank falls into three tiers: 5 and above gives suffix 03, 3 or 4 gives 02, and anything
		/// lower, including zero or negative, gives 01. For example, a "water" card of rank 4
		/// yields "water02". The lookup key is the prefix exactly as written in each branch.
		/// </summary>
		public BattleEffectStructure GetNormalAttackEffect(UnitStatus unitStatus){
			int rare = unitStatus.ucard.Card.Rank.IntVal;
			string cardType = unitStatus.ucard.Card.Type.KeyName;

			string prefixName = string.Empty;
			switch (cardType){
			case "fire":
			// Any type key not listed below shares this branch with "fire", so unknown types still
			// get a fire effect instead of an empty prefix.
			default:
				
				if(rare >= 5){
					prefixName = "fire03";
				} else if(rare >= 3){
					prefixName = "fire02";
				} else {
					prefixName = "fire01";
				}
				
				break;
				
			case "water":
				
				if(rare >= 5){
					prefixName = "water03";
				} else if(rare >= 3){
					prefixName = "water02";
				} else {
					prefixName = "water01";
				}
				break;
				
			case "earth":
				
				if(rare >= 5){
					prefixName = "eath03";
				} else if(rare >= 3){
					prefixName = "eath02";
				} else {
					prefixName = "eath01";
				}
				
				break;
				
			case "thunder":
				
				if(rare >= 5){
					prefixName = "thunder03";
				} else if(rare >= 3){
					prefixName = "thunder02";
				} else {
					prefixName = "thunder01";
				}
				break;
				
			case "ha":
				
				if(rare >= 5){
					prefixName = "ha03";
				} else if(rare >= 3){
					prefixName = "ha02";
				} else {
					prefixName = "ha01";
				}
				break;
				
			case "ja":
				
				if(rare >= 5){
					prefixName = "ja03";
				} else if(rare >= 3){
					prefixName = "ja02";
				} else {
					prefixName = "ja01";
				}
				
				break;
			}

			return BattleEffectStructure.Get(prefixName);

		}

		public BattleEffectStructure GetSkillEffect(UserCardSkillStructure uskill){
			return uskill.Skill.BattleEffect;
		}
		
		
		public BattleEffectStructure GetLeaderCardSkillEffect(LeaderCardSkillStructure leaderSkill){
			return leaderSkill.BattleEffect;
		}
		
		
		
		
		public GameObject GetSparkEffectPrefab() {
			return null;
		}
	}
}
