/*
 * Shared base for server requests: it builds form fields and the request headers that identify the
 * device and user, and judges whether a finished WWW succeeded. Headers are assembled in a fixed
 * order, so a later source overrides an earlier one under the same key. Subclasses set errorStr to
 * make a request count as failed even when WWW reports no error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;

namespace Utility.Server
{
	public abstract class WWWBase
	{
		protected const string SUCCESS = "1";
		protected const string FAIL = "0";

		public WWWBase ()
		{
			extraHeaders = new Dictionary<string, string>();
		}
		
		protected Dictionary<string, string> extraHeaders{ get; set; }

		/// <summary>
		/// Addheader.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="val">Value.</param>
		public void AddExtraHeader(string key, string val)
		{
			// The first value stored for a key wins; adding the same key again is ignored until
			// ClearHeaders runs.
			if (!extraHeaders.ContainsKey(key))
			{
				extraHeaders.Add(key, val);
			}
		}
		
		/// <summary>
        /// Clears the extra headers.
		/// </summary>
		public void ClearHeaders(){ extraHeaders.Clear(); }

		/// <summary>
		/// Generates the www form.
		/// </summary>
		/// <returns>The www form.</returns>
		/// <param name="dataList">Data list.</param>
		protected WWWForm GenerateWWWForm(params Dictionary<string, object>[] dataList)
		{
            var form = new WWWForm();
            if (dataList == null) return form;

            // Each dictionary's pairs are added in order, with every value converted to text
            // through ToString.
            foreach (var pair in dataList)
            {
                foreach (var item in pair)
                {
                    form.AddField(item.Key, item.Value.ToString());
                }
            }
            return form;
		}
		
		/// <summary>
		/// Generates the headers.
		/// </summary>
		/// <returns>The headers.</returns>
		protected Hashtable GenerateHeaders(Dictionary<string, object> addHeaders = null)
		{
            var headerTable = new Hashtable();
			// Order matters: identity headers come first, then the fixed device and version
			// headers, system info, the per-call addHeaders and finally extraHeaders, and each
			// later step replaces any earlier entry with the same name.
			var indentifyInfo = GenerateUserIndentifyData();
			foreach (var item in indentifyInfo)
			{
				headerTable[item.Key] = item.Value;
			}
            headerTable["X-App-Device-Type"] = "android";
            headerTable["X-App-Version"] = Constants.LATEST_VERSION;

            var sysInfo = SystemInfoGenerator.GetSysInfo();
			foreach (var kvp in sysInfo)
			{
				string key = kvp.Key;
				// Dots are swapped for hyphens, so a system info key such as os.version becomes
				// the header X-App-Device-Information-os-version.
				if (key.IndexOf('.') != -1)
				{
					key = key.Replace('.', '-');
				}
                headerTable["X-App-Device-Information-" + key] = kvp.Value;
			}
			if (addHeaders != null)
			{
				foreach (var item in addHeaders)
				{
					headerTable[item.Key] = item.Value;
				}
			}
			if (extraHeaders != null)
			{
				foreach (var key in extraHeaders.Keys)
				{
					headerTable[key] = extraHeaders[key];
				}
			}
			
            return headerTable;
		}

		/// <summary>
		/// errorString
		/// </summary>
		/// <value>The error string.</value>
		protected string errorStr
		{
			get;
			set;
		}
		
		/// <summary>
		/// Determines whether www exe is success.
		/// </summary>
		/// <returns><c>true</c> if this instance is WWW success the specified www; otherwise, <c>false</c>.</returns>
		/// <param name="www">Www.</param>
		protected bool IsWWWSuccess(WWW www)
		{
			if (!www.isDone)
			{
				return false;
			}
			// A request fails if WWW reported an error or if errorStr was set, for example to
			// timeout by a caller's own wait loop.
			if (string.IsNullOrEmpty(errorStr) && string.IsNullOrEmpty(www.error))
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Determines whether www exe is error.
		/// </summary>
		/// <returns><c>true</c> if this instance is WWW error the specified www; otherwise, <c>false</c>.</returns>
		/// <param name="www">Www.</param>
		protected bool IsWWWError(WWW www)
		{
			return !IsWWWSuccess(www);
		}

        protected Coroutine checkWWWResponceTimeout(WWW www, float timeout = 60.0f)
        {
            return G.Instance.StartCoroutine(_checkWWWResponceTimeout(www, timeout));
        }

        /// <summary>
        /// Ends either when the request is done or once more than timeout seconds of Time.time have
        /// passed, and reports neither outcome, so callers must check isDone afterwards.
        /// </summary>
        protected IEnumerator _checkWWWResponceTimeout(WWW www, float timeout)
        {
            var currentTime = Time.time;
            while (!www.isDone)
            {
                var checkTime = Time.time - currentTime;
                if (checkTime > timeout)
                {
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Server User identify constructor
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GenerateUserIndentifyData()
        {
            var headers = new Dictionary<string, object>();
            var timestamp = GenerateTimeStamp();
            // The uiid is the id kept in PlayerPrefs, while X-App-Uiid2 is the current raw device
            // identifier, so the two differ if the device identifier has changed since it was
            // first stored.
            var uiid = GetUserId();
            headers.Add("X-App-Uiid", uiid);
			headers.Add("X-App-Uiid2", IdentifyUser.GetNewerDeviceUniqueId());
            headers.Add("X-App-Timestamp", timestamp);
            // The hash ties the uiid to this timestamp, so both headers must come from the same
            // call.
            headers.Add("X-App-Uiid-Hash",
                GenerateUiidHash(uiid, timestamp));
            // The debug user header is sent only when the constant is non-empty.
            if (string.IsNullOrEmpty(Constants.DEBUG_USER_ID) == false)
            {
                headers.Add("X-App-Debug-User-Id", Constants.DEBUG_USER_ID);
            }
            return headers;
        }

        //
        //	Server Authentication Sequence
        //
        private static string GenerateUiidHash(string uiid, string timestamp)
        {
            var enc = new Encryption(uiid, timestamp, "YOUR_HASH_KEY");
            return enc.compute();
        }

        public static string GetUserId()
        {
            return IdentifyUser.GetUserId();
        }

        public static string GenerateTimeStamp()
        {
            var tim = new Timestamp();
            return tim.GenerateNewTimeStamp();
        }
	}
}
