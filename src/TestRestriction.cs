/*
 * Integration test of restriction objects built from RestrictionData. It checks getcard, userlevel
 * and timer against the singleton's current user, with no server request or test data. Each
 * failing case throws, so Pass is reached only when all four checks hold.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Utility;

using Models;
using Models.Util;


public class TestRestriction : drataLorTestBaseBehaviour {
    /// <summary>
	/// 統合テストの実行
	/// </summary>
	public override IEnumerator StartTest() {

        ProcessTestRestriction();

        IntegrationTest.Pass(gameObject);
        yield break;
    }

    public void ProcessTestRestriction() {
        UserStructure user = Singleton<G>.Instance.User.St;

        // 開示条件（カードゲット済み）
        RestrictionData rest = new RestrictionData();
        rest.RestrictionType = "getcard";
        rest.Value = "0001";
        user.CompleteCardIds = new List<string> { "0001" };
        // getcard clears when Value is in CompleteCardIds: "0001" is listed, while "0002" below is
        // not and must stay uncleared.
        RestrictionBase restObj = rest.ToRestrictionObject();
        if ( ! restObj.IsCleared(user)) {
            throw new Exception("getcard restrictionエラー");
        }
        rest.RestrictionType = "getcard";
        rest.Value = "0002";
        user.CompleteCardIds = new List<string> { "0001" };
        restObj = rest.ToRestrictionObject();
        if (restObj.IsCleared(user)) {
            throw new Exception("getcard restrictionエラー");
        }
        // The level equals the required value 10, so this checks the boundary case.
        user.Level = 10;
        rest.RestrictionType = "userlevel";
        rest.Value = "10";
        restObj = rest.ToRestrictionObject();
        if ( ! restObj.IsCleared(user)) {
            throw new Exception("userlevel restrictionエラー");
        }
        // タイマー
        List<TimerSettingStructure> timerSettingList = new List<TimerSettingStructure>();
        TimerSettingStructure timer = new TimerSettingStructure();
        DateTime now = DateTime.Now;
        // The window runs from 12h30m45s before now to the same span after, so now falls inside
        // it.
        TimeSpan span = new TimeSpan(12, 30, 45);
        timer.Id = "test_timer";
        timer.StartDt = UtilTime.CreateFromDt(now - span);
        timer.EndDt = UtilTime.CreateFromDt(now + span);
        // Added through the singleton, which holds the same object as the user read at the start.
        Singleton<G>.Instance.User.St.TimerSettings.Add(timer);
        rest.RestrictionType = "timer";
        rest.Value = "test_timer";
        restObj = rest.ToRestrictionObject();
        if ( ! restObj.IsCleared(user)) {
            throw new Exception("timer restrictionエラー");
        }

    }
}
