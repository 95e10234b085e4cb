/*
 * Integration test whose StartTest ends at once, reporting neither pass nor fail.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Utility;

using Models;

public class TestQuestValidate : drataLorTestBaseBehaviour {
    /// <summary>
	/// 統合テストの実行
	/// </summary>
	public override IEnumerator StartTest() {
        yield break;
	}
}
