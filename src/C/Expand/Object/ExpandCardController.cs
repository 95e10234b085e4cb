/*
 * Card reward visual: Init snaps it under a parent at unit scale and origin, and Open fades it to
 * invisible after a short delay.
 */
using UnityEngine;

namespace C.Expand.Object
{
    public class ExpandCardController : ExpandRewardObjectController
    {
        public override void Init( Transform parentTransform )
        {
            // 親にする
            transform.parent = parentTransform;
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
        }

        public override void Open()
        {
            // 消しちゃう
            TweenAlpha tween = TweenAlpha.Begin( gameObject, 0.25f, 0f );
            // The 0.25 s fade only starts after this 0.25 s delay, so the card is gone about half
            // a second after Open.
            tween.delay = 0.25f;
        }
    }
}
