/*
 * Preloads the resources a tutorial quest battle needs and serves them from caches. Load walks the
 * battle's own units, the four fixed story voices, deck items, the stage and its enemies to build
 * two lists. Resources paths of prefabs are loaded synchronously into m_Prefab. Asset bundle infos
 * are fetched one at a time, and GetTexture, GetAudio and GetMaterial check the shared caches on
 * Singleton<G> to skip bundles already there. The battle field must be set before Load runs, and
 * the callback reports whether every bundle load produced an asset.
 */
namespace C.TutorialBattle.Util {
	using C.NewQuestBattle.Model;
	using Models;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Utility;
	using Utility.Server;
	
	public class QuestBattleResourceManager
	{
		/// <summary>
		/// Maps a Resources path to its loaded prefab; Load fills it through SetPrefab, and a path
		/// that Resources.Load could not find is stored with a null value.
		/// </summary>
		public Dictionary<string, GameObject> m_Prefab { get ; set ; }

		private QuestBattleResourceManager () {
			m_Prefab = new Dictionary<string, GameObject>();
		}
		
		/// <summary>
		/// Set to true only at the end of a Load run in which every bundle load succeeded; nothing
		/// here sets it back to false, so it stays true until ClearInstance lets a new instance be
		/// built.
		/// </summary>
		public bool endLoad;
		
		public static QuestBattleResourceManager Instance;
		
		public static QuestBattleResourceManager GetInstance()
		{
			if (Instance == null) {
				Instance = new QuestBattleResourceManager();
			}
			return Instance;
		}
		
		/// <summary>
		/// Drops the shared instance so the next GetInstance builds a fresh one with an empty
		/// prefab map and endLoad false; code still holding the old reference keeps using the old
		/// object.
		/// </summary>
		public static void ClearInstance()
		{
			Instance = null;
		}
		
		/// <summary>
		/// Must be assigned before Load, which reads currentStage, OwnUnitStatuses and uideck from
		/// it without a null check.
		/// </summary>
		public QuestBattle battle;

		/// <summary>
		/// 解放、再読み込みを行う場合用
		/// </summary>
		public void ClearCache()
		{
			// Empties only the local prefab map; textures, audio and materials in the shared
			// caches on Singleton<G> stay loaded.
			m_Prefab.Clear ();
		}

		/// <summary>
		/// Returns null when the key is absent, which Load takes to mean the texture bundle still
		/// has to be fetched.
		/// </summary>
		public Texture2D GetTexture(string key){

			if ( Singleton<G>.Instance.BundledTextureCache.ContainsKey( key ) ){
				// キャッシュに有った場合はそれを返す。消さない！
				return Singleton<G>.Instance.BundledTextureCache[ key ];
			}
			return null;
		}
		
		public AudioClip GetAudio(string key){
			
			if ( Singleton<G>.Instance.AudioClipCache.ContainsKey( key ) ){
				// キャッシュに有った場合はそれを返す。消さない！
				return Singleton<G>.Instance.AudioClipCache[ key ];
			}
			return null;
		}

		/// <summary>
		/// Overwrites any earlier entry for the key, so a path listed twice is loaded twice and
		/// keeps the last result.
		/// </summary>
		public void SetPrefab(string key, GameObject go){
			m_Prefab[key] = go;
		}
		
		/// <summary>
		/// Returns null both for an unknown key and for a key whose Resources.Load came back null.
		/// </summary>
		public GameObject GetPrefab(string key){
			if (!m_Prefab.ContainsKey(key)){
				return null;
			}
			return m_Prefab[key];
		}

		public Material GetMaterial(string key){
			if ( Singleton<G>.Instance.BundledMaterialCache.ContainsKey( key ) ){
				// キャッシュに有った場合はそれを返す。消さない！
				return Singleton<G>.Instance.BundledMaterialCache[ key ];
			}
			return null;
		}

		/// <summary>
		/// Builds the prefab and bundle lists from the battle data, loads prefabs synchronously,
		/// then loads bundles sequentially across frames, and finally calls back with true or
		/// false.
		/// </summary>
		public IEnumerator Load(Action<bool> callback)
		{
			// Cleared only by a bundle callback that receives null; bundles skipped as null or
			// already cached never touch it.
			bool allLoadEnd = true;

			string prefix = "Prefab/NewQuestBattle/";
			List<string> preloadPrefabNames = new List<string>() {
				prefix + "Admin/UnitHeight",		
				prefix + "Object/TutorialBattleUnit",
				prefix + "Object/DamageText",		
				prefix + "Object/TutorialTotalDamageText",		
				prefix + "Object/CriticalDamageText",
				prefix + "Object/MissText",		
				prefix + "Object/Critical",
				prefix + "Object/TargetIcon",		
				prefix + "Object/BlockingMoveEffect",
				prefix + "Object/BlockPerfectText",
				prefix + "Object/BlockSuccessText",	
				prefix + "Object/UnitMbEffect",
				prefix + "Object/ReGenerateEffect",	
				prefix + "Object/UseItem",		
				prefix + "Animation/BattleStart",		
				prefix + "Animation/Win",			
				prefix + "Animation/Clear",			
				prefix + "Animation/GameOver",			
				prefix + "Animation/Warning",			
				prefix + "Animation/TitlePlayerTurn",		
				prefix + "Animation/TitleEnemyTurn",		
				prefix + "Animation/GetNormal",		
				prefix + "Animation/GetRare",			
				prefix + "Animation/GetSRare",		
				prefix + "Animation/GetURare",		
				prefix + "DropItem/TutorialDrops",			
				prefix + "DropItem/TutorialDropCard",			
				prefix + "DropItem/TutorialDropGold",			
				prefix + "DropItem/TutorialDropItem",			
				prefix + "DropItem/TutorialDropHeart",			
				prefix + "DropItem/TutorialDropMp",			
				prefix + "DropItem/TutorialDropTreasureBox",	
				prefix + "DropItem/TutorialDropTreasureBoxEnemy",	
				prefix + "DropItem/TutorialDropSecretTreasureBox",	
				prefix + "Skill/TutorialSkillCutin",			
				prefix + "LeaderSkillGame/Objects/TutorialGaugeMaxCutin",	
				prefix + "LeaderSkillGame/Objects/Target",	
				prefix + "LeaderSkillGame/Objects/TargetOverlay",
				prefix + "LeaderSkillGame/Objects/Enemy",
				prefix + "LeaderSkillGame/Objects/TextStage1",
				prefix + "LeaderSkillGame/Objects/TextStage2",
				prefix + "LeaderSkillGame/Transition",
				prefix + "LeaderSkillGame/Objects/ResultNormal",
				prefix + "LeaderSkillGame/Objects/ResultMiddle",
				prefix + "LeaderSkillGame/Objects/ResultBig",
				prefix + "LeaderSkillGame/Objects/ResultGreat",
				prefix + "LeaderSkillGame/Objects/TutorialLeaderSkillCutin",
				prefix + "LeaderSkillGame/Objects/EffectsStage1",
				prefix + "LeaderSkillGame/Objects/EffectsStage2",
				"QuestMbCutinEffect/MBFireEffect",
				"QuestMbCutinEffect/MBWaterEffect",
				"QuestMbCutinEffect/MBEathEffect",
				"QuestMbCutinEffect/MBThunderEffect",
				"QuestMbCutinEffect/MBHaEffect",
				"QuestMbCutinEffect/MBJaEffect",
				"QuestSkillEffect/SkillEffect_SkillStart",
				"QuestAttackEffect/AttackEffect_Blocking",
				"QuestTxtEffect/TextF03_doka",
				"QuestTxtEffect/TextF04_baki",
				"QuestTxtEffect/TextF17_bishi",
				"QuestAttackEffect/AttackEffect_Eath01",
				"QuestAttackEffect/AttackEffect_Eath02",
				"QuestAttackEffect/AttackEffect_Eath03",
				"QuestAttackEffect/AttackEffect_Fire01",
				"QuestAttackEffect/AttackEffect_Fire02",
				"QuestAttackEffect/AttackEffect_Fire03",
				"QuestAttackEffect/AttackEffect_Ha01",
				"QuestAttackEffect/AttackEffect_Ha02",
				"QuestAttackEffect/AttackEffect_Ha03",
				"QuestAttackEffect/AttackEffect_Ja01",
				"QuestAttackEffect/AttackEffect_Ja02",
				"QuestAttackEffect/AttackEffect_Ja03",
				"QuestAttackEffect/AttackEffect_Thunder01",
				"QuestAttackEffect/AttackEffect_Thunder02",
				"QuestAttackEffect/AttackEffect_Thunder03",
				"QuestAttackEffect/AttackEffect_Water01",
				"QuestAttackEffect/AttackEffect_Water02",
				"QuestAttackEffect/AttackEffect_Water03"
			};
			// A stage with no background effect key adds no entry here.
			if (battle.currentStage.BackgroundEffectPrefabKey != null) {
				preloadPrefabNames.Add(battle.currentStage.BackgroundEffectPrefabKey);
			}

			// Entries are added without null checks; the load loop further down skips null ones.
			List<AssetBundleInfoStructure> abRequestList = new List<AssetBundleInfoStructure> ();

			for ( int i = 0; i < battle.OwnUnitStatuses.Count; i++ ){
				UnitStatus unitStatus = battle.OwnUnitStatuses[i];

				Logger.Log("Ucard.Card.Id: " + unitStatus.ucard.Card.Id);

				abRequestList.Add (unitStatus.ucard.Card.DotImagesAssetBundleInfo);
				abRequestList.Add (unitStatus.ucard.Card.Image640x158AbInfo);
				abRequestList.Add (unitStatus.ucard.Card.Voice3AbInfo);
				abRequestList.Add (unitStatus.ucard.Card.Voice4AbInfo);

				// Null skill slots are skipped, but a non-null slot is expected to have a Skill
				// with a BattleEffect.
				for (int j = 0; j < unitStatus.ucard.Uskills.Count; j ++){
					if(unitStatus.ucard.Uskills[j] == null){
						continue;
					}
					preloadPrefabNames.Add(unitStatus.ucard.Uskills[j].Skill.BattleEffect.PrefabKey);
				}

				if (unitStatus.ucard.LeaderSkill != null) {
					preloadPrefabNames.Add(unitStatus.ucard.LeaderSkill.BattleEffect.PrefabKey);
				}
			}

			// These four story voice entries are requested on every run, whatever units the battle
			// contains.
			abRequestList.Add( AssetBundleInfoStructure.Get( StoryVoiceStructure.Get( "514" ).StoryVoiceInfoKey ) );
			abRequestList.Add( AssetBundleInfoStructure.Get( StoryVoiceStructure.Get( "515" ).StoryVoiceInfoKey ) );
			abRequestList.Add( AssetBundleInfoStructure.Get( StoryVoiceStructure.Get( "516" ).StoryVoiceInfoKey ) );
			abRequestList.Add( AssetBundleInfoStructure.Get( StoryVoiceStructure.Get( "517" ).StoryVoiceInfoKey ) );

			// Only the image bundle of each non-null deck item is requested.
			List<DeckItemStructure> deckItems = battle.uideck.Items();

			for ( int i = 0; i < deckItems.Count; i ++ ){

				DeckItemStructure deckItem = deckItems[i];

				if ( deckItem == null ){
					continue;
				}

				abRequestList.Add(deckItem.Item.ImageAssetBundleInfo);
			}

			AssetBundleInfoStructure battleCurrentStageBgImageAbInfo = battle.currentStage.BgImageAbInfo;

			if ( battleCurrentStageBgImageAbInfo != null ){
				abRequestList.Add (battleCurrentStageBgImageAbInfo);
			}

			// Each enemy card adds its dot images, the 30x30 images of any attack or treasure-box
			// reward item, the dot images and skill effects of its treasure-box enemy card, and
			// its own skill effects.
			for (int i = 0; i < battle.currentStage.Enemies.Count; i ++) {
				EnemyStructure enemy = battle.currentStage.Enemies[i];

				List<EnemyCardStructure> enemyCards = enemy.EnemyCards;

				for (int j = 0; j < enemyCards.Count; j ++) {
					EnemyCardStructure enemyCard = enemyCards[j];

					abRequestList.Add (enemyCard.Card.DotImagesAssetBundleInfo);

					QuestBattleRewardStructure enemyCardAttackReward = enemyCard.AttackReward;

					if ( enemyCardAttackReward != null ){

						ItemStructure item = enemyCardAttackReward.Item;

						if (item != null) {
							abRequestList.Add (item.Image30x30AssetBundleInfo);
						}
					}

					QuestBattleRewardStructure enemyCardTreasureBoxReward = enemyCard.TreasureBoxReward;

					if ( enemyCardTreasureBoxReward != null ){

						ItemStructure item = enemyCardTreasureBoxReward.Item;

						if (item != null) {
							abRequestList.Add (item.Image30x30AssetBundleInfo);
						}
					}

					EnemyCardStructure treasureBoxEnemyCard = enemyCard.TreasureBoxEnemyCard;

					if ( treasureBoxEnemyCard != null ){
						
						abRequestList.Add (treasureBoxEnemyCard.Card.DotImagesAssetBundleInfo);
						
						for (int k = 0; k < treasureBoxEnemyCard.Uskills.Count; k ++){
							UserCardSkillStructure treasureBoxEnemyCardSkill = treasureBoxEnemyCard.Uskills[k];
							
							if (treasureBoxEnemyCardSkill == null){
								continue;
							}
							
							preloadPrefabNames.Add(treasureBoxEnemyCardSkill.Skill.BattleEffect.PrefabKey);
						}
					}

					for (int k = 0; k < enemyCard.Uskills.Count; k ++){

						if (enemyCard.Uskills[k] == null){
							continue;
						}

						preloadPrefabNames.Add(enemyCard.Uskills[k].Skill.BattleEffect.PrefabKey);
					}
				}
			}

			// A path that fails to load stores null but does not clear allLoadEnd, so the callback
			// result covers bundles only.
			for (int i = 0; i< preloadPrefabNames.Count; i ++){
				SetPrefab(preloadPrefabNames[i], (GameObject) Resources.Load(preloadPrefabNames[i], typeof(GameObject)));
			}
			
			// Bundles load strictly one after another: each starts on the G singleton's coroutine
			// runner and this coroutine yields one frame at a time until EndLoading is true. The
			// id prefix is checked before BundleType, so a bundle whose id starts with "@Voice@"
			// loads as an AudioClip even when its type is "atlas".
			for (int i = 0; i < abRequestList.Count; i ++){

				if ( abRequestList[i] == null ){
					continue;
				}
				if (abRequestList[i].Id.StartsWith("@Voice@")
				||  abRequestList[i].Id.StartsWith("@StoryVoice@")) {
					AssetBundleRequestManager<AudioClip> abRequest = new AssetBundleRequestManager<AudioClip>(abRequestList[i]);
					// An id already in the shared audio cache is skipped without starting a
					// request or waiting.
					if(GetAudio(abRequest.abInfo.Id) == null){
						Singleton<G>.Instance.StartCoroutine(abRequest.Load(null, true, true));

						// A null asset marks the whole run as failed, but the loop keeps going and
						// still loads the remaining bundles.
						abRequest.SetCallback(texture => {
							if (texture == null) {
								allLoadEnd = false;
							}
						});
						
						while(!abRequest.EndLoading){
							yield return null;
						}
					}
				} else if(abRequestList[i].BundleType == "atlas") {
					AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abRequestList[i]);
					if(GetMaterial(abRequest.abInfo.Id) == null){
						Singleton<G>.Instance.StartCoroutine(abRequest.Load(null, true, true));

						abRequest.SetCallback(texture => {
							if (texture == null) {
								allLoadEnd = false;
							}
						});
						
						while(!abRequest.EndLoading){
							yield return null;
						}
					}
				} else {
					// Any bundle that is neither voice nor atlas is loaded as a Texture2D.
					AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(abRequestList[i]);
					if(GetTexture(abRequest.abInfo.Id) == null){
						Singleton<G>.Instance.StartCoroutine(abRequest.Load(null, true, true));

						abRequest.SetCallback(texture => {
							if (texture == null) {
								allLoadEnd = false;
							}
						});
						
						while(!abRequest.EndLoading){
							yield return null;
						}
					}
				}
			}

			
			// On failure the callback gets false and endLoad is left unchanged, so the caller
			// decides whether to retry. On success the callback runs before endLoad is set, so
			// code inside it still sees the previous value.
			if (!allLoadEnd) {
				Logger.Log("retry callback");
				//ミス時コールバック
				callback(false);
			} else {
				Logger.Log("before execute callback");
				//成功時コールバック
				callback(true);
			
				endLoad = true;	
			}
			yield return null;
		}
	}
}
