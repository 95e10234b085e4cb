/*
 * Treasure-box reward visual. Init attaches it under a parent and turns on the glow effect inside
 * the open-box child. Open shows the open box, hides the closed one and then fades the whole box
 * out.
 */
using UnityEngine;


namespace C.Expand.Object
{
    public class ExpandItemBoxController : ExpandRewardObjectController
    {
        public override void Init( Transform parentTransform )
        {
            // 親にする
            transform.parent = parentTransform;
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;



            // ベースが閉じてるので最初からエフェクト出しておく
            transform.FindChild( "TreasureBoxOpen/QuestTresureEffect" ).gameObject.SetActive( true );
        }

        public override void Open()
        {
            // 閉じたやつ消して開いたやつにする
            transform.FindChild( "TreasureBoxOpen" ).gameObject.SetActive( true );
            transform.FindChild( "TreasureBoxClose" ).gameObject.SetActive( false );
            // The fade is delayed by 0.25 s so the opened box stays visible briefly before it
            // disappears.
            TweenAlpha tween = TweenAlpha.Begin( gameObject, 0.25f, 0f );
            tween.delay = 0.25f;

        }
    }
}
