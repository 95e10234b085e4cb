/*
 * Gathers and loads everything a quest battle needs before it starts. Prefabs from Resources are
 * kept in this object's own dictionary. Asset bundles are decoded into the texture, material and
 * audio caches held by Singleton<G>. Load reads the stage, units, deck and quest from battle, so
 * battle must be assigned before Load runs. It builds one list of prefab paths and one list of
 * bundle infos, loads every prefab at once, then loads each bundle in turn and waits for it. The
 * Get methods only read these caches and return null when a key is missing. The callback reports
 * whether every bundle decoded, and only success sets endLoad.
 */
using C.NewQuestBattle.Model;
using System.Collections.Generic;
using Models;
using Utility;
using System;
using System.Collections;
using UnityEngine;
using Utility.Server;

namespace C.NewQuestBattle.Util
{
    public class QuestBattleResourceManager
    {
        /// <summary>
        /// ClearInstance sets this to null, so the next GetInstance builds a fresh object with an
        /// empty prefab cache and no battle assigned.
        /// </summary>
        public static QuestBattleResourceManager Instance;

        public QuestBattle battle;
        
        /// <summary>
        /// Becomes true only after a Load in which every bundle decoded; nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool endLoad = false;

        // prefabの名前をキーにしたprefabのゲームオブジェクトの辞書
        public Dictionary<string, GameObject> m_Prefab { get; set; }

        /// <summary>
        /// Private, so the only way to get an object is GetInstance.
        /// </summary>
        private QuestBattleResourceManager()
        {
            m_Prefab = new Dictionary<string, GameObject>();
        }
        
        static public QuestBattleResourceManager GetInstance()
        {
                if (Instance == null)
                {
                    Instance = new QuestBattleResourceManager();
                }
                return Instance;
        }
        static public void ClearInstance()
        {
            Instance = null;
        }

        /// <summary>
        /// Empties only the prefab dictionary; the bundle caches on Singleton&lt;G&gt; are left as
        /// they are.
        /// </summary>
        public void ClearCache()
        {
            m_Prefab.Clear();
        }

        public Texture2D GetTexture(string key)
        {
            // The key is an asset bundle Id. Load checks these same caches by abInfo.Id so it can
            // skip bundles that are already decoded.
            if (Singleton<G>.Instance.BundledTextureCache.ContainsKey(key))
            {
                return Singleton<G>.Instance.BundledTextureCache[key];
            }
            return null;
        }

        public AudioClip GetAudio(string key)
        {
            if (Singleton<G>.Instance.AudioClipCache.ContainsKey(key))
            {
                return Singleton<G>.Instance.AudioClipCache[key];
            }
            return null;
        }

        public void SetPrefab(string key, GameObject go)
        {
            // Indexer assignment replaces any earlier value, so a path that appears twice in the
            // preload list simply stores again. A null GameObject is stored as well when
            // Resources.Load finds nothing.
            m_Prefab[key] = go;
        }
        public GameObject GetPrefab(string key)
        {
            // Returns null both for a key that was never stored and for a key stored with a null
            // prefab.
            if (!m_Prefab.ContainsKey(key))
            {
                return null;
            }
            return m_Prefab[key];
        }

        public Material GetMaterial(string key)
        {
            if (Singleton<G>.Instance.BundledMaterialCache.ContainsKey(key))
            {
                return Singleton<G>.Instance.BundledMaterialCache[key];
            }
            return null;
        }

        /// <summary>
        /// A coroutine, so it does its work only when a host such as StartCoroutine iterates it. It
        /// calls callback exactly once at the end, so callback must not be null.
        /// </summary>
        public IEnumerator Load(System.Action<bool> callback)
        {
            // Starts true and is cleared by any bundle callback that receives a null asset;
            // nothing sets it back to true.
            bool allLoadEnd = true;

            // Only the battle UI, animation, drop and skill paths use this prefix; the cut-in,
            // skill, text and attack effect entries further down are top-level Resources paths.
            string prefix = "Prefab/NewQuestBattle/";
            List<string> preloadPrefabNames = new List<string>
                                                {
                                                    prefix + "Admin/UnitHeight",
                                                    prefix + "Object/BattleUnit",
                                                    prefix + "Object/DamageText",
                                                    prefix + "Object/TotalDamageText",
                                                    prefix + "Object/CriticalDamageText",
                                                    prefix + "Object/MissText",
                                                    prefix + "Object/Critical",
                                                    prefix + "Object/BlackMagi",
                                                    prefix + "Object/BlockingMoveEffect",
                                                    prefix + "Object/BlockPerfectText",
                                                    prefix + "Object/BlockSuccessText",
                                                    prefix + "Object/UnitMbEffect",
                                                    prefix + "Object/ReGenerateEffect",
                                                    prefix + "Object/UseItem",
                                                    prefix + "Animation/BattleStart",
                                                    prefix + "Animation/BattleStartRaid",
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
                                                    prefix + "DropItem/Drops",
                                                    prefix + "DropItem/DropCard",
                                                    prefix + "DropItem/DropGold",
                                                    prefix + "DropItem/DropItem",
                                                    prefix + "DropItem/DropHeart",
                                                    prefix + "DropItem/DropMp",
                                                    prefix + "DropItem/DropTreasureBox",
                                                    prefix + "DropItem/DropTreasureBoxEnemy",
                                                    prefix + "DropItem/DropSecretTreasureBox",

                                                    prefix + "Skill/SkillCutin",
                                                    prefix + "Skill/AbilityCutIn",

                                                    prefix+"LeaderSkillGame/Objects/GaugeMaxCutin",
                                                    prefix+"LeaderSkillGame/Objects/Target",
                                                    prefix+"LeaderSkillGame/Objects/TargetOverlay",
                                                    prefix+"LeaderSkillGame/Objects/Enemy",
                                                    prefix+"LeaderSkillGame/Objects/TextStage1",
                                                    prefix+"LeaderSkillGame/Objects/TextStage2",
                                                    prefix+"LeaderSkillGame/Transition",
                                                    prefix+"LeaderSkillGame/Objects/ResultNormal",
                                                    prefix+"LeaderSkillGame/Objects/ResultMiddle",
                                                    prefix+"LeaderSkillGame/Objects/ResultBig",
                                                    prefix+"LeaderSkillGame/Objects/ResultGreat",
                                                    prefix+"LeaderSkillGame/Objects/LeaderSkillCutin",
                                                    prefix+"LeaderSkillGame/Objects/EffectsStage1",
                                                    prefix+"LeaderSkillGame/Objects/EffectsStage2",

                                                    // 全体攻撃のカットインエフェクト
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

            // At most one field effect is preloaded: the raid one when more than 2 attack points
            // are used, otherwise the stage's own background effect if it has one.
            if (battle.UseAttackPt > 2)
            {
                // For example, UseAttackPt 3 adds the raid effect and ignores the stage
                // background, while UseAttackPt 2 falls through to the stage's key.
                preloadPrefabNames.Add("FieldEffect/RaidAssaultEffect");
            }
            else if (battle.currentStage.BackgroundEffectPrefabKey != null)
            {
                preloadPrefabNames.Add(battle.currentStage.BackgroundEffectPrefabKey);
            }

            // The list may gain null entries and repeated infos; the load loop skips nulls and
            // skips any Id that is already cached.
            List<AssetBundleInfoStructure> abRequestList = new List<AssetBundleInfoStructure>();

            // 味方ユニット
            int count = battle.OwnUnitStatuses.Count;
            // For each own unit, requests the dot images, the 640x158 image and voices 3 and 4,
            // then walks its skills and leader skill.
            for (int i = 0; i < count; i++)
            {
                UnitStatus unitStatus = battle.OwnUnitStatuses[i];
                Logger.Log("Ucard.Card.Id: " + unitStatus.ucard.Card.Id);
                
                abRequestList.Add(unitStatus.ucard.Card.DotImagesAssetBundleInfo);
                abRequestList.Add(unitStatus.ucard.Card.Image640x158AbInfo);
                abRequestList.Add(unitStatus.ucard.Card.Voice3AbInfo);
                abRequestList.Add(unitStatus.ucard.Card.Voice4AbInfo);

                int uskillCount = unitStatus.ucard.Uskills.Count;
                for (int j = 0; j < uskillCount; j++)
                {
                    // Null skill slots are skipped. For a non-null slot, Skill and
                    // Skill.BattleEffect are read without checks, so they must be present.
                    if (unitStatus.ucard.Uskills[j] == null) continue;

                    CardSkillStructure uskillSkill = unitStatus.ucard.Uskills[j].Skill;

                    // スキルのエフェクトの追加
                    preloadPrefabNames.Add(uskillSkill.BattleEffect.PrefabKey);

                    // スキルによって変化間カードがあれば画像を読み込む
                    List<BattleActionBase> actions = uskillSkill.GetOtherActions();
                    int actionCount = actions.Count;
                    for (int k = 0; k < actionCount; k++)
                    {
                        // The exact type is compared, so subclasses of SetStateAction are not
                        // matched here.
                        if (actions[k].GetType() == typeof(SetStateAction))
                        {
                            SetStateAction setStateAction = (SetStateAction)actions[k];
                            // The state is resolved against this unit only to learn which card it
                            // turns into, so its images can be requested ahead of time.
                            BattleStateBase battleState = setStateAction.GetState(0, unitStatus);
                            System.Type battleStateType = battleState.GetType();
                            // A Metamorphose needs only the target card's dot images. An Evocation
                            // below also needs the 640x158 image, voice 3 and the target card's
                            // skill effect.
                            if (battleStateType == typeof(Metamorphose))
                            {
                                Metamorphose metamo = (Metamorphose)battleState;
                                CardStructure changeCard = metamo.GetChangeCard();
                                if (changeCard != null)
                                {
                                    abRequestList.Add(changeCard.DotImagesAssetBundleInfo);
                                }
                            }
                            else if (battleStateType == typeof(Evocation))
                            {
                                Evocation evocation = (Evocation)battleState;
                                CardStructure changeCard = evocation.ChangeCard;
                                if (changeCard != null)
                                {
                                    abRequestList.Add(changeCard.DotImagesAssetBundleInfo);
                                    abRequestList.Add(changeCard.Image640x158AbInfo);
                                    abRequestList.Add(changeCard.Voice3AbInfo);

                                    CardSkillStructure changeCardSkill = changeCard.Skill;
                                    // Each level is checked because an evoked card may lack a
                                    // skill, an effect or a prefab key; only a full chain adds the
                                    // prefab.
                                    if (changeCardSkill != null)
                                        if (changeCardSkill.BattleEffect != null)
                                            if (changeCardSkill.BattleEffect.PrefabKey != null)
                                                preloadPrefabNames.Add(changeCardSkill.BattleEffect.PrefabKey);
                                }
                            }
                        }
                    }
                }

                // リーダースキルのエフェクトの追加
                if (unitStatus.ucard.LeaderSkill != null)
                {
                    // BattleEffect is not checked, so a leader skill without an effect throws
                    // here.
                    preloadPrefabNames.Add(unitStatus.ucard.LeaderSkill.BattleEffect.PrefabKey);
                }

            }


            // ストーリー再生で使う音声
            abRequestList.Add(AssetBundleInfoStructure.Get(StoryVoiceStructure.Get("514").StoryVoiceInfoKey));
            // These are four fixed story voice entries. Their Ids decide which decode branch picks
            // them up below.
            abRequestList.Add(AssetBundleInfoStructure.Get(StoryVoiceStructure.Get("515").StoryVoiceInfoKey));
            abRequestList.Add(AssetBundleInfoStructure.Get(StoryVoiceStructure.Get("516").StoryVoiceInfoKey));
            abRequestList.Add(AssetBundleInfoStructure.Get(StoryVoiceStructure.Get("517").StoryVoiceInfoKey));

            // アイテム
            List<DeckItemStructure> deckItems = battle.uideck.Items();
            // Null deck slots are skipped. For the rest, only the item image bundle is requested.
            for (int i = 0; i < deckItems.Count; i++)
            {
                DeckItemStructure deckItem = deckItems[i];
                if (deckItem == null) continue;
                abRequestList.Add(deckItem.Item.ImageAssetBundleInfo);
            }

            // 背景画像
            AssetBundleInfoStructure backGroundImageAssetBundleInfo = battle.currentStage.BgImageAbInfo;
            // The stage background image is optional and is added only when the stage has one.
            if (backGroundImageAssetBundleInfo != null)
            {
                abRequestList.Add(backGroundImageAssetBundleInfo);
            }

            // ドロップカードのダウンロード
            List<EnemyStructure> enemies = battle.currentStage.Enemies;
            int enemiesCount = enemies.Count;
            // For every enemy card of every enemy in the stage, this requests its dot images, the
            // 30x30 icons of its attack and treasure box rewards, the data for any treasure box
            // enemy card, and the effects of its own skills.
            for (int m = 0; m < enemiesCount; m++)
            {
                EnemyStructure enemy = enemies[m];
                List<EnemyCardStructure> enemyCards = enemy.EnemyCards;
                int enemyCardsCount = enemyCards.Count;
                for (int j = 0; j < enemyCardsCount; j++)
                {
                    EnemyCardStructure enemyCard = enemyCards[j];
                    abRequestList.Add(enemyCard.Card.DotImagesAssetBundleInfo);
                    if (enemyCard.AttackReward != null)
                        if (enemyCard.AttackReward.Item != null)
                            abRequestList.Add(enemyCard.AttackReward.Item.Image30x30AssetBundleInfo);
                    if (enemyCard.TreasureBoxReward != null)
                        if (enemyCard.TreasureBoxReward.Item != null)
                            abRequestList.Add(enemyCard.TreasureBoxReward.Item.Image30x30AssetBundleInfo);

                    // For a treasure box enemy card, this loads its dot images and its skill
                    // effect prefabs. Null skill entries are skipped, but Skill and BattleEffect
                    // are read without checks.
                    if (enemyCard.TreasureBoxEnemyCard != null)
                    {
                        abRequestList.Add(enemyCard.TreasureBoxEnemyCard.Card.DotImagesAssetBundleInfo);

                        int length = enemyCard.TreasureBoxEnemyCard.Uskills.Count;
                        for (int i = 0; i < length; i++)
                        {
                            UserCardSkillStructure uskill = enemyCard.TreasureBoxEnemyCard.Uskills[i];
                            if (uskill == null) continue;
                            
                            preloadPrefabNames.Add(uskill.Skill.BattleEffect.PrefabKey);
                        }
                    }

                    // 敵のロードを行う
                    int uskillCount = enemyCard.Uskills.Count;
                    for (int k = 0; k < uskillCount; k++)
                    {
                        if (enemyCard.Uskills[k] == null) continue;
                        CardSkillStructure uskillSkill = enemyCard.Uskills[k].Skill;
                        // Unlike own units, enemy skills also skip a null Skill.
                        if (uskillSkill == null) continue;
                        
                        preloadPrefabNames.Add(uskillSkill.BattleEffect.PrefabKey);

                        // スキルによって変化間カードがあれば画像を読み込む
                        List<BattleActionBase> actions = uskillSkill.GetOtherActions();

                        int actionCount = actions.Count;
                        for (int l = 0; l < actionCount; l++)
                        {
                            if (actions[l].GetType() == typeof(SetStateAction))
                            {
                                SetStateAction setStateAction = (SetStateAction)actions[l];

                                // Looks for the enemy unit whose index equals j, the card's
                                // position within its enemy. If there is none, it falls back to
                                // the first enemy unit. When that list is empty or its first entry
                                // is null, only this action is skipped.
                                UnitStatus unitStatus = battle.EnemyUnitStatuses.Find(unit => unit.index == j);

                                if (unitStatus == null)
                                {
                                    if (battle.EnemyUnitStatuses.Count < 1)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        unitStatus = battle.EnemyUnitStatuses[0];
                                        if (unitStatus == null)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                BattleStateBase battleState = setStateAction.GetState(0, unitStatus);
                                System.Type battleStateType = battleState.GetType();
                                // Only Metamorphose is handled for enemies, so an enemy Evocation
                                // target is not preloaded.
                                if (battleStateType == typeof(Metamorphose))
                                {
                                    Metamorphose metamo = (Metamorphose)battleState;
                                    CardStructure changeCard = metamo.GetChangeCard();
                                    if (changeCard != null)
                                    {
                                        abRequestList.Add(changeCard.DotImagesAssetBundleInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // PVPのカットインエフェクトの追加
            if (battle.quest.QuestType == "pvp")
            {
                EnemyCardStructure pvpEnemyLeader = null;
                LeaderCardSkillStructure pvpEnemyLeaderSkill = null;
                PvPCacheDataOpponentStructure opponent = Singleton<G>.Instance.Storage.Get("PvPSelectedOpponent") as PvPCacheDataOpponentStructure;
                if (opponent != null)
                {
                    pvpEnemyLeader = opponent.LeaderUcard;
                }
                if (pvpEnemyLeader != null)
                {
                    pvpEnemyLeaderSkill = opponent.LeaderUcard.LeaderSkill;
                }
                if (pvpEnemyLeaderSkill != null)
                {
                    // The leader skill's BattleEffect is read without a check, so it must exist.
                    preloadPrefabNames.Add(pvpEnemyLeaderSkill.BattleEffect.PrefabKey);
                }
            }


            // ResourceのPrefabのロード（uimng.AddActorや、Effectなど）
            int prefabCount = preloadPrefabNames.Count;
            // Resources.Load runs synchronously for every collected path, including repeats. A
            // failed load stores null under that path and does not affect allLoadEnd.
            for (int i = 0; i < prefabCount; i++)
            {
                SetPrefab(preloadPrefabNames[i], Resources.Load(preloadPrefabNames[i], typeof(GameObject)) as GameObject);
            }

            int requestCount = abRequestList.Count;
            for (int i = 0; i < requestCount; i++)
            {
                // Skips the null entries that the collection steps may have added.
                if (abRequestList[i] == null) continue;

                // The bundle is routed by its Id prefix and type: the two voice prefixes decode as
                // AudioClip, bundle type "atlas" decodes as Material, and everything else decodes
                // as Texture2D.
                if (abRequestList[i].Id.StartsWith("@Voice@") || abRequestList[i].Id.StartsWith("@StoryVoice@"))
                {
                    // 音声ファイルのdecode用マネージャのロード
                    AssetBundleRequestManager<AudioClip> abRequest = new AssetBundleRequestManager<AudioClip>(abRequestList[i]);
                    // When the audio cache already holds this Id, no request is started and the
                    // loop moves on.
                    if (GetAudio(abRequest.abInfo.Id) == null)
                    {

                        // The load runs on G's coroutine host. The wait loop below polls
                        // EndLoading once per frame, so bundles load one after another instead of
                        // in parallel.
                        Singleton<G>.Instance.StartCoroutine(abRequest.Load(null, true, true));
                        abRequest.SetCallback((AudioClip texture) =>
                        {
                            if (texture == null)
                            {
                                // A null result marks the whole load as failed, but the loop still
                                // goes on to the remaining bundles.
                                allLoadEnd = false;
                            }
                        });
                        while (!abRequest.EndLoading)
                        {
                            yield return null;
                        }
                    }
                }
                else if (abRequestList[i].BundleType == "atlas")
                {
                     // マテリアルのdecode用マネージャのロード
                     // ガチャエフェクトで複数のマテリアル使用しているので、atlasで判別
                    AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abRequestList[i]);
                    // When the material cache already holds this Id, the bundle is not requested
                    // again.
                    if (GetMaterial(abRequest.abInfo.Id) == null)
                    {

                        Singleton<G>.Instance.StartCoroutine(abRequest.Load(null, true, true));
                        abRequest.SetCallback((Material texture) =>
                        {
                            if (texture == null)
                            {
                                // Any material that fails to decode also makes Load report false
                                // at the end.
                                allLoadEnd = false;
                            }
                        });
                        while (!abRequest.EndLoading)
                        {
                            yield return null;
                        }
                    }
                }
                else
                {
                    // テクスチャのdecode用マネージャのロード
                    AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(abRequestList[i]);
                    // When the texture cache already holds this Id, the bundle is not requested
                    // again.
                    if (GetTexture(abRequest.abInfo.Id) == null)
                    {

                        Singleton<G>.Instance.StartCoroutine(abRequest.Load(null, true, true));
                        abRequest.SetCallback((Texture2D texture) =>
                        {
                            if (texture == null)
                            {
                                // Any texture that fails to decode also makes Load report false at
                                // the end.
                                allLoadEnd = false;
                            }
                        });
                        while (!abRequest.EndLoading)
                        {
                            yield return null;
                        }
                    }
                }
            }

            // On failure, callback(false) is called and endLoad keeps its earlier value. On
            // success, callback(true) runs before endLoad is set, so code inside the callback
            // still sees the old value.
            if (!allLoadEnd)
            {
                Logger.Log("retry callback");
                callback(false);
            }
            else
            {
                Logger.Log("before execute callback");
                callback(true);
                endLoad = (true);
            }

            // A final frame yield after the callback, before the coroutine ends.
            yield return null;
        }
    }
}
