/*
 * Holds a coin amount in Value and reads its display name from the "coin" item object on each
 * access.
 */
namespace Models
{
    public class CoinStructure
    {
        public CoinStructure() { }

        public int Value { get; set; }

        public ItemObjectStructure ItemObject
        {
            get { return ItemObjectStructure.Get( "coin" ); }
        }

        public string Name
        {
            get { return this.ItemObject.Name; }
        }

    }
}
