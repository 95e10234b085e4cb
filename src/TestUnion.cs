/*
 * Integration test of card fusion. It loads server test data for the key test_union_01, checks
 * that the three material cards named in testParams exist, and runs a DoUnion request with the
 * leader card as the main card. After success it checks that the materials are gone and the
 * leader's level rose. It then calls InitTestData again for the same key, passing true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;

public class TestUnion : drataLorTestBaseBehaviour
{
    public override IEnumerator StartTest() 
    {
        string testKey = "test_union_01";
        yield return StartCoroutine(InitTestData(testKey));

        UserStructure user = Singleton<G>.Instance.User.St;
        int ucardCount = user.CurrentUcardCount;

        List<string> ucardKeys = new List<string>();
        ucardKeys.Add(testParams["param001"]);
        ucardKeys.Add(testParams["param002"]);
        ucardKeys.Add(testParams["param003"]);

        // This reference is kept from before the request and supplies the old level for the
        // comparison at the end.
        UserCardStructure ucard = Singleton<G>.Instance.User.St.LeaderUcard;
        for (int i = 0; i < ucardKeys.Count; i++) 
        {
            UserCardStructure subUcard = user.GetUcard(ucardKeys[i]);
            if (subUcard == null) 
            {
                // Fails before any request is sent when a material is missing.
                throw new System.Exception("カードがない");
            }
        }

        DoUnion doUnion = new DoUnion();
        doUnion.St.MainUcardKey = ucard.Id;
        doUnion.St.UcardKeys = ucardKeys;

        bool requestSuccess = false;
        StartCoroutine(doUnion.Process(delegate(bool result) {
            if (result == true) 
            {
                requestSuccess = true;
            }
        }));

        // Polls once per frame until the callback reports success; a false result leaves the loop
        // running.
        while (!requestSuccess) 
        {
            yield return null;
        }

        // Re-reads the user from the singleton so the checks see the state after the request.
        user = Singleton<G>.Instance.User.St;
        UserCardStructure ucard2 = user.LeaderUcard;

        for (int i = 0; i < ucardKeys.Count; i++) 
        {
            UserCardStructure subUcard = user.GetUcard(ucardKeys[i]);
            if (subUcard != null) 
            {
                throw new System.Exception("合成素材カードがある");
            }
        }

        // The level must be strictly higher; an equal level fails.
        if (ucard2.Level <= ucard.Level) 
        {
            throw new System.Exception("レベルアップしてない");
        }

        IntegrationTest.Pass (gameObject);

        yield return StartCoroutine(InitTestData(testKey, true));
    }
}
