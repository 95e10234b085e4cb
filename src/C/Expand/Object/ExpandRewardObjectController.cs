/*
 * Base for reward visuals: Init attaches the visual under a parent, and Open plays its reveal.
 */
using UnityEngine;

namespace C.Expand.Object
{
    public abstract class ExpandRewardObjectController : drataLorBehaviour
    {
        abstract public void Init( Transform parentTransform );

        abstract public void Open();
    }
}
