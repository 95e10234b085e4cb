/*
 * Integration test that puts three user cards, named by the server-supplied test parameters, into
 * the first three slots of the current deck. It then sends the update request and checks that the
 * reloaded deck holds them in order. Test data is loaded first and torn down after Pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Utility;

using Models;

public class TestDeck : drataLorTestBaseBehaviour {
    /// <summary>
	/// 統合テストの実行
	/// </summary>
	public override IEnumerator StartTest() {
        //-- テストデータの初期化
        string testKey = "test_deck_01";
        yield return StartCoroutine(InitTestData(testKey));

        //--------- デッキ更新処理

        UpdateDeck updateDeck = new UpdateDeck();
        UserStructure user = Singleton<G>.Instance.User.St;
        List<string> ucardKeys = new List<string>();
        ucardKeys.Add(testParams["param001"]);
        ucardKeys.Add(testParams["param002"]);
        ucardKeys.Add(testParams["param003"]);
        UserBattleDeckStructure deck = user.GetCurrentDeck(false);
        deck.SetUcard(0, user.GetUcard(ucardKeys[0]));
        deck.SetUcard(1, user.GetUcard(ucardKeys[1]));
        deck.SetUcard(2, user.GetUcard(ucardKeys[2]));
        user.UpdateDeck(deck);
        deck = user.GetCurrentDeck(false);
        List<UserCardStructure> ucards = deck.Ucards();
        updateDeck.updateRequestData(null);
        bool requestSuccess = false;
        StartCoroutine(updateDeck.Process((result) => {
            if (result) {
                requestSuccess = true;
            }
        }));
        // Only a true result ends this wait; a false one keeps it yielding each frame.
        while (!requestSuccess) {
            yield return null;
        }

        // Read again from the singleton instead of reusing the local reference, so the check sees
        // the user as it stands after the request.
        user = Singleton<G>.Instance.User.St;
        deck = user.GetCurrentDeck(false);
        ucards = deck.Ucards();
        // Each slot is compared by user card Id; any mismatch throws before Pass, so teardown is
        // skipped.
        if (ucards[0].Id != ucardKeys[0]) {
            throw new Exception("デッキが設定されていない[0]");
        }
        if (ucards[1].Id != ucardKeys[1]) {
            throw new Exception("デッキが設定されていない[1]");
        }
        if (ucards[2].Id != ucardKeys[2]) {
            throw new Exception("デッキが設定されていない[2]");
        }

        IntegrationTest.Pass(gameObject);
        // 後片付けをする
        yield return StartCoroutine(InitTestData(testKey, true));
    }
}
