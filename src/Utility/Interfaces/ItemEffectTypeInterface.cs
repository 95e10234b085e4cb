/*
 * Defines an item effect that is initialized from an item, exposes target objects and returns a
 * bool from DoAction.
 */
using System.Collections.Generic;
using UnityEngine;
using Models;

namespace Utility.Interfaces
{
    public interface ItemEffectTypeInterface
    {
        List<GameObject> EffectTargets { get; set; }
        void Init(ItemStructure i);
        bool DoAction();
    }
}
