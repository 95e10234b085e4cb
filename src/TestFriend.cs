/*
 * Integration test of sending and withdrawing a friend request to the user named by test parameter
 * param001. It checks that the user has no outgoing requests, sends one and expects exactly one
 * whose Id matches, then removes it and expects none again. After each request the user is read
 * anew from the singleton. Each wait ends only on a true result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using Utility;

using Models;


public class TestFriend : drataLorTestBaseBehaviour {


    public override IEnumerator StartTest() {
        //-- テストデータの初期化
        string testKey = "test_friend_01";
        yield return StartCoroutine(InitTestData(testKey));
        //-- 各テスト用因子の取得
        string friendid = testParams["param001"];

        // フレンド申請なし
        UserStructure user = Singleton<G>.Instance.User.St;
        // Any request already present fails the test before anything is sent.
        int requectinum = user.GetAllFriendRequestsFromUser().Count;
        if (requectinum != 0) {
            throw new Exception("フレンド申請前");
        }
        //--------- フレンド申請処理

        FriendRequest friendrequest = new FriendRequest();
        friendrequest.St.RequestUserId = friendid;
        bool requestSuccess = false;
        StartCoroutine(friendrequest.Process((result) => {
            if (result) {
                requestSuccess = true;
            }
        }));
        while (!requestSuccess) {
            yield return null;
        }

        user = Singleton<G>.Instance.User.St;
        List<UserFriendStructure> requests = user.GetAllFriendRequestsFromUser();
        Logger.Log("requests.Count");
        Logger.Log(requests.Count);
        // Checking the count before the Id ensures requests[0] exists.
        if (requests.Count != 1) {
            throw new Exception("フレンド申請後");
        }
        if (requests[0].Id != friendid) {
            throw new Exception("フレンド申請できていない");
        }
        //--------- フレンド申請取り消し処理

        RemoveFriendRequest removefriend = new RemoveFriendRequest();
        removefriend.St.Type = "from_user";
        removefriend.St.RequestUserId = friendid;
        // The shared flag is reset so this wait does not pass on the earlier request's success.
        requestSuccess = false;
        StartCoroutine(removefriend.Process((result) => {
            if (result) {
                requestSuccess = true;
            }
        }));
        while (!requestSuccess) {
            yield return null;
        }

        user = Singleton<G>.Instance.User.St;
        requests = user.GetAllFriendRequestsFromUser();
        Logger.Log("requests.Count");
        Logger.Log(requests.Count);
        // A leftover request after removal throws, so IntegrationTest.Pass and the teardown are
        // not reached.
        if (requests.Count != 0) {
            throw new Exception("フレンド申請削除後");
        }

        IntegrationTest.Pass(gameObject);
        // 後片付けをする
        yield return StartCoroutine(InitTestData(testKey, true));
    }


}
