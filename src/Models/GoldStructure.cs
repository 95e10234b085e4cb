/*
 * Holds a gold amount in Value and reads its display name from the "gold" item object on each
 * access.
 */
namespace Models
{
    public class GoldStructure
    {
        public GoldStructure() { }

        public int Value { get; set; }

        public ItemObjectStructure ItemObject
        {
            get { return ItemObjectStructure.Get( "gold" ); }
        }

        public string Name
        {
            get { return this.ItemObject.Name; }
        }

    }
}
