/*
 * Pooled critical-hit text that recycles itself once more than DestroyTime seconds (2 by default)
 * have passed. Before Recycle, it restarts and re-enables every TweenAlpha in its children and
 * restores opaque white on the "Background" sprite and the "Label".
 */
using System;
using System.Linq;
using UnityEngine;

namespace C.NewQuestBattle.ViewModel
{
    public class CriticalDamageText : drataLorBehaviour
    {
        private float timer = 0;
        public float DestroyTime = 2f;

        public CriticalDamageText()
        {
        }

        public void Reset()
        {
            this.timer = 0f;
            TweenAlpha[] tweenAlpha = base.gameObject.GetComponentsInChildren<TweenAlpha>();
            for (int i = 0; i < tweenAlpha.Count(); i++) {
                tweenAlpha[i].Reset();
                tweenAlpha[i].enabled = true;
            }
            base.transform.FindChild("Background").GetComponent<UISprite>().color = new Color(1, 1, 1, 1f);
            base.transform.FindChild("Label").GetComponent<UILabel>().color = new Color(1, 1, 1, 1f);
        }

        public override void OnUpdate()
        {
            this.timer += Time.deltaTime;
            if (DestroyTime < timer) {
                this.Reset();
                this.Recycle<CriticalDamageText>();
            }
        }
    }
}
