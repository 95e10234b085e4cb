namespace Models
{
	/// <summary>
	/// A single operation inside one PvP battle operation setting.
	/// </summary>
	public class PvPBattleOperationStructure: BaseStructure
	{
		public PvPBattleOperationStructure()
		{
		}

		/// <summary>
		/// PvPのスキルIDを設定できるかを調べるために参照するKey
		/// </summary>
		/// <value>The skill effect key.</value>
		public string SkillEffectKey{get;set;}

		/// <summary>
		/// PvPのスキルIDを設定できるかを調べるために参照するValue
		/// </summary>
		/// <value>The skill dependent rate.</value>
		public double SkillDependentRate{get;set;}

		/// <summary>
		/// enum OperationTargetTypeで定義したターゲット
		/// </summary>
		/// <value>The tartget.</value>
		public string Target{get;set;}

		/// <summary>
		/// トリガー発生率
		/// </summary>
		/// <value>The trigger rate.</value>
		public double TriggerRate{get;set;}

		/// <summary>
		/// 表示順
		/// </summary>
		/// <value>The order.</value>
		public int Order{get;set;}
	}
}
