/*
 * Lists the user's cards so one can be picked as the base card for a union, stores it in a shared
 * DoUnion object and moves to the UcardUnion scene. AfterInit wires the list controller, fetches
 * or creates the DoUnion, sets up buttons and sort state, then calls UpdateView. UpdateView
 * empties the list and the SetUcards coroutine builds one entry per card, one per frame. A sort
 * change instead runs SortUcards, which rebinds the existing entries in the new order without
 * instantiating anything. The back button slides both panels off-screen before UcardIndex is
 * loaded.
 */
using C.Ucard.Object;
using Models;
using UnityEngine;
using Utility;
using System.Collections;
using System.Collections.Generic;
using C.Object;

namespace C
{
    public class UcardUnionBaseChoiceController : UcardListBase
    {
        public GameObject goHeadlineBack;
        public GameObject goContents;

        public GameObject goBackButton;

        public GameObject UcardZone;
        public GameObject go_BoxColider;
        public GameObject UcardPrefab;

        public TableListViewController listViewController;

        // Use this for initialization
        public override void AfterInit()
        {
            // User must be set first, since every later step reads User.St.
            User = Singleton<G>.Instance.User;

            listViewController = UcardZone.GetComponent<TableListViewController> ();
            listViewController.SetupScrollAreaButtonEvent (go_BoxColider, false);

            // DoUnion set
            if (doUnion == null)
            {
                // The DoUnion lives in global storage under "UcardDoUnion", so it persists across
                // scene changes and is only created when none is stored yet.
                doUnion = new DoUnion ();
                doUnion.Init ();
            }

            string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName ();
            // Materials chosen earlier are kept only when returning from UcardUnion; arriving from
            // any other scene starts with none.
            if (beforeSceneName != "UcardUnion") {
                doUnion.ClearMaterialUcards ();
            }

            setButtonEvents();

            setupSortButtonObjects();

            updateSortSelectImage (SortKey);

            SetUcardCountLabel (User.St.MaxUcardCount, User.St.CurrentUcardCount);

            UpdateView();
        }

        /// <summary>
        /// Nothing is cached here: each get reads storage again, so a value assigned in AfterInit
        /// is what later gets return.
        /// </summary>
        private DoUnion doUnion{
            get { return Singleton<G>.Instance.Storage.Get("UcardDoUnion") as DoUnion; }
            set { Singleton<G>.Instance.Storage.Set("UcardDoUnion", value);}
        }

        /// <summary>
        /// Updates the view.
        /// </summary>
        public override void UpdateView()
        {
            // Clearing first matters because SetUcards appends, so old entries would otherwise
            // stay ahead of the new ones.
            listViewController.ClearGameObjects ();

            StartCoroutine (SetUcards());
        }

        public override void UpdateViewForSort()
        {
            StartCoroutine (SortUcards());
        }

        public IEnumerator SortUcards()
        {
            yield return null;

            // This uses the same sort call as SetUcards, so the entry at index i is rebound to the
            // i-th card of the new order.
            List<UserCardStructure> ucards = User.St.GetSortedUcards(User.St.Ucards, SortKey, IsAsc);
            UserBattleDeckStructure mainDeck = User.St.GetCurrentDeck(false);

            int index = 0;
            foreach (UserCardStructure ucard in ucards)
            {
                GameObject go = listViewController.GetGameObjectByIndex(index);
                // Entries still being built by SetUcards are waited for, then rebound in the new order.
                while (go == null)
                {
                    yield return null;
                    go = listViewController.GetGameObjectByIndex(index);
                }

                UnitObject uo = go.GetComponent<UnitObject>();
                uo.Init(ucard);
                uo.SetSortKey(SortKey);
                uo.UpdateView();

                // The main deck is checked first, so a card also in another deck shows only the
                // main-deck marker.
                if (mainDeck.DeckData.ContainsValue(ucard.Id))
                {
                    uo.UpdateMainDeckParty();
                }
                else if (User.St.GetDeckUcardKeys(false).Contains(ucard.Id))
                {
                    uo.UpdateDeckParty();
                }

                index = index + 1;

                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Sets the ucards.
        /// </summary>
        /// <returns>The ucards.</returns>
        public IEnumerator SetUcards()
        {
            yield return null;

            List<UserCardStructure> ucards = User.St.GetSortedUcards(User.St.Ucards, SortKey, IsAsc);
            UserBattleDeckStructure mainDeck = User.St.GetCurrentDeck(false);
            foreach(UserCardStructure ucard in ucards)
            {
                GameObject go = GetInstantiate(UcardPrefab);

                UnitObject uo = go.GetComponent<UnitObject>();

                // AddListGameObject returns the entry's slot, which is passed to SetPosition
                // below.
                int position = listViewController.AddListGameObject(go);

                uo.Init(ucard);
                uo.SetSortKey(SortKey);
                uo.SetPosition (position, listViewController);
                uo.UpdateView();
                
                if (mainDeck.DeckData.ContainsValue(ucard.Id))
                {
                    uo.UpdateMainDeckParty();
                }
                else if (User.St.GetDeckUcardKeys(false).Contains(ucard.Id))
                {
                    uo.UpdateDeckParty ();
                }

                // The click handler is bound by method name, so renaming choiceBaseCard breaks
                // card selection.
                SetButtonEvent (go, "OnClick", gameObject, "choiceBaseCard", true);

                // Yielding after each card spreads instantiation over frames, one entry per frame.
                yield return null;
            }

            yield return null;
        }

        public void choiceBaseCard(GameObject go)
        {
            UnitObject uo = go.GetComponent<UnitObject>();
            UserCardStructure ucard = uo.GetStructure();
            // The main card is stored in the shared DoUnion before the scene change, so it
            // outlasts this scene.
            doUnion.SetMainUcard(ucard);
            StartCoroutine(ChangeScene("UcardUnion", "default"));
        }

        private void setButtonEvents()
        {
            string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName ();
            // The slide-in animation plays only when arriving from UcardIndex.
            if( beforeSceneName == "UcardIndex" )
            {
                MoveFromLeft (goHeadlineBack, string.Empty,string.Empty, 0, 0, 0f, 0.4f);
                MoveFromRight (goContents, string.Empty,string.Empty, 0, 0, 0f, 0.4f);
            }

            // Back is routed through onClickBtn_Slide, which animates before the scene changes.
            SetButtonEvent (goBackButton, "OnClick", gameObject, "onClickBtn_Slide", true);
        }
        private void goBack(GameObject go)
        {
            StartCoroutine(ChangeScene("UcardIndex", string.Empty));
        }

        private void onClickBtn_Slide (GameObject button)
        {
            MoveToLeft(goHeadlineBack,string.Empty,string.Empty, -330, 0, 0f, 0.4f);
            // Only this tween is given the method name ChangeSceneCall and the scene UcardIndex.
            MoveToRight(goContents,"ChangeSceneCall","UcardIndex", 330, 0, 0f, 0.4f);
        }

        /// <summary>
        /// This receives the scene name that the tween in onClickBtn_Slide was given.
        /// </summary>
        void ChangeSceneCall(string sceneName){
            StartCoroutine (ChangeScene (sceneName, string.Empty));
        }
    }
}
