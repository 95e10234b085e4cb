using UnityEngine;

namespace Models
{
	/// <summary>
	/// One part of a FormulaStructure recipe, "type_id_num": what it is, its id and how many.
	/// </summary>
	public class FormulaElement
	{
		public enum ElementType
		{
			UNDEF,
			ITEM,
			CARD,
			EQUIP,
		}

		ElementType elementType;
		string elementId;
		int elementNum;

		public FormulaElement(ElementType type, string id, int num)
		{
			elementType = type;
			elementId = id;
			elementNum = num;
		}

		public ElementType GetElementType()
		{
			return elementType;
		}

		public string GetElementId()
		{
			return elementId;
		}

		public int GetElementNum()
		{
			return elementNum;
		}

		public void Dump()
		{
			Debug.Log(string.Format("Type = {0}, Id = {1}, Num = {2}", elementType, elementId, elementNum));
		}
	}
}
