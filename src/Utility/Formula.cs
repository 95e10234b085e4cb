namespace Utility
{
	/// <summary>
	/// Home of the recipe formulas; HeaderController names it by an alias only. The recipes
	/// themselves are FormulaStructure rows, read into FormulaElement parts.
	/// </summary>
	public static class Formula
	{
	}
}
