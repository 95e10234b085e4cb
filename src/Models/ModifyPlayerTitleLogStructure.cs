/*
 * Log type for ModifyPlayerTitle, carrying a single player title ID.
 */
namespace Models
{
	public class ModifyPlayerTitleLogStructure : ApiLogBase
	{
		//プレイヤー称号ID
		public string TitleId { get; set; }
	}
}
