/*
 * Declares a scene behaviour type that adds no members of its own.
 */
namespace C.NewQuestBattle.ViewModel
{
    using UnityEngine;

    using C.NewQuestBattle.Model;
    using C.NewQuestBattle.Util;

    public class GatheredSecretBox : drataLorSceneBehaviour
    {
    }
}
