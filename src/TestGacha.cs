/*
 * Integration test of gacha "2": a single draw and then a ten-draw. Each is checked by comparing
 * the card count and coin balance before and after. Error popups and retries are turned off, and a
 * false result makes the callback throw.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Utility;

using Models;

public class TestGacha : drataLorTestBaseBehaviour {
    /// <summary>
	/// 統合テストの実行
	/// </summary>
	public override IEnumerator StartTest() {

        //-- テストデータの初期化
        string testKey = "test_gacha_01";
        yield return StartCoroutine(InitTestData(testKey));

        Logger.Log("Gacha[ID:2]のテストをします。");
        // Baseline for the single draw; the later checks chain from these values.
        int ucardCount = Singleton<G>.Instance.User.St.CurrentUcardCount;
        int coin = Singleton<G>.Instance.User.St.Coin;

        DoGacha doGacha = new DoGacha();
        doGacha.St.GachaCount = 1;
        doGacha.St.GachaKey = "2";
        doGacha.showErrorPopup = false;
        doGacha.noRetry = true;
        GachaStructure gacha = GachaStructure.Get("2");
        bool endRequest = false;
        yield return StartCoroutine(doGacha.Process((result) => {
            if (! result) {
                throw new Exception("APIを実行できませんでした。");
            }
            endRequest = true;
        }));
        // yield return already waits for Process to finish; this loop then passes only once the
        // callback has set endRequest.
        while (!endRequest) {
            yield return null;
        }
        int ucardCount2 = Singleton<G>.Instance.User.St.CurrentUcardCount;
        int coin2 = Singleton<G>.Instance.User.St.Coin;
        if (ucardCount + 1 != ucardCount2) {
            throw new Exception("カードが増えてない");
        }
        // Cost check: with 1000 coins before and a gacha.Coin of 50, coin2 must be 950.
        if (coin - gacha.Coin != coin2) {
            throw new Exception("魔石が減っていない");
        }

        //-- 10連ガチャ

        Logger.Log("Gacha[ID:2]10連のテストをします。");
        // The same DoGacha object is reused; only the count changes.
        doGacha.St.GachaCount = 10;
        doGacha.St.GachaKey = "2";
        doGacha.showErrorPopup = false;
        doGacha.noRetry = true;
        endRequest = false;
        yield return StartCoroutine(doGacha.Process((result) => {
            if (! result) {
                throw new Exception("APIを実行できませんでした。");
            }
            endRequest = true;
        }));
        while (!endRequest) {
            yield return null;
        }
        int ucardCount3 = Singleton<G>.Instance.User.St.CurrentUcardCount;
        int coin3 = Singleton<G>.Instance.User.St.Coin;
        if (ucardCount2 + 10 != ucardCount3) {
            throw new Exception("カードが増えてない@10連");
        }
        // Ten draws cost ten times the price: starting from 950 at 50 each, coin3 must be 450, and
        // the card count must grow by 10.
        if (coin2 - gacha.Coin * 10 != coin3) {
            throw new Exception("魔石が減っていない@10連");
        }

        IntegrationTest.Pass(gameObject);
        // 後片付けをする
        yield return StartCoroutine(InitTestData(testKey, true));
	}



}
