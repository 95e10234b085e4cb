/*
 * Sends its Key to the Controller object's UpdatePopupSkillData handler through SendMessage when
 * GetKey is invoked.
 */
using System;
using Models;
using UnityEngine;

namespace C.Ucard.Object
{
    public class SkillButtons : drataLorBehaviour
    {
        public GameObject Controller = null;
        public string Key;
     
        public void GetKey () {
            Controller.SendMessage ("UpdatePopupSkillData", Key);
        }
    }
}
