/*
 * Declares data carriers derived from BaseStructure for LitJson mapping: an error record whose
 * ToString yields one log line, an empty log base that LocalDataStructure builds on, and an API
 * base holding a user plus boolean flags and URL strings. None of them has logic beyond ToString.
 */
using LitJson;

namespace Models
{
    /// <summary>
    /// エラーログ構造体
    /// </summary>
    public class ErrorLogStructure : BaseStructure
    {
        public ErrorLogStructure() { }
        /// <summary>
        /// エラーコード
        /// </summary>
        /// <value>The error code.</value>
        public int ErrorCode { get; set; }
        /// <summary>
        /// メッセージ
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// ログ文字列表示
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // The trailing newline keeps appended records one per line; ErrorCode 5 with Message
            // "x" gives "ErrorCode:5, Message:x" followed by a line break.
            return string.Format("ErrorCode:{0}, Message:{1}\n", ErrorCode, Message);
        }
    }

    /// <summary>
    /// ログベース構造体
    /// </summary>
    public class LogBase : BaseStructure {
        public LogBase() { }
    }
    /// <summary>
    /// Every property stays false or null until JSON mapping or a caller sets it; nothing here
    /// picks between the Static URLs and the plain ones.
    /// </summary>
    public class ApiLogBase : BaseStructure {
        public ApiLogBase() { }
        public UserStructure User { get; set; }
        public bool ShouldUpdateData { get; set; }
        public bool ShouldDownloadFirstData { get; set; }
        public bool ShouldDownloadSecondData { get; set; }
        public bool ShouldDownloadThirdData { get; set; }
        public bool IsStaticJsonDownload { get; set; }
        public string DataDownloadUrl { get; set; }
        public string ConstantsDataDownloadUrl { get; set; }
        public string FirstDataDownloadUrl { get; set; }
        public string SecondDataDownloadUrl { get; set; }
        public string ThirdDataDownloadUrl { get; set; }
        public string StaticDownloadUrl { get; set; }
        public string StaticConstantsDataDownloadUrl { get; set; }
        public string StaticFirstDataDownloadUrl { get; set; }
        public string StaticSecondDataDownloadUrl { get; set; }
        public string StaticThirdDataDownloadUrl { get; set; }
        public bool ShouldResetVersoinData { get; set; }
    }
}
