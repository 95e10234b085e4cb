/*
 * Sends requests to one Url through Unity's WWW and hands the response text, or null on failure,
 * to caller callbacks. PutData and GetJson post a body with headers carrying a UTC time string and
 * a value computed from body and time. Only PutData also checks response hash headers before
 * passing the text on. All methods share the www and errorStr fields, and GetServerErrorStr
 * reports whichever request last set them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using UnityEngine;

namespace Utility.Server {
	public class DratalorServerBase : WWWBase, ISendToServer, IGetFromServer {
		public string Url;
		public WWW www;
		public float TimeoutSecs = 10.0f;

		public DratalorServerBase() {
			Init();
		}

		/// <summary>
		/// Unlike the parameterless constructor, this one does not call Init.
		/// </summary>
		public DratalorServerBase(string url) {
			Url = url;
		}

		public void SetUrl(string url) {
			this.Url = url;
		}

		protected virtual void Init() {}

		public IEnumerator PutJson(Action<string> callback, string json) {
			Dictionary<string, object> dict = new Dictionary<string, object> {{"json_data", json}};
			return PutJson(callback, dict);
		}

		public IEnumerator PutData(Action<string> callback, byte[] data)
		{
			this.errorStr = null;
			Logger.Log(this.Url);

			DateTime utcDateTime = DateTime.UtcNow;
			// Gives 21 digits, from year down to ten-millionths of a second, so the same string is
			// sent and hashed.
			string utcTime = utcDateTime.ToString("yyyyMMddHHmmssfffffff");
			string utcNumber = UtilityServerHelper.Get(data, utcTime);
			Dictionary<string, object> additionalHeader = new Dictionary<string, object>();
			additionalHeader.Add("X-App-Utc-Time", utcTime);
			additionalHeader.Add("X-App-Utc-Number", utcNumber);

			// The using block disposes the WWW, after which the field is nulled and the headers
			// from GenerateHeaders are cleared.
			using (this.www = new WWW(this.Url, data, this.GenerateHeaders(additionalHeader)))
			{
				yield return this.www;

				if (IsWWWSuccess(this.www))
				{
					// A reply that completed but fails the hash check still reaches the callback
					// as null, without setting errorStr.
					if (ValidateResponse()) {
						if (callback != null) {
							callback(www.text);
						}
					} else {
						if (callback != null) {
							callback(null);
						}
					}
				}
				else
				{
					this.errorStr = "request_not_completed";
					if (callback != null) {
						callback(null);
					}
				}
			}

			this.www = null;
			this.ClearHeaders();

			// Adds one more frame before the coroutine ends.
			yield return null;
		}

		public IEnumerator PutJson(Action<string> callback, Dictionary<string, object> dict)
		{
			WWWForm form = this.GenerateWWWForm(new Dictionary<string, object>[] { dict });
			return PutData(callback, form.data);
		}

		/// <summary>
		/// Posts an empty JSON object as json_data with the time headers, and skips the response
		/// hash check.
		/// </summary>
		public virtual IEnumerator GetJson(params Action<string>[] callbackList)
		{
			this.errorStr = null;
			Logger.Log(this.Url);

			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("json_data", "{}");

			WWWForm form = this.GenerateWWWForm(new Dictionary<string, object>[] { dict });
			byte[] postData = form.data;

			DateTime utcDateTime = DateTime.UtcNow;
			string utcTime = utcDateTime.ToString("yyyyMMddHHmmssfffffff");
			string utcNumber = UtilityServerHelper.Get(postData, utcTime);
			Dictionary<string, object> additionalHeader = new Dictionary<string, object>();
			additionalHeader.Add("X-App-Utc-Time", utcTime);
			additionalHeader.Add("X-App-Utc-Number", utcNumber);

			using (this.www = new WWW(this.Url, form.data, this.GenerateHeaders(additionalHeader)))
			{
				yield return this.www;

				if (IsWWWSuccess(this.www))
				{
					// Callbacks run in order and are not null-checked here.
					foreach (Action<string> callback in callbackList) {
						callback(www.text);
					}
				}
				else
				{
					this.errorStr = "request_not_completed";
					foreach (Action<string> callback in callbackList) {
						callback(null);
					}
				}
			}

			this.ClearHeaders();
			this.www = null;
		}

		/// <summary>
		/// Plain GET without the custom headers or any body.
		/// </summary>
		public virtual IEnumerator GetAllDataJson(params Action<string>[] callbackList)
		{
			this.errorStr = null;
			Logger.Log(this.Url);

			using (this.www = new WWW(this.Url))
			{
				yield return this.www;

				if (IsWWWSuccess(this.www))
				{
					foreach (Action<string> callback in callbackList) {
						callback(www.text);
					}
				}
				else
				{
					this.errorStr = "request_not_completed";
					foreach (Action<string> callback in callbackList) {
						callback(null);
					}
				}
			}

			this.ClearHeaders();
			this.www = null;
		}

		public IEnumerator GetData(params Action[] callbackList)
		{
			this.errorStr = null;
			Logger.Log(this.Url);

			using(this.www = new WWW(this.Url))
			{
				yield return this.www;

				foreach (Action callback in callbackList) {
					callback();
				}
			}

			this.ClearHeaders();
			this.www = null;
		}

		public String GetServerErrorStr() {
			if (!String.IsNullOrEmpty(this.errorStr))
				return this.errorStr;
			
			// Once a request has finished www is null, so only errorStr can be returned then.
			return www != null ? www.error : null;
		}

		bool ValidateResponse()
		{
			try
			{
				// A missing header throws and is caught below as a failed validation.
				string receivedHashValue = www.responseHeaders["X-HASH_VALUE"];
				string totalTimestamp = www.responseHeaders["X-TIMESTAMP"];
				Encryption enc = new Encryption(null, totalTimestamp, "HASH_KEY_PLACEHOLDER");
				bool resultEncryption = enc.compareDigest(receivedHashValue);
				if (resultEncryption == false) return false;
			}
			catch
			{
				Logger.LogWarning("error on process PutJsonValidate");
				return false;
			}

			return true;
		}
	}
}
