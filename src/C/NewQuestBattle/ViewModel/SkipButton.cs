/*
 * A skip button that starts hidden, fades in with its collider switched off, and passes a click on
 * to the clickHandler subscribers.
 */
using UnityEngine;
using System.Collections;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.ViewModel
{
	public class SkipButton : drataLorBehaviour
	{
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;
        public event ClickSkipButtonHandler clickHandler = null;

		/// <summary>
		/// Fades from alpha 0 to 1 over 0.3 s and enables the BoxCollider only after 0.4 s, so the
		/// button cannot be clicked while it is still appearing.
		/// </summary>
		public IEnumerator Appear()
		{
			Logger.Log("Show SkipButton");
            gameObject.SetActive(true);
            TweenAlpha.Begin(this.gameObject,0.3f , 1).from = 0;
			yield return new WaitForSeconds(0.4f );
			GetComponent<BoxCollider>().enabled = true;
			yield return null;

		}

		public IEnumerator Close()
		{
            Logger.Log("Close SkipButton");
			gameObject.SetActive(false);
			yield return null;
		}

		public void Init()
		{
			battle    = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();
            gameObject.SetActive(false);
			SetButtonEvent(gameObject, "OnClick", gameObject, "OnClicked", false);
		}

		public void UpdateView()
		{
		}

		/// <summary>
		/// With no subscriber, a click does nothing. With one, the collider is disabled before the
		/// handler runs, so later clicks are ignored until Appear enables it again.
		/// </summary>
		public void OnClicked()
		{
		    if(clickHandler != null)
            {
                GetComponent<BoxCollider>().enabled = false;
                SoundManager.Instance.PlaySE("SE032");
                clickHandler();
            }
		}
	}
}
