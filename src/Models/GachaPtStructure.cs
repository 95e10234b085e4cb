/*
 * Holds a gacha point amount in Value and reads its display name from the "gacha_pt" item object
 * each time.
 */
namespace Models
{
    public class GachaPtStructure
    {
        public GachaPtStructure() { }

        public int Value { get; set; }

        public ItemObjectStructure ItemObject
        {
            get { return ItemObjectStructure.Get( "gacha_pt" ); }
        }

        public string Name
        {
            get { return this.ItemObject.Name; }
        }

    }
}
