using System;
using System.Collections;
using Utility.Server;

namespace Models
{
	/// <summary>
	/// Server class of the master data downloads. GetUrl tells the size in bytes of each data
	/// set; a download of another size was cut short and counts as not completed. A size of 0 is
	/// not checked.
	/// </summary>
	public class ServerForJson : DratalorServerBase
	{
		int jsonSize;

		public void SetJsonSize(int size)
		{
			this.jsonSize = size;
		}

		public override IEnumerator GetJson(params Action<string>[] callbackList)
		{
			return base.GetJson(this.CheckSize(callbackList));
		}

		public override IEnumerator GetAllDataJson(params Action<string>[] callbackList)
		{
			return base.GetAllDataJson(this.CheckSize(callbackList));
		}

		Action<string> CheckSize(Action<string>[] callbackList)
		{
			return (json) => {
				if (json != null && this.jsonSize > 0 && this.www.bytes.Length != this.jsonSize) {
					Logger.LogWarning("json size " + this.www.bytes.Length + " != " + this.jsonSize + " : " + this.Url);
					this.errorStr = "request_not_completed";
					json = null;
				}
				foreach (Action<string> callback in callbackList) {
					callback(json);
				}
			};
		}
	}

	/// <summary>
	/// Models of the master data sets, loaded through a ServerForJson.
	/// </summary>
	public abstract class ModelsBaseWithServerForJson<T, V> : ModelsBaseWithServer<T, V> where T : BaseStructure, new() where V : ServerForJson, new()
	{
	}
}
