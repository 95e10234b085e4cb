/*
 * Pooled damage text that calls Recycle after DestroyTime seconds (2 by default) and then Reset.
 * Reset restarts only the TweenAlpha components on its own object and sets its UILabel back to
 * opaque white.
 */
using System;
using System.Linq;
using UnityEngine;

namespace C.NewQuestBattle.ViewModel
{
    public class DamageText : drataLorBehaviour
    {
        private float timer = 0;
        public float DestroyTime = 2f;

        public DamageText()
        {
        }

        public void Reset()
        {
            this.timer = 0;
            TweenAlpha[] tweenAlpha = base.gameObject.GetComponents<TweenAlpha>();
            for (int i = 0; i < tweenAlpha.Count(); i++) {
                tweenAlpha[i].Reset();
            }
            base.gameObject.GetComponent<UILabel>().color = new Color(1, 1, 1, 1f);
        }

        public override void OnUpdate()
        {
            this.timer += Time.deltaTime;
            if (DestroyTime < timer) {
                this.Recycle<DamageText>();
                this.Reset();
            }
        }
    }
}
