/*
 * Records how many of one piece of equipment the user holds; its Id matches the equipment master
 * entry. Get scans the user's list and returns null when nothing matches. GetEquipment resolves
 * the master record by the same Id and caches it.
 */
using UnityEngine;
using Utility;
using LitJson;

namespace Models {
    public class UserEquipmentStructure : BaseStructure {
        [NoExport]
        private EquipmentStructure Equipment;

        public UserEquipmentStructure() { }

        public int Num { get; set; }

        public static UserEquipmentStructure Get(string Id)
        {
            return G.Instance.User.St.UserEquipments.Find(x => x.Id == Id);
        }

        public void Dump()
        {
            Debug.LogWarning(string.Format("UserEquipmentStructure, {0}, {1}",Id, Num));
        }

        public EquipmentStructure GetEquipment()
        {
            if (Equipment == null)
            {
                Equipment =  EquipmentStructure.Get(Id);
            }
            return Equipment;
        }
    }

}
