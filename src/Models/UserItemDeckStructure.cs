/*
 * A user's item deck, where DeckData maps each position key to the deck item placed there, or to
 * null for an empty slot. The slot layout and name come from the deck type whose key is TypeKey,
 * fetched again on every call through GetDeckType. SetItem, UnsetItem and ResetItems edit the
 * slots. Items and GetEquipedItemIds read them in position order. SetFull raises each placed item
 * to the most the user may equip, and DeepCopy clones the slots.
 */
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    public class UserItemDeckStructure : BaseStructure
    {
        public UserItemDeckStructure() {}
        /// <summary>
        /// Static and shared by every deck, so changing it switches the deck type that all
        /// instances read.
        /// </summary>
        public static string TypeKey = "quest";

        
        public static ItemDeckTypeStructure GetDeckType()
        {
            return ItemDeckTypeStructure.Get(UserItemDeckStructure.TypeKey);
        }

        public Dictionary<string, DeckItemStructure> DeckData { get; set; }
            
        
        public string IndexToPosKey(int index)
        {
            // Returns null when index is at or past the end. For example, index 3 with three
            // position keys returns null.
            if ( GetDeckType().DeckPosKeys.Count <= index ) { return null; }
            return GetDeckType().DeckPosKeys[index];
        }

        public int PosKeyToIndex(string posKey)
        {
            // Returns -1 when posKey is not among the position keys.
            return GetDeckType().DeckPosKeys.FindIndex( (key) => {
                return key == posKey;
            } );
        }


        public List<string> DeckPosKeys
        {
            get { return GetDeckType().DeckPosKeys; }
        }

        public string Name
        {
            get { return GetDeckType().Name; }
        }

        public List<DeckItemStructure> Items()
        {
            var list = new List<DeckItemStructure>();
            // Slots are listed in DeckPosKeys order, with empty slots as null entries. The indexer
            // requires every position key to be present in DeckData.
            foreach (var posKey in DeckPosKeys)
            {
                list.Add(DeckData[posKey]);
            }
            return list;
        }

        public bool SetItem(string posKey, UserItemStructure uitem, int num = 1)
        {
            // Rejects an unknown slot, a null user item, a count below 1, and a count above what
            // the user holds.
            if ( !DeckData.ContainsKey(posKey) || uitem == null || num < 1) { return false; }
            if ( uitem.Num < num ) { return false; }
            
            // Clears the first slot already holding this item, so placing it in a new slot removes
            // it from its old one. If that slot is posKey itself, it is simply overwritten below.
            foreach (var key in DeckPosKeys)
            {
                if (DeckData[key] != null && DeckData[key].ItemKey == uitem.Item.Id) 
                {
                    DeckData[key] = null;
                    break;
                }
            }
            
            var ditem = new DeckItemStructure();
            ditem.ItemKey = uitem.Item.Id;
            ditem.ItemNum = num;
            ditem.PosKey = posKey;
            DeckData[posKey] = ditem;
            
            return true;
        }
        
        
        public bool UnsetItem(string posKey)
        {
            if ( !DeckData.ContainsKey(posKey) ) { return false; }
            
            // The key stays and the value becomes null, so the slot still exists and counts as
            // empty.
            DeckData[posKey] = null;
            
            return true;
        }
        
        
        public DeckItemStructure GetItem(string posKey)
        {
            if ( !DeckData.ContainsKey(posKey) ) { return null; }
            
            return DeckData[posKey];
        }
        
        
        public void ResetItems()
        {
            foreach (var key in DeckPosKeys)
            {
                // Only slots named in DeckPosKeys are cleared.
                this.UnsetItem(key);
            }
        }

        public List<string> GetEquipedItemIds()
        {
            var li = new List<string>();
            foreach (var item in Items())
            {
                if (item == null) { continue; }
                li.Add( item.ItemKey );
            }
            return li;
        }
        
        public bool IsEquipedItem(string  itemId)
        {
            if ( GetEquipedItemIds().Contains( itemId ) ) { return true; }
            return false;
        }

        public bool SetFull()
        {
            foreach (var item in Items())
            {
                if (item == null) { continue; }
                // A placed item held in greater number than placed is set again in the same slot
                // at the user's count capped by the item's deck limit. For example, 2 placed, 7
                // held and a limit of 5 becomes 5.
                User user = User.GetInstance();
                UserItemStructure uitem = user.St.GetUitem(item.ItemKey);
                if ( item.ItemNum < uitem.Num )
                {
                    this.SetItem(item.PosKey, uitem, uitem.MaxDeckNum);
                }
            }
            // Returns true whether or not any slot changed.
            return true;
        }

        public UserItemDeckStructure DeepCopy()
        {
            // Copies every key, including empty slots, into a new dictionary with new
            // DeckItemStructure objects, so editing the copy's slots leaves this deck unchanged.
            // Only DeckData is filled in on the copy.
            var copyObj = new UserItemDeckStructure();
            copyObj.DeckData = new Dictionary<string, DeckItemStructure>();
            foreach(var key in this.DeckData.Keys)
            {
                if(this.DeckData[key] == null)
                {
                    copyObj.DeckData.Add(key, null);
                    continue;
                }
                var dItem = new DeckItemStructure();
                dItem.ItemKey = this.DeckData[key].ItemKey;
                dItem.ItemNum = this.DeckData[key].ItemNum;
                dItem.PosKey = this.DeckData[key].PosKey;

                copyObj.DeckData.Add(key, dItem);
            }

            return copyObj;
        }

        public int GetEquipItemCount
        {
            get
            {
                int allCount = 0;
                // Counts every filled entry in DeckData.
                foreach ( var deckItem in DeckData.Values )
                {
                    if ( deckItem == null ) { continue; }
                    allCount++;
                }
                return allCount;
            }
        }
    }

    /// <summary>
    /// One placed item: its slot key, item Id and count.
    /// </summary>
    public class DeckItemStructure
    {
        public DeckItemStructure(){
        }
        public string PosKey;
        public string ItemKey;
        public int ItemNum;

        /// <summary>
        /// Item resolves ItemKey through the item master on each read, and setting it stores only
        /// the given item's Id.
        /// </summary>
        public ItemStructure Item { get { return ItemStructure.Get( this.ItemKey ); } set { this.ItemKey = value.Id; } }
    }
}
