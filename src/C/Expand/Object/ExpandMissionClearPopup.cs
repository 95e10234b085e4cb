/*
 * Announces cleared expansion missions. Init builds the message from the mission list, hides the
 * popup and wires both buttons to OnClickCloseBtn. UpdateView plays a clear effect for 3.8
 * seconds, destroys it, then fades and scales the popup in. Closing fades and shrinks the popup,
 * and iTween's completion callback then calls either Close, which destroys this object, or
 * ClickBtnMissionList, which changes the scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Utility;

namespace C.Expand.Object
{
    public class ExpandMissionClearPopup : drataLorBehaviour
    {
        /// <summary>
        /// At most this many mission names are listed; the rest are counted.
        /// </summary>
        public const int VIEW_MISSION_MAX_COUNT = 4;

        public GameObject MissionClearEffectPrefab;

        public GameObject Popup;

        public GameObject BtnMissionList;

        public GameObject BtnClose;

        public GameObject Message;

        private List<Models.ExpandMissionStructure> MissionList;

        /*=== Function ===**/

        public void Init( List<Models.ExpandMissionStructure> AvailableMissionList )
        {
            MissionList = AvailableMissionList;
            setPopup();
            setEvent();
        }

        private void setEvent()
        {
            // Both buttons share one handler, which tells them apart by the clicked object's name.
            SetButtonEvent( BtnMissionList, "onClick", gameObject, "OnClickCloseBtn" );
            SetButtonEvent( BtnClose, "onClick", gameObject, "OnClickCloseBtn" );
        }

        private void setPopup()
        {
            string missionNameText = string.Empty;
            int allCount = MissionList.Count;
            int viewCount = Math.Min( allCount, VIEW_MISSION_MAX_COUNT );

            for( int i=0; i < viewCount; i++ )
            {
                // Each listed name is yellow, in 「」 brackets, on its own line.
                missionNameText += "[ffff00]「" + MissionList[i].Name + "」" + "\n";
            }

            if( viewCount < allCount )
            {
                // With 6 missions, 4 names are listed and this adds "他2件" for the 2 that are not
                // shown.
                missionNameText += string.Format( "他{0}件\n", ( allCount - viewCount ) );
            }

            missionNameText += FormatText.EXPAND_MISSION_CLEAR;

            UpdateText( Message, missionNameText );
            // The popup stays hidden until the clear effect has finished.
            Popup.SetActive( false );
        }

        public void UpdateView()
        {
            G.Instance.StartCoroutine( viewMissionClearEffect() );
        }

        private IEnumerator viewMissionClearEffect()
        {
            // The effect is made a child of this popup object at half scale, centred on it.
            GameObject missionClearEffect = GetInstantiate( MissionClearEffectPrefab );
            missionClearEffect.transform.parent = gameObject.transform;
            missionClearEffect.transform.localScale = new Vector3( 0.5f, 0.5f, 0.5f );
            missionClearEffect.transform.localPosition = Vector3.zero;
            missionClearEffect.SetActive( true );

            // The effect is given 3.8 s to play before it is removed and the popup appears.
            yield return new WaitForSeconds( 3.8f );

            Destroy( missionClearEffect );

            viewMissionClearPopup();

            yield return null;
        }

        private void viewMissionClearPopup()
        {
            TweenAlpha popupAlpha = TweenAlpha.Begin( Popup, 0.15f, 1f );
            // Setting from to 0 makes the fade start fully transparent, whatever alpha the popup
            // had.
            popupAlpha.from = 0f;

            // Grows from 1% size to its normal scale over 0.4 s.
            iTween.ScaleFrom( Popup, iTween.Hash( "x", 0.01f, "y", 0.01f, "time", 0.4f ) );

            Popup.SetActive( true );
        }

        public void OnClickCloseBtn( GameObject obj )
        {
            // Only a sender named "BtnNo" leads to Close; any other sender leads to the mission
            // list scene.
            string missionList = "ClickBtnMissionList";
            if( obj.name == "BtnNo" )
            {
                missionList = "Close";
            }

            TweenAlpha.Begin( Popup, 0.2f, 0f ).from = 1f;

            // When the 0.4 s shrink ends, iTween calls the chosen method by name on this object.
            iTween.ScaleTo( Popup, iTween.Hash( "name", "fadeOut", "x", 0.01f, "y", 0.01f, "time", 0.4f, "oncomplete", missionList,  "oncompletetarget", gameObject ) );
        }

        public void ClickBtnMissionList()
        {
            // The scene change runs as a coroutine on this object.
            StartCoroutine( SceneChangeManager.Instance.ChangeScene( "ExpandMissionList", "default" ) );
        }

        public void Close()
        {
            Destroy( gameObject );
        }
    }
}
