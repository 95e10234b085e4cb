/*
 * Describes one piece of equipment from the third data set: its text, the cards and attributes
 * allowed to use it, and keys for its effect and three image asset bundles. The Get* methods
 * resolve each key on first use and keep the result in a private field, so repeated calls return
 * the same object. Dump writes the record to the Unity log as one comma-separated warning line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Utility;
using LitJson;

namespace Models
{
    public class EquipmentStructure : BaseStructure
    {
        /// <summary>
        /// Caches filled by the matching Get* methods. Null means not looked up yet, or the lookup
        /// returned null.
        /// </summary>
        [NoExport]
        private AssetBundleInfoStructure ImageAssetBundleInfo;
        [NoExport]
        private AssetBundleInfoStructure ImageNoFrameAssetBundleInfo;
        [NoExport]
        private AssetBundleInfoStructure Image30x30AssetBundleInfo;
        [NoExport]
        private EquipmentEffectStructure Effect;

        public EquipmentStructure() { }

        public string Name { get; set; }
        public string Desc { get; set; }
        public List<string> AllowedCardIds { get; set; }
        public List<string> AllowedAttrIds { get; set; }
        public string EffectId { get; set; }
        public string ImageAssetBundleInfoKey { get; set; }
        public string ImageNoFrameAssetBundleInfoKey { get; set; }
        public string Image30x30AssetBundleInfoKey { get; set; }

        /// <summary>
        /// If the lookup returns null, nothing is cached and the next call looks it up again. Once
        /// the cache is filled, later changes to the key are ignored.
        /// </summary>
        public AssetBundleInfoStructure GetImageAssetBundleInfo()
        {
            if (ImageAssetBundleInfo == null)
            {
                ImageAssetBundleInfo = AssetBundleInfoStructure.Get(ImageAssetBundleInfoKey);
            }
            return ImageAssetBundleInfo;
        }
        public AssetBundleInfoStructure GetImageNoFrameAssetBundleInfo()
        {
            if (ImageNoFrameAssetBundleInfo == null)
            {
                ImageNoFrameAssetBundleInfo = AssetBundleInfoStructure.Get(ImageNoFrameAssetBundleInfoKey);
            }
            return ImageNoFrameAssetBundleInfo;
        }

        public AssetBundleInfoStructure GetImage30x30AssetBundleInfo()
        {
            if (Image30x30AssetBundleInfo == null)
            {
                Image30x30AssetBundleInfo = AssetBundleInfoStructure.Get(Image30x30AssetBundleInfoKey);
            }
            return Image30x30AssetBundleInfo;
        }

        /// <summary>
        /// Caches the same way as the image getters, resolving EffectId in the equipment effect
        /// table.
        /// </summary>
        public EquipmentEffectStructure GetEffect()
        {
            if (Effect == null)
            {
                Effect = EquipmentEffectStructure.Get(EffectId);
            }
            return Effect;
        }

        /// <summary>
        /// Both allowed-id lists must be non-null, or ForEach throws. Each id is followed by a
        /// comma, so ids a and b print as a,b, with a trailing comma.
        /// </summary>
        public void Dump()
        {
            var attributes = new StringBuilder();
            AllowedAttrIds.ForEach(id => attributes.Append(id).Append(','));
            var attrDump = attributes.ToString();

            var cards = new StringBuilder();
            AllowedCardIds.ForEach(id => cards.Append(id).Append(','));
            var cardDump = cards.ToString();

            var str = string.Format("EquipmentStructure, {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}",
                                    Id, Name, Desc, cardDump, attrDump, EffectId,
                                    ImageAssetBundleInfoKey,
                                    ImageNoFrameAssetBundleInfoKey,
                                    Image30x30AssetBundleInfoKey);
            UnityEngine.Debug.LogWarning(str);
        }

        public static List<EquipmentStructure> All()
        {
            return G.Instance.DataThird.St.Equipments;
        }

        public static EquipmentStructure Get(string id) {
            var eqipments = EquipmentStructure.All();
            return BinarySearchFromList<EquipmentStructure>(eqipments, id);
        }
    }
}
