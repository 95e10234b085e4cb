using System.Collections;
using System.Collections.Generic;

/// <summary>
/// テストの基本コード
/// </summary>
public class drataLorTestBaseBehaviour : C.drataLorBehaviour {
    /// <summary>
	/// inBlueテスト用のパラメータ
	/// </summary>
	public Dictionary<string, string> testParams { get; set; }

    /// <summary>
	/// MasterDataの読み込みが終わった後に一回だけ呼ばれます.
	/// </summary>
	public override void AfterInit() {
		// inBlueテスト用データの初期化
		testParams = new Dictionary<string, string>();

		// 実行
        StartCoroutine(StartTest());
	}

    /// <summary>
	/// テストデータを初期化する
	/// </summary>
	public IEnumerator InitTestData(string testKey, bool tearDown = false) {

		// The wait below ends on any result. A false result reports the test as failed.
		bool endRequest = false;

		Models.GetTestData getTestData = new Models.GetTestData();
		getTestData.St.TestKey = testKey;
		getTestData.St.TearDown = tearDown;
		StartCoroutine(getTestData.Process((result) => {
			endRequest = true;
			if (!result) {
				IntegrationTest.Fail(gameObject);
			}
			if (result) {
				if (getTestData.St.TestUser != null) {
					// The global user is replaced only when the response carries a test user.
					// testParams always takes the response value.
					Utility.Singleton<Utility.G>.Instance.User.St = getTestData.St.TestUser;
				}
				testParams = getTestData.St.TestParams;
			}
		}));
		while (!endRequest) {
			yield return null;
		}
	}

    /// <summary>
	/// 統合テストの実行
	/// </summary>
	public virtual IEnumerator StartTest() {
		// The default test passes at once. Subclasses override this method.
		IntegrationTest.Pass(gameObject);
		yield break;
	}
}
