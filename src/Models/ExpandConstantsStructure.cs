/*
 * Holds a fixed table of 2D offsets keyed by the facility ids 1 through 7.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Models
{
    public class ExpandConstantsStructure : BaseStructure
    {
        public ExpandConstantsStructure() { }

        /// <summary>
        /// Static and shared by all callers, so changing an entry here moves that facility for
        /// every caller.
        /// </summary>
        public static Dictionary<string, Vector2> FacilityPositionData = new Dictionary<string, Vector2>() {
                { "1", new Vector2(0f, -90f) },
                { "2", new Vector2(0f, -15f) },
                { "3", new Vector2(0f, 50f) },
                { "4", new Vector2(-200f, -135f) },
                { "5", new Vector2(250f, -135f) },
                { "6", new Vector2(-600f, -355f) },
                { "7", new Vector2(640f, -300f) }
            };

        /**
         * ExpandFacility IDを元に、
         * 親オブジェクトである0番からの位置を取得する
         */
        public static Vector2 GetFacilityPositionById(string id) {
            // The dictionary indexer throws KeyNotFoundException for any id not in the table, and
            // ArgumentNullException for a null id.
            return FacilityPositionData[id];
        }
    }
}
