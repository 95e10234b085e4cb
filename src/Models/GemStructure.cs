namespace Models
{
    public class GemStructure
    {
        public GemStructure() { }

        public int Value { get; set; }

        public ItemObjectStructure ItemObject
        {
            // Every instance shares the "gem" master entry. Only Value is kept per instance.
            get { return ItemObjectStructure.Get( "gem" ); }
        }

        public string Name
        {
            get { return this.ItemObject.Name; }
        }
    }
}
