/*
 * Facility type record that holds a name and an order number alongside the inherited id.
 */
using UnityEngine;

namespace Models
{
    public class ExpandFacilityTypeStructure : BaseStructure
    {
        public ExpandFacilityTypeStructure() { }

        public string Name { get; set; }
        public int Order { get; set; }
    }
}
