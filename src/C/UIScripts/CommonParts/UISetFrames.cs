/*
 * When the object wakes, gives the UISprites on its DesignFrameTop and DesignFrameBottom children
 * the FrameNormal sprite. It then turns the bottom one 180 degrees about Z so it mirrors the top.
 */
using UnityEngine;



namespace UIScripts.CommonParts
{
    public class UISetFrames : UnityEngine.MonoBehaviour
    {
        public UISetFrames()
        {
        }

        public void Awake()
        {
            // Both children must exist, because a missing one leaves FindChild returning null.
            GameObject DesignFrameTop = this.transform.FindChild("DesignFrameTop").gameObject;
            GameObject DesignFrameBottom = this.transform.FindChild("DesignFrameBottom").gameObject;
            DesignFrameTop.GetComponent<UISprite>().spriteName = "FrameNormal";
            DesignFrameBottom.GetComponent<UISprite>().spriteName = "FrameNormal";
            DesignFrameBottom.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
        }
    }



}
