/*
 * Holds one structure of type T, fills it from JSON text or LitJson data, and serializes it back
 * to JSON. SetStructure wraps AssignJson and, when parsing fails, leaves an error record with code
 * -4 on St instead of throwing. SaveJsonToLocal and GetJsonFromLocal store raw JSON as UTF-16
 * bytes in a file named after the concrete class.
 */
using System;
using LitJson;
using Models;
using System.Text;
using Utility;

namespace Models
{
    /// <summary>
    /// モデルベース
    /// </summary>
    public abstract class ModelsBase<T> : IGetJsonStructure, ISetModelsValue where T : BaseStructure, new()
    {
		public T St;
		public ModelsBase()
		{
			// Running InitData here means St is never null right after construction.
			InitData();
		}
        public void InitData()
        {
            St = new T();
        }
        protected virtual string StName()
        {
            return GetType().Name;
        }
        /// <summary>
        /// モデル値を代入
        /// </summary>
        /// <param name="json">Json: String.</param>
        public void SetStructure(string json)
        {
            // A failed assign keeps the previous St and writes the error into it, so callers check
            // St.Error rather than a return value.
            if (!AssignJson(json))
            {
                assignJsonAssignError();
            }
        }
        /// <summary>
        /// JSONを文字列で返す
        /// </summary>
        /// <returns>JSONをstringで返す</returns>
        public string ToJsonString()
        {
            return JsonMapper.ToJson(St);
        }

        /// <summary>
        /// JSONを代入
        /// </summary>
        /// <param name="json">Json.</param>
        public bool AssignJson(string json)
        {
            // Null or empty input fails without touching St; only ArgumentException and
            // JsonException are caught, and any other exception reaches the caller.
            if(string.IsNullOrEmpty(json))
            {
                return false;
            }
            try
            {
                St = JsonMapper.ToObject<T>(json);
            }
            catch (ArgumentException e)
            {
                Logger.Log(e);
                return false;
            }
            catch (JsonException e)
            {
                Logger.Log(e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// JSONを代入
        /// </summary>
        /// <param name="json">Json.</param>
        public bool AssignJson(JsonData json)
        {
            return AssignJson(JsonMapper.ToJson(json));
        }

        /// <summary>
        /// クラスを文字列にして保存
        /// </summary>
        /// <param name="json">Json.</param>
        public void SaveJsonToLocal(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                // Encoding.Unicode is UTF-16 little-endian, which GetJsonFromLocal decodes with
                // the same encoding; empty input is not saved at all.
                byte[] toSave = Encoding.Unicode.GetBytes(json);
                NGUITools.Save(GetName() + ".json", toSave);
            }
        }

        /// <summary>
        /// 文字列でローカルに保存したクラスを返す
        /// </summary>
        /// <returns>string class </returns>
        public string GetJsonFromLocal()
        {
            // A missing file gives an empty string, which AssignJson then treats as a failure.
            byte[] toLoad = NGUITools.Load(GetName() + ".json");
            if( toLoad != null ) {
                return Encoding.Unicode.GetString(toLoad);
            }
            return string.Empty;
        }

        /// <summary>
        /// クラス名を返す
        /// </summary>
        /// <returns>string class </returns>
        protected string GetName()
        {
            return GetType().Name;
        }
        public static string GetUserId() {
            return IdentifyUser.GetUserId();
        }

        /// <summary>
        /// Replaces any existing Error on St with the fixed code -4 and a fixed message.
        /// </summary>
        public void assignJsonAssignError() {
            St.Error = new ErrorLogStructure();
            St.Error.ErrorCode = -4;
            St.Error.Message = "実行できませんでした。\n電波状態の良い場所で\nリトライしてください。[0001]";
        }
    }
}
