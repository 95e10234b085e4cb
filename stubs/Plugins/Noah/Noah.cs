// Stand-in for the Noah reward-ad SDK (namespace NoahUnity). There is no ad server here: requests
// that need it answer the game's handler (the object implementing NoahHandlerInterface), one frame
// later as the native side does, with a JSON result saying it was not reached; no reward is ever
// owed and no offer is open.
using System;
using System.Collections;
using LitJson;
using UnityEngine;

namespace NoahUnity
{
	public interface NoahHandlerInterface
	{
		void On15minutes();
		void OnCommit(string arg);
		void OnConnect(string arg);
		void OnDelete(string arg);
		void OnGetPoint(string arg);
		void OnGUID(string arg);
		void OnPurchased(string arg);
		void OnUsedPoint(string arg);
		void OnBannerView(string arg);
		void OnReview(string arg);
		void OnRewardView(string arg);
		void OnOffer(string arg);
		void OnShop(string arg);
	}

	public class Noah
	{
		public enum ResultState
		{
			NOAH_OK, NOAH_DIRTY, NOAH_RETRY, NOAH_INTERNALERR, NOAH_UNKNOWNERR, NOAH_BAD_PARAM,
			NOAH_REQUEST_ERROR, NOAH_SERVER_ERROR, NOAH_ALREADY_ENDED_OPE
		}
		public enum RewardEffect { NOAH_EFFECT_RESTRICTIONS }
		public enum BannerEffect { NOAH_BANNER_DESIGN3 }
		public enum BannerSize { NOAH_SIZE_FlexSize }
		public enum Orientation { NOAH_ORIENTATION_LANDSCAPE, PORTRAIT }

		static Noah instance;
		public static Noah Instance { get { return instance ?? (instance = new Noah()); } }

		public static ResultState ConvertResultState(int result)
		{
			return Enum.IsDefined(typeof(ResultState), result) ? (ResultState)result : ResultState.NOAH_UNKNOWNERR;
		}

		/// <summary>The token the ad server hands out on connecting; it is never reached here.</summary>
		public string GetCheckToken() { return string.Empty; }

		public void SetDebugMode(bool debug) { Log("debug mode " + debug); }

		public void Connect(string consumerKey, string secretKey, string actionId)
		{
			Log("connect " + actionId + ": no ad server");
			Answer(h => h.OnConnect, ResultState.NOAH_SERVER_ERROR);
		}

		/// <summary>Registering the user needs a connection, which never succeeds here.</summary>
		public void SetGUID(string id)
		{
			Answer(h => h.OnGUID, ResultState.NOAH_INTERNALERR);
		}

		public void SetRewardEffect(RewardEffect effect) { }

		/// <summary>No ad was ever completed here, so nothing is owed.</summary>
		public int GetRewardNum() { return 0; }

		/// <summary>The reward screen closes at once: there is nothing to hand out.</summary>
		public void ShowRewardView(int type, float size)
		{
			Answer(h => h.OnRewardView, ResultState.NOAH_OK);
		}

		public void SetBannerEffect(BannerEffect effect) { }

		public void ShowBannerView(BannerSize size, float x, float y)
		{
			Log("banner at " + x + "," + y + ": none to show");
			Answer(h => h.OnBannerView, ResultState.NOAH_SERVER_ERROR);
		}

		public void CloseBanner() { Log("close banner"); }
		public void Suspend() { Log("suspend"); }
		public void Resume() { Log("resume"); }
		public void Close() { Log("close"); }

		/// <summary>No offer wall is open.</summary>
		public bool GetOfferFlag() { return false; }

		public void Offer(string userId, Orientation orientation)
		{
			Answer(h => h.OnOffer, ResultState.NOAH_SERVER_ERROR);
		}

		/// <summary>The review page would be the store's; it is logged and closed.</summary>
		public void Review()
		{
			Log("review");
			Answer(h => h.OnReview, ResultState.NOAH_OK);
		}

		static void Log(string message)
		{
			Debug.Log("Noah: " + message);
		}

		/// <summary>Sends {"result": state} to the handler's callback on the next frame.</summary>
		static void Answer(Func<NoahHandlerInterface, Action<string>> callback, ResultState state)
		{
			string json = JsonMapper.ToJson(new Hashtable { { "result", (int)state } });
			PluginCallbacks.Post(() =>
			{
				foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
				{
					NoahHandlerInterface handler = o as NoahHandlerInterface;
					if (handler != null) callback(handler)(json);
				}
			});
		}
	}

	/// <summary>The JSON reader shipped with the SDK: objects as Hashtable, arrays as ArrayList, numbers as double.</summary>
	public static class NewJSON
	{
		public static object JsonDecode(string json)
		{
			try
			{
				return Convert(JsonMapper.ToObject(json));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Convert(JsonData data)
		{
			if (data == null) return null;
			if (data.IsObject)
			{
				Hashtable table = new Hashtable();
				foreach (string key in data.Keys) table[key] = Convert(data[key]);
				return table;
			}
			if (data.IsArray)
			{
				ArrayList list = new ArrayList();
				for (int i = 0; i < data.Count; i++) list.Add(Convert(data[i]));
				return list;
			}
			if (data.IsString) return (string)data;
			if (data.IsBoolean) return (bool)data;
			if (data.IsInt) return (double)(int)data;
			if (data.IsLong) return (double)(long)data;
			return (double)data;
		}
	}

	/// <summary>The screen density helper shipped with the SDK.</summary>
	public static class DisplayMetricsAndroid
	{
		public static float XDPI { get { return Screen.dpi; } }
		public static float YDPI { get { return Screen.dpi; } }
	}
}
