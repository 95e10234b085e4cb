/*
 * Pairs a data structure (St) with a server helper of type V, created per instance, and routes
 * every response through one of three callbacks. Each request method may queue a callback in
 * CallBackList, then returns the IEnumerator from Server. The response callback maps any server
 * error onto St.Error, assigns the JSON where there is one, runs every queued callback once and
 * clears the list. The versioned load sends the locally saved per-part data versions as headers.
 * After a clean download it compares those versions with the ones in the new data and saves the
 * JSON and the newer version to PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models {

	/// <summary>
	/// ServerAccessが可能なModels
	/// </summary>
	public abstract class ModelsBaseWithServer<T,V> : ModelsBase<T> where T : BaseStructure, new() where V : Utility.Server.DratalorServerBase, new() {

		/// <summary>
		/// サーバーサポートの仕組み
		/// </summary>
		public V Server;

		/// <summary>
		/// コールバックリスト
		/// </summary>
		public List<Action> CallBackList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ModelsBaseWithServer() {
			this.Server = new V();
			// The list is shared by every request method: callbacks pile up until the next
			// response callback runs and clears them, so one response can fire callbacks queued by
			// earlier calls.
			this.CallBackList = new List<Action>();
		}

		/// <summary>
		/// コールバックを登録します
		/// </summary>
		/// <param name="func">Func.</param>
		public void SetCallBackHandler(Action func) {
			// Duplicates are kept, so registering the same action twice makes it run twice on the
			// next response.
			this.CallBackList.Add(func);
		}

		/// <summary>
		/// GETでサーバーからデータを取得します
		/// </summary>
		/// <returns>The json.</returns>
		public IEnumerator GetJson() {
			// Queues nothing itself, but callbacks queued earlier still run when this response
			// arrives.
			return this.Server.GetJson(this.GetStringCallback);
		}

		/// <summary>
		/// GETでサーバーからデータを取得します
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="callback">Callback.</param>
		public IEnumerator GetJson(Action callback) {
			this.SetCallBackHandler(callback);
			return this.Server.GetJson(this.GetStringCallback);
		}

		/// <summary>
		/// APIで直接データを取得します
		/// </summary>
		/// <returns>The data.</returns>
		/// <param name="callback">Callback.</param>
		public IEnumerator GetData(Action callback) {
			this.SetCallBackHandler(callback);
			// GetVoidCallback only maps server errors, so this path never calls AssignJson.
			return this.Server.GetData(this.GetVoidCallback);
		}

		/// <summary>
		/// PUTでサーバーにデータを送信します
		/// </summary>
		/// <returns>The json.</returns>
		public IEnumerator PutJson() {
			// The request body is serialized by ToJsonString when this method is called, not when
			// the coroutine later runs.
			return this.Server.PutJson(this.GetStringCallback, this.ToJsonString());
		}

		/// <summary>
		/// PUTでサーバーにデータを送信します
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="callback">Callback.</param>
		public IEnumerator PutJson(Action callback) {
			this.SetCallBackHandler(callback);
			return this.Server.PutJson(this.GetStringCallback, this.ToJsonString());
		}

		/// <summary>
		/// コールバック
		/// </summary>
		/// <param name="json">Json.</param>
		protected virtual void GetStringCallback(string json) {
			// The server error is mapped first, so St.Error can be set even when a JSON body also
			// arrives.
			this.assignServerError();
			// A null or empty body skips assignment without recording an error. A body that
			// AssignJson rejects records a JSON assignment error.
			if (!String.IsNullOrEmpty(json) && !this.AssignJson(json)) {
				this.assignJsonAssignError();
			}
			if(this.CallBackList.Count > 0) {
				foreach(Action func in this.CallBackList) {
					func();
				}
			}
			// Clearing after the loop makes each queued callback run once per response.
			this.CallBackList.Clear();
		}

		/// <summary>
		/// コールバック
		/// </summary>
		protected virtual void GetVoidCallback() {
			this.assignServerError();
			if(this.CallBackList.Count > 0) {
				foreach(Action func in this.CallBackList) {
					func();
				}
			}
			this.CallBackList.Clear();
		}
		
		/// <summary>
		/// サーバーエラーの値を取得し、モデルのエラーとして設定する
		/// </summary>
		protected void assignServerError() {
			// サーバーエラーの取得
			if(string.IsNullOrEmpty(this.Server.GetServerErrorStr())) {
				return;
			}
			// Replaces any earlier error object. ErrorCode -1 marks errors taken from the server
			// string.
			this.St.Error = new ErrorLogStructure();
			this.St.Error.ErrorCode = -1;
			this.St.Error.Message = this.Server.GetServerErrorStr();
			// ログインエラー
			if(this.St.Error.Message.StartsWith("[login error]")) {
				this.St.Error.Message = "ユーザーの認証に失敗しました。";
			// can't connect to host
			}else if(this.St.Error.Message.StartsWith("couldn't connect to host")) {
				this.St.Error.Message = "実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0002]";
			// could not resolve host
			}else if(this.St.Error.Message.StartsWith("Could not resolve host")) {
				this.St.Error.Message = "実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0003]";
			// Internet connection appears to be offline
			}else if(this.St.Error.Message.StartsWith("The Internet connection appears to be offline.")) {
				this.St.Error.Message = "実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0004]";
			// HttpWebRequest timeout
			}else if(this.St.Error.Message.StartsWith("request_not_completed")) {
				this.St.Error.Message = "実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0005]";
			}else if(!string.IsNullOrEmpty(this.Server.www.error)){
				this.St.Error.Message = "実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0006]";
			}
		}

		/// <summary>
		/// Resets the server error.
		/// </summary>
		public void ResetServerError() {
			// assignServerError only sets the error and never clears it, so a stale error outlives
			// later successful responses until this is called.
			this.St.Error = null;
		}

		/// <summary>
		/// バージョン管理下のJSONを読み込む
		/// </summary>
		/// <returns>The versioned json.</returns>
		/// <param name="callback"></param>
		/// <param name="retryCount"></param>
		public IEnumerator GetVersionedJson(Action callback, int retryCount, string staticUrl) {
			// The callback is queued first. The headers then report each locally saved data
			// version (0 if never saved) and the previous app version (empty if absent), and
			// ProcessJsonCache later compares against those same stored values.
			this.SetCallBackHandler(callback);
			// オンラインビルドの必要バージョンを設定する
			// 分割ファイルそれぞれに対応する、ローカルのバージョンを設定する。
			this.Server.AddExtraHeader("X-DataVersion", this.GetVersion().ToString());
			this.Server.AddExtraHeader("X-FirstDataVersion", this.GetVersionFirst().ToString());
			this.Server.AddExtraHeader("X-SecondDataVersion", this.GetVersionSecond().ToString());
			this.Server.AddExtraHeader("X-ThirdDataVersion", this.GetVersionThird().ToString());
			this.Server.AddExtraHeader("X-BeforeAppVersion", this.GetBeforeAppVersoin().ToString());

			Logger.Log("X-DataVersion : " + this.GetVersion().ToString());
			Logger.Log("X-FirstDataVersion : " + this.GetVersionFirst().ToString());
			Logger.Log("X-SecondDataVersion : " + this.GetVersionSecond().ToString());
			Logger.Log("X-ThirdDataVersion : " + this.GetVersionThird().ToString());
			Logger.Log("X-BeforeAppVersion : " + this.GetBeforeAppVersoin().ToString());

			// 静的ファイルを利用するスイッチ
			if(Urls.IS_STATIC_JSON_DOWNLOAD || retryCount > Constants.MAX_JSON_DATA_RETRY_COUNT) {
				// The static URL is used when the switch is on or when retryCount is strictly
				// greater than MAX_JSON_DATA_RETRY_COUNT; a count equal to the limit still uses
				// the all-data endpoint.
				this.Server.SetUrl(staticUrl);
				return this.Server.GetJson(this.GetVersionedJsonCallback);
			}else{
				// AllDataからダウンロードした場合はバージョンを更新する
				return this.Server.GetAllDataJson(this.GetVersionedJsonCallback);
			}
		}

		/// <summary>
		/// Gets the versioned json callback.
		/// </summary>
		/// <param name="json">Json.</param>
		protected virtual void GetVersionedJsonCallback(string json) {
			// Mirrors GetStringCallback, but a clean download also goes through the version cache
			// check.
			this.assignServerError();
			if (!String.IsNullOrEmpty(json)) {
				if(!this.AssignJson(json)) {
					this.assignJsonAssignError();
				}
				// サーバからのダウンロードでエラーがない場合はJSONをキャッシュする
				if(this.St.Error == null) {
					// Reached only when neither the server nor AssignJson produced an error, so a
					// bad download is never cached.
					bool check_version = this.ProcessJsonCache(json);
					if (!check_version) {
						// ErrorCode -2 means the data carried no Id, so its version could not be
						// checked. The message tells the caller to load from the local cache
						// instead.
						this.St.Error = new ErrorLogStructure();
						this.St.Error.ErrorCode = -2;
						this.St.Error.Message = "Should Load Data From Local Cache";
					}
				}
			}
			if(this.CallBackList.Count > 0) {
				foreach(Action func in this.CallBackList) {
					func();
				}
			}
			this.CallBackList.Clear();
		}

		/// <summary>
		/// Processes the json cache.
		/// </summary>
		/// <param name="json">Json.</param>
		/// <returns>新バージョンのチェックができた場合true、できない場合false</returns>
		public bool ProcessJsonCache(string json) {
			// Both versions start at 0. An empty data_type selects the base version key in
			// ProcessSaveJson.
			int new_version = 0;
			int old_version = 0;
			string data_type = string.Empty;
			// The Key substrings are tested in order: Constants, then First, Second and Third. A
			// key that matches none leaves both versions at 0, so nothing is saved, yet the method
			// still returns true when Id is set.
			if(!string.IsNullOrEmpty(this.St.Key())) {
				if(this.St.Key().IndexOf("Constants") > -1) {
					new_version = this.St.__Version;
					old_version = this.GetVersion();
				}else if(this.St.Key().IndexOf("First") > -1) {
					new_version = this.St.__VersionFirst;
					data_type = "first";
					old_version = this.GetVersionFirst();
				}else if(this.St.Key().IndexOf("Second") > -1) {
					new_version = this.St.__VersionSecond;
					data_type = "second";
					old_version = this.GetVersionSecond();
				}else if(this.St.Key().IndexOf("Third") > -1) {
					new_version = this.St.__VersionThird;
					data_type = "third";
					old_version = this.GetVersionThird();
				}
			}
			//更新区間外、新バージョンのチェックができない場合return false
			if(string.IsNullOrEmpty(this.St.Id)) {
				// false tells GetVersionedJsonCallback to record the -2 error.
				return false;
			}

			// Only a strictly newer download is saved. For example, a stored First version of 5
			// and a downloaded __VersionFirst of 6 saves the JSON and stores 6, while 6 against 6
			// saves nothing.
			if(old_version < new_version) {
				// ダウンロードしたJsonを後処理
				this.PostDownloadProcess(ref json);
				// PostDownloadProcess receives json by ref, so an override can rewrite the text
				// before it is saved.
				this.ProcessSaveJson(json, data_type);
			}
			return true;
		}

		/// <summary>
		/// Processes the save json.
		/// </summary>
		/// <param name="json">Json.</param>
		/// <param name="dataType">Data type.</param>
		public void ProcessSaveJson(string json, string dataType) {
			// The JSON is written before the version, and the version key is chosen by dataType.
			// An unrecognized dataType saves the JSON but no version.
			this.SaveJsonToLocal(json);
			if(dataType == string.Empty) {
				this.SaveVersoin(this.St.__Version);
			}else if(dataType == "first") {
				this.SaveVersoinFirst(this.St.__VersionFirst);
			}else if(dataType == "second") {
				this.SaveVersoinSecond(this.St.__VersionSecond);
			}else if(dataType == "third") {
				this.SaveVersoinThird(this.St.__VersionThird);
			}
		}

		/// <summary>
		/// Gets the local json.
		/// </summary>
		/// <returns>The local json.</returns>
		/// <param name="callback"></param>
		public virtual IEnumerator GetLocalJson(Action callback) {
			// Both a missing and an unparsable local cache set ErrorCode -3. The callback runs
			// synchronously before the coroutine's single yield.
			string json = this.GetJsonFromLocal();
			if(string.IsNullOrEmpty(json)) {
				this.St.Error = new ErrorLogStructure();
				this.St.Error.ErrorCode = -3;
				this.St.Error.Message = "最新のデータをダウンロードします。";
			}else if(!this.AssignJson(json)) {
				this.St.Error = new ErrorLogStructure();
				this.St.Error.ErrorCode = -3;
				this.St.Error.Message = "最新のデータをダウンロードします。";
			}
			if(callback != null) {
				callback();
			}
			// Only clears the local parameter; the caller's delegate is not affected.
			callback = null;
			yield return null;
		}

		/// <summary>
		/// サーバーバージョンを保存する
		/// </summary>
		/// <param name="version">Version.</param>
		public void SaveVersoin(int version) {
			// PlayerPrefs.Save writes to storage at once, so the stored version survives an abrupt
			// exit.
			PlayerPrefs.SetInt("server_data_version", version);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// サーバーバージョンfirstを保存する
		/// </summary>
		/// <param name="version">Version.</param>
		public void SaveVersoinFirst(int version) {
			PlayerPrefs.SetInt("server_data_version_first", version);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// サーバーバージョンsecondを保存する
		/// </summary>
		/// <param name="version">Version.</param>
		public void SaveVersoinSecond(int version) {
			PlayerPrefs.SetInt("server_data_version_second", version);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// サーバーバージョンthirdを保存する
		/// </summary>
		/// <param name="version">Version.</param>
		public void SaveVersoinThird(int version) {
			PlayerPrefs.SetInt("server_data_version_third", version);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// 保存されたサーバーバージョンを返す
		/// </summary>
		public int GetVersion() {
			// Defaults to 0 when never saved, so any positive server version counts as newer.
			return PlayerPrefs.GetInt("server_data_version", 0);
		}

		/// <summary>
		/// 保存されたサーバーバージョンfirstを返す
		/// </summary>
		public int GetVersionFirst() {
			return PlayerPrefs.GetInt("server_data_version_first", 0);
		}

		/// <summary>
		/// 保存されたサーバーバージョンsecondを返す
		/// </summary>
		public int GetVersionSecond() {
			return PlayerPrefs.GetInt("server_data_version_second", 0);
		}

		/// <summary>
		/// 保存されたサーバーバージョンthirdを返す
		/// </summary>
		public int GetVersionThird() {
			return PlayerPrefs.GetInt("server_data_version_third", 0);
		}

		/// <summary>
		/// 保存された前回のアプリバージョンを返す
		/// </summary>
		/// <returns>The before app versoin.</returns>
		public string GetBeforeAppVersoin() {
			// Empty when no previous app version was stored; it is sent as the X-BeforeAppVersion
			// header.
			return PlayerPrefs.GetString("before_app_version", string.Empty);
		}

		/// <summary>
		/// サーバーバージョンをゼロにリセットします
		/// </summary>
		public void ResetVersion() {
			// After deletion GetVersion returns 0, so the next versioned download is saved
			// whenever its version is positive.
			PlayerPrefs.DeleteKey("server_data_version");
			PlayerPrefs.Save();
		}

		/// <summary>
		/// サーバーバージョンをゼロにリセットします
		/// </summary>
		public void ResetVersionFirst() {
			PlayerPrefs.DeleteKey("server_data_version_first");
			PlayerPrefs.Save();
		}

		/// <summary>
		/// サーバーバージョンをゼロにリセットします
		/// </summary>
		public void ResetVersionSecond() {
			PlayerPrefs.DeleteKey("server_data_version_second");
			PlayerPrefs.Save();
		}

		/// <summary>
		/// サーバーバージョンをゼロにリセットします
		/// </summary>
		public void ResetVersionThird() {
			PlayerPrefs.DeleteKey("server_data_version_third");
			PlayerPrefs.Save();
		}

		/// <summary>
		/// 保存された前回のアプリバージョンを削除する
		/// </summary>
		public void ResetBeforeAppVersoin() {
			PlayerPrefs.DeleteKey("before_app_version");
			PlayerPrefs.Save();
		}

		/// <summary>
		/// ダウンロードした後に行われる後処理
		/// </summary>
		/// <param name="json"></param>
		public virtual void PostDownloadProcess(ref string json){}
	}
}
