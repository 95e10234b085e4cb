/*
 * Destroys its own GameObject when clicked, because Awake wires the object's own OnClick to Close.
 */
using UnityEngine;

namespace C
{
    public class ExpandEffectControl : drataLorBehaviour
    {
        public void Awake()
        {
            base.SetButtonEvent(this.gameObject, "OnClick", base.gameObject, "Close", false);
        }

        void Close()
        {
            Destroy(this.gameObject);
        }
    }
}
