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

		// The wait below ends only on a true result. A false result leaves it yielding every
		// frame.
		bool endRequest = false;

		Models.GetTestData getTestData = new Models.GetTestData();
		getTestData.St.TestKey = testKey;
		getTestData.St.TearDown = tearDown;
		StartCoroutine(getTestData.Process((result) => {
			if (result) {
				endRequest = true;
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
