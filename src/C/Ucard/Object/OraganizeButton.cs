/*
 * Button handlers that either record Key in PlayerPrefs under "DeckCardIndex" and then send
 * "Load", or relay leader changes to the Controller object through SendMessage. LeaderChangeDo
 * re-enables scene changes before passing Key to SetLeader.
 */
using System;
using Models;
using UnityEngine;

namespace C.Ucard.Object
{
    public class OraganizeButton : drataLorBehaviour
    {
        public GameObject Controller;
        public int Key;

        public OraganizeButton()
        {
            
        }

        public void SaveKeyToSceneChange()
        {
            PlayerPrefs.SetInt ("DeckCardIndex", Key);
            base.gameObject.SendMessage("Load");

        }

        public void LeaderChangeDo()
        {
            this.Controller.SendMessage ("EnabledSceneChange");
            this.Controller.SendMessage ("SetLeader",Key);
            
        }

        public void LeaderChange()
        {
            base.SendMessage ("DisabledSceneChange");
        }

        public void LeaderChangeCancel() {
            base.SendMessage ("EnabledSceneChange");
        }
    }
}
