/*
 * Defines a skill effect. Init takes a user card skill or a card skill with one unit object, while
 * Initialize takes a list of units. Each also takes the alive enemies and alive units, and Do runs
 * the effect.
 */
using System.Collections.Generic;
using UnityEngine;
using Models;

namespace Utility.Interfaces
{
    public interface SkillEffectTypeInterface
    {
        List<GameObject> EffectTargets { get; set; }
        void Init(UserCardSkillStructure US, GameObject U, List<GameObject> AliveEnemies, List<GameObject> AliveUnits);
        void Init(CardSkillStructure cardSkill, GameObject U, List<GameObject> AliveEnemies, List<GameObject> AliveUnits);
        void Initialize(CardSkillStructure cardSkill, List<GameObject> U, List<GameObject> AliveEnemies, List<GameObject> AliveUnits);
        void Do();
    }
}
