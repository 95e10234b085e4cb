using System.Collections.Generic;

namespace Models
{
	/// <summary>
	/// Groups the operations that belong to one Order value.
	/// </summary>
	public class PvPBattleOperationSettingStructure : BaseStructure
	{
		public PvPBattleOperationSettingStructure()
		{
		}

		/// <summary>
		/// 楔数
		/// </summary>
		/// <value>The order.</value>
		public int Order{ get; set; }

		/// <summary>
		/// 楔内容のリスト
		/// </summary>
		/// <value>The battle operations.</value>
		public List<PvPBattleOperationStructure> Operations{ get; set; }
	}
}
