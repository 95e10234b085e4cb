using System;
using System.Collections.Generic;
using Models;

/// <summary>
/// The app's own settings. The debug options and the server's answer to GetUrl overwrite the
/// switches and limits when the game starts.
/// </summary>
public static class Constants
{
	/// <summary>
	/// Sent as X-App-Version and compared with the latest version the server names.
	/// </summary>
	public const string LATEST_VERSION = "1.0.0";

	// Name, store page and support addresses of this build; empty where none is set.
	public static string APPLICATION_NAME = string.Empty;
	public static string APP_DOWNLOAD_URL = string.Empty;
	public static string SupportEmailAddress = string.Empty;
	public static string InquiryMailAddress = string.Empty;
	public static string InquiryMailSubject = "[お問い合わせ]" + APPLICATION_NAME;
	public static string RefundInformationUrl = string.Empty;

	/// <summary>
	/// When the service ends and when the refund period after it ends; MaxValue means not set.
	/// </summary>
	public static DateTime GAME_FINISH_TIME = DateTime.MaxValue;
	public static DateTime REFUND_FINISH_TIME = DateTime.MaxValue;

	public static bool SKIP_TUTORIAL = false;
	public static bool USE_LOCAL_AB = false;
	public static bool USE_LOCAL_DOWNLOAD_FILE = false;
	public static bool VIEW_LOADED_AB = false;
	public static bool END_INIT_OPTIONS = false;
	public static string DEBUG_USER_ID = string.Empty;
	/// <summary>
	/// Seconds an asset bundle download may take.
	/// </summary>
	public static double TIME_OUT_COUNT = 10;
	public static int MAX_JSON_DATA_RETRY_COUNT = 3;

	public static bool IsGameFinished()
	{
		return DateTime.Now >= GAME_FINISH_TIME;
	}

	public static bool IsRefundFinished()
	{
		return DateTime.Now >= REFUND_FINISH_TIME;
	}

	/// <summary>
	/// The store's product ids: those of the Android purchase products in the master data.
	/// </summary>
	public static string[] SKUS {
		get {
			List<PurchaseProductStructure> products = PurchaseProductStructure.All().FindAll(product => product.android);
			return products.ConvertAll(product => product.Id).ToArray();
		}
	}
}
