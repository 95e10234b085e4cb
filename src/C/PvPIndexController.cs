/*
 * Drives the PvP top screen. AfterInit binds four buttons to handlers by name, starts loading the
 * signboard texture and writes the weekly event points. Results and rank table open web views.
 * Battle checks the PvP quest's restrictions, stores the quest in shared storage and calls the
 * opponent-search API, switching scenes only on success. Organize stores a new UpdateDeck under a
 * shared storage key, with this scene as the redirect, before switching to the deck-organize
 * scene.
 */
using UnityEngine;
using Models;
using Utility;
using Utility.Server;

namespace C
{
    /// <summary>
    /// PvPトップ画面のコントローラ
    /// </summary>
    public class PvPIndexController : drataLorSceneBehaviour
    {
        public GameObject ButtonResults;
        public GameObject ButtonBattle;
        public GameObject ButtonOrganize;
        public GameObject ButtonRankTable;
        public GameObject TextWeeklyPoint;
        public GameObject SignboardSprite;
        private Models.User user;

        /// <summary>
        /// Backed by the shared storage entry, so every read fetches it again; the as cast yields
        /// null when that entry holds another type.
        /// </summary>
        private Models.UpdateDeck updateDeck
        {
            get
            {
                return Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi") as Models.UpdateDeck;
            }
            set
            {
                Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value);
            }
        }

        private void UpdateWeeklyPoint()
        {
            UpdateText(this.TextWeeklyPoint, user.St.PvP.EventUser.WeeklyEventPt.ToString());
        }

        private void DrawAssetBundleTexture(
        AssetBundleInfoStructure abInfo,
        GameObject image)
        {
            var assetBundleTaskMonitor =
                new AssetBundleRequestManager<Texture2D>(abInfo);
            assetBundleTaskMonitor.SetCallback(
                (Texture2D texture) =>
                {
                    if (texture == null)
                    {
                        return;
                    }

                    this.SetUITexture(image, texture);
                    int height = texture.height;
                    int width = texture.width;
                    // Scales the image to the texture's pixel size, so a 512x256 texture gives
                    // local scale (512, 256, 1). A null texture leaves the image unchanged.
                    image.transform.localScale = new Vector3(width, height, 1f);
                }
            );
            base.StartCoroutine(assetBundleTaskMonitor.Load(null, true, true));

        }

        private void LoadSignboard()
        {
            var assetBundleInfo =
                AssetBundleInfoStructure.Get(user.St.PvP.SignboardAssetbundleKey);
            this.DrawAssetBundleTexture(assetBundleInfo, this.SignboardSprite);
        }

        public override void AfterInit()
        {
            user = Singleton<G>.Instance.User;

            // Each handler is reached through its method name string, so renaming OnClickResult or
            // the other handlers means changing these strings as well.
            SetButtonEvent(this.ButtonResults, UIButtonMessage.Trigger.OnClick, gameObject, "OnClickResult", true);
            SetButtonEvent(this.ButtonBattle, UIButtonMessage.Trigger.OnClick, gameObject, "OnClickBattle", true);
            SetButtonEvent(this.ButtonOrganize, UIButtonMessage.Trigger.OnClick, gameObject, "OnClickOrganize", true);
            SetButtonEvent(this.ButtonRankTable, UIButtonMessage.Trigger.OnClick, gameObject, "OnClickRankTable", true);

            this.LoadSignboard();
            this.UpdateWeeklyPoint();
        }

        public void OnClickResult(object sender)
        {
            Overlayer.Instance.ShowWebViewWithUrl("html_pvp/record");
        }

        public void OnClickBattle(object sender)
        {
            Models.UserQuestStructure selectedQuest = user.St.GetUQuest(user.St.PvP.QuestKey);
            // Validate shows a popup and stops when any restriction is not cleared; otherwise
            // GoToNextScene continues the flow.
            this.Validate(selectedQuest.Quest);
        }

        public void OnClickOrganize(object sender)
        {
            // The setter stores the new object in shared storage, and each later use reads it back
            // from there, so Init and RedirectScene act on the stored instance.
            this.updateDeck = new UpdateDeck();
            this.updateDeck.Init();
            updateDeck.RedirectScene = "PvPIndex";

            Singleton<G>.Instance.StartCoroutine(ChangeScene("UcardOrganize", "default"));
        }

        public void OnClickRankTable(object sender)
        {
            Overlayer.Instance.ShowWebViewWithUrl("html_pvp/mission_list");
        }


        private void Validate(Models.QuestStructure quest)
        {
            if (!quest.AllRestrictionIsCleared(user.St))
            {
                PopupArea.Instance.Show(FormatText.CAN_NOT_GO_RESTRICTED_QUEST, (System.Action)null);
                return;
            }

            GoToNextScene(quest);
        }

        private void GoToNextScene(Models.QuestStructure quest)
        {
            // Clears any raid boss selection left in storage and stores the chosen quest before
            // the opponent search starts.
            Singleton<G>.Instance.Storage.Remove("SelectedRaidBossBattle");
            Singleton<G>.Instance.Storage.Set("QuestSelectedQuest", quest);
            this.FindPvPOpponent();
        }

        private void FindPvPOpponent()
        {
            var api = new Models.FindOpponent();
            // A false result leaves the player on this screen with no further action.
            StartCoroutine(api.Process((bool result) =>
            {
                if (result)
                {
                    this.ChangeScenePvPOpponent();
                }
            }));
            return;
        }

        private void ChangeScenePvPOpponent()
        {
            Singleton<G>.Instance.StartCoroutine(this.ChangeScene("PvPOpponent", "default"));
        }

    }
}
