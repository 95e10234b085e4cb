/*
 * Holds a cube amount in Value and reads its display name from the "cube" item object each time.
 */
namespace Models
{
    public class CubeStructure
    {
        public CubeStructure() { }

        public int Value { get; set; }

        public ItemObjectStructure ItemObject
        {
            get { return ItemObjectStructure.Get( "cube" ); }
        }

        public string Name
        {
            get { return this.ItemObject.Name; }
        }
    }
}
