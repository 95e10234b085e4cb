using Models.Util;

namespace Models
{
	/// <summary>
	/// Gift record; Name and RewardObject are derived from RewardData on every access.
	/// </summary>
	public class PresentStructure : BaseStructure {

		public PresentStructure()
		{
		}

		/// <summary>
		/// 送信相手ID
		/// </summary>
		/// <value>The to userid.</value>
		public string ToUserid { get; set; }

		/// <summary>
		/// 理由
		/// </summary>
		/// <value>The reason.</value>
		public string Reason { get; set; }

		/// <summary>
		/// ステータス
		/// </summary>
		/// <value><c>true</c> if status; otherwise, <c>false</c>.</value>
		public bool Status { get; set; }

		/// <summary>
		/// 報酬データ
		/// </summary>
		/// <value>The reward data.</value>
		public RewardData RewardData { get; set;}

		/// <summary>
		/// ギフト作成日
		/// </summary>
		/// <value>The dt.</value>
		public UtilTime CreatedDt {get; set;}

		/// <summary>
		/// 報酬情報
		/// </summary>
		/// <value>The objects.</value>
		public RewardObject RewardObject{get{return this.RewardData.ToRewardObject();}}

		/// <summary>
		/// The name.
		/// 表示名
		/// </summary>
		public string Name{get{return this.RewardObject.GetSummary();}}
	}
}
