/*
 * A scene behaviour that adds nothing beyond an empty constructor.
 */
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class GatheredSecretBox : drataLorSceneBehaviour
	{

		/* constructed by unity engine */
		public GatheredSecretBox ()
		{
		}
	}
}
