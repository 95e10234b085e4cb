/*
 * Integration test that walks through a quest. It claims the reward of spot "3" and starts quest
 * "normal3" with the current deck. It then rebuilds a QuestBattle from the stage log the start
 * left on the user, checks PowerUp stacking, and ends the quest with StageClear false. It passes
 * only when the spot reward data is present, a stage status exists after the start, and the end
 * reply reports the quest as not cleared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Utility;

using Models;

using C.NewQuestBattle;
using C.NewQuestBattle.Model;


public class TestQuest : drataLorTestBaseBehaviour {
    /// <summary>
	/// 統合テストの実行
	/// </summary>
	public override IEnumerator StartTest() {
        //-- テストデータの初期化
        string testKey = "test_quest_01";
        yield return StartCoroutine(InitTestData(testKey));

        //--------------- クエストスポット報酬取得

        SpotStructure spot = SpotStructure.Get("3");
        GetQuestSpotReward getQuestSpotReward = new GetQuestSpotReward();
        getQuestSpotReward.St.SpotKey = spot.Id;
        bool requestSuccess = false;
        StartCoroutine(getQuestSpotReward.Process((result) => {
            if (result) {
                requestSuccess = true;
            }
        }));
        while( ! requestSuccess) {
            yield return null;
        }
        // Null reward data after a successful request fails the test.
        if (getQuestSpotReward.St.RewardData == null) {
            throw new Exception("Spot[1]の報酬がおかしい");
        }

        //--------------- クエスト開始


        QuestStructure quest = QuestStructure.Get("normal3");
        QuestStart questStart = new QuestStart();
        questStart.Init();
        questStart.St.QuestKey = quest.Id;
        questStart.St.SelectDeckKey = Singleton<G>.Instance.User.St.CurrentDeckKey;
        requestSuccess = false;
        StartCoroutine(questStart.Process((result) => {
            if (result) {
                requestSuccess = true;
            }
        }));
        while (! requestSuccess) {
            yield return null;
        }
        // The stage status read here is the log the battle setup below is built from.
        if (Singleton<G>.Instance.User.St.CurrentStageStatus == null) {
            throw new Exception("Quest[normal1]開始失敗");
        }


        //--------------- クエスト終了


        UserStructure user = Singleton<G>.Instance.User.St;
        // QuestStageLog の取得（生データ）
        QuestStageLogStructure stageLog = user.CurrentStageStatus;

        // QuestStageLog をセットアップする

        QuestBattle battle = QuestBattle.GetInstance();

        //Stage Status のロード
        battle.quest = QuestStructure.Get(stageLog.QuestKey);
        battle.udeck = user.GetDeck(stageLog.SelectDeckKey);
        battle.stageIndex = stageLog.StageIndex;

        // User Data をセット
        battle.user = user;
        // アイテム Deck をセット
        battle.uideck = user.GetItemDeck();
        // Clone するので、最後にゲットしておくこと
        battle.udeck = user.GetCurrentDeck(false);

        // モデルのデータを進行形式に
        battle.InitData();

        // Runs after InitData and before GetLog; a wrong power value throws before QuestEnd is
        // sent.
        TestAddAbilityState(battle);

        // QuestStageLog を進行状態に
        stageLog = battle.GetLog();
        stageLog.GenerateRequestKey();
        // The stage is sent as not cleared, so a ClearQuest of true in the reply fails the test.
        stageLog.StageClear = false;
        // クエスト終了
        QuestEnd questEnd = new QuestEnd();
        questEnd.Init();
        questEnd.St.StageLog = stageLog;
        requestSuccess = false;
        StartCoroutine(questEnd.Process((result) => {
            if (result) {
                requestSuccess = true;
            }
        }));
        while (! requestSuccess) {
            yield return null;
        }

        if (questEnd.St.ClearQuest) {
            throw new Exception("Quest結果が変");
        }

        IntegrationTest.Pass(gameObject);
        // 後片付けをする
        yield return StartCoroutine(InitTestData(testKey, true));
    }

    /// <summary>
    /// Adds one PowerUp 1.2 with the extra true argument, then another PowerUp 1.2 twice. It
    /// expects power multiplied by 1.2 only twice, so the repeated second buff must count once.
    /// With a Power of 100 before, 100 * 1.2 * 1.2 = 144 is required.
    /// </summary>
    public void TestAddAbilityState(QuestBattle questBattle) {
        UnitStatus unitStatus = questBattle.OwnUnitStatuses[0];
        int before = unitStatus.Power;

        BattleStateBase buff = BattleStateBase.GetState("PowerUp", 1.2, 0, -1, string.Empty, true);
        unitStatus.AddState(buff);

        BattleStateBase buff2 = BattleStateBase.GetState("PowerUp", 1.2, 0, -1, string.Empty);
        unitStatus.AddState(buff2);
        unitStatus.AddState(buff2);

        int check = unitStatus.Power;

        Debug.Log(before);
        Debug.Log(check);

        // Math.Round uses banker's rounding, so a product ending in .5 goes to the even integer.
        if (check != System.Math.Round(before * 1.2 * 1.2)) {
            throw new Exception("AbilityのStateが設定されていない?");
        }
    }

}
