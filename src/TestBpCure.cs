using UnityEngine;

/// <summary>
/// 統合テスト BP回復の判定
/// </summary>
public class TestBpCure : drataLorTestBaseBehaviour {
    /// <summary>
	/// 統合テストの実行
	/// </summary>
	public override System.Collections.IEnumerator StartTest() {
        //-- テストデータの初期化
        string testKey = "test_raid_01";
		// Loads and then tears down the data for this key; nothing is checked in between.
		yield return StartCoroutine(InitTestData(testKey));
		//-- テスト用データの後片付け
		yield return StartCoroutine(InitTestData(testKey, true));

	}

}
