/*
 * One list row for a facility's power-up. init stores the user facility and caches its current
 * construction. UpdateView then fills the facility name, the effect description in red and the
 * icon sprite from them, so init must run first.
 */
using UnityEngine;

using Models;
using Utility;

namespace C.Expand.Object
{
    public class ExpandPowerUpListItem : C.Object.ListObjectBase
    {
        /*=== GameObject ===*/
        public GameObject FacilityName;
        public GameObject EffectiveDesc;
        public GameObject ThumbnailImg;

        private Models.UserFacilityStructure userFacilityStructure;
        private ConstructionStructure Structure;

        /*=== Props===*/
        public UserFacilityStructure GetUserFacilityStructure()
        {
            return userFacilityStructure;
        }

        public void init( UserFacilityStructure ufacility )
        {
            userFacilityStructure = ufacility;
            // The construction is fetched once, so later upgrades show only after init is called
            // again.
            Structure = userFacilityStructure.GetCurrentConstruction();
        }

        /*=== Function ===*/
        public void UpdateView()
        {
            setFacilityName();
            setEffectiveDesc();
            setThumbnailImg();
        }

        private void setFacilityName()
        {
            FacilityName.GetComponent<UILabel>().text = "施設名：" + Structure.GetFacility().Name;
        }

        private void setEffectiveDesc()
        {
            string desc = userFacilityStructure.GetEffectDescription();
            // A null description is shown as empty red text.
            if (desc == null)
            {
                desc = string.Empty;
            }
            EffectiveDesc.GetComponent<UILabel>().text = "[ff0000]" + desc;
        }

        private void setThumbnailImg()
        {
            // The icon comes from the construction's EffectiveIcon sprite name.
            ThumbnailImg.GetComponent<UISprite>().spriteName = Structure.EffectiveIcon;
        }
    }
}
