/*
 * Describes a facility from the third data set: its name, construction ids, layer count and type.
 * Get scans All() by id, and SameValue compares two facilities. IsUpwell and GetPosition derive a
 * flag from the type and a screen offset from the id.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

namespace Models
{
    public class FacilityStructure : BaseStructure {
        public FacilityStructure() { }

        public string Name { get; set; }
        public List<string> ConstructionsIds { get; set; }
        public int LayerNum { get; set; }
        public ExpandFacilityTypeStructure FacilityType { get; set; }

        public static List<FacilityStructure> All()
        {
            return G.Instance.DataThird.St.Facilities;
        }

        /// <summary>
        /// Uses a linear List.Find instead of a binary search, so list order does not matter.
        /// Returns null when the list is null or no id matches.
        /// </summary>
        public static FacilityStructure Get(string id)
        {
            var all = All();
            if (all == null)
            {
                return null;
            }
            return all.Find(facility => facility.Id == id);
        }

        /// <summary>
        /// Only Name and ConstructionsIds are compared. The ids must match in the same order, and a
        /// null list only equals another null list.
        /// </summary>
        public static bool SameValue(FacilityStructure x, FacilityStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            if (x.Name != y.Name)
            {
                return false;
            }

            if (x.ConstructionsIds != null && y.ConstructionsIds != null)
            {
                if (x.ConstructionsIds.Count != y.ConstructionsIds.Count)
                {
                    return false;
                }
                for (var i = 0; i < x.ConstructionsIds.Count; i++)
                {
                    if (x.ConstructionsIds[i] != y.ConstructionsIds[i])
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (x.ConstructionsIds != null || y.ConstructionsIds != null)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsUpwell()
        {
            // FacilityType must be set, or this throws.
            return FacilityType.Id == "upwell";
        }

        /// <summary>
        /// Works only for ids present in ExpandConstantsStructure's table; any other id throws.
        /// </summary>
        public Vector2 GetPosition()
        {
            return ExpandConstantsStructure.GetFacilityPositionById(this.Id);
        }
    }
}
