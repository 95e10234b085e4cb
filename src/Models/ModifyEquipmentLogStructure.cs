/*
 * Log type for ModifyEquipment, holding a card ID and equipped item IDs.
 */
using System.Collections.Generic;

namespace Models
{
	public class ModifyEquipmentLogStructure : ApiLogBase
	{
		//装備しているアイテム用紙ID
		public List<string> EquippedItemIds { get; set; }
		public string CardId { get; set; }
	}

}
