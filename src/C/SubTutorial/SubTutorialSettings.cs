/*
 * Holds the fixed table of sub-tutorials and picks the one to play for a scene. A Settings object
 * scans the table once, at construction. It picks the first entry for the scene whose completion
 * key the user has not finished, or the first entry for the scene when forced. When a story
 * finishes, FinishSubTutorial sends that entry's key in an update model. It then runs the queued
 * finish actions only if the update reports success. Setting supplies the scene to load after a
 * forced end.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;
using Models;
using System;

namespace C.SubTutorial
{
    public class Setting
    {
        public string SceneName;
        public string StoryClassName;
        /// <summary>
        /// Completion key. It is matched against the user's completed keys and set on the update
        /// model when the sub-tutorial finishes.
        /// </summary>
        public string FlgKeyName;
        /// <summary>
        /// Optional scene to load after a forced end; leaving it empty means SceneName is loaded
        /// again.
        /// </summary>
        public string CustomChangeSceneName;

        public Setting(
            string sceneName,
            string storyClassName,
            string flgKeyName,
            string customChangeSceneName = ""
        )
        {
            SceneName = sceneName;
            StoryClassName = storyClassName;
            FlgKeyName = flgKeyName;
            CustomChangeSceneName = customChangeSceneName;
        }

        /// <summary>
        /// For example, the UItemIndex entry returns "Mypage", while FriendIndex, which has no
        /// custom name, returns "FriendIndex".
        /// </summary>
        public string GetChangeSceneName()
        {
            if (
                string.IsNullOrEmpty(CustomChangeSceneName)
            )
            {
                return SceneName;
            }
            else
            {
                return CustomChangeSceneName;
            }
        }
    }

    /// <summary>
    /// サブチュートリアルリストクラス
    /// </summary>
    public class Settings
    {
        #region Instance Variables
        /// <summary>
        /// Defaults to true and becomes false only when the scan finds an entry. CurrentSetting is
        /// meaningful only when this is false.
        /// </summary>
        public bool IsNotSubTutorial;
        // 現在のリストのインデックス
        private int playingSettingListIndex;

        // SubTutorial List
        private List<Setting> _settings = new List<Setting>()
        {
            // ソシャゲ部トップ隠し要素
            new Setting("Mypage", "Mypage01", "first_mypage", "Mypage"),

            // ソシャゲ部
            new Setting("FriendIndex", "FriendIndex01", "friend_index"),

            // フレンド贈り物
            new Setting("FriendGift", "FriendGift01", "friend_gift"),
            new Setting("FriendGiftGive", "FriendGiftGive01", "friend_gift_give"),

            // 悪魔管理
            new Setting("UcardOrganize", "UcardOrganize01", "ucard_organize2"),

            // クエスト
            new Setting("QuestIndex", "Quest02", "second_QuestShow"),
            new Setting("QuestConfirm", "Quest01", "ucard_organize1"),
            new Setting("QuestConfirm", "Quest03", "uitem_organize1"),

            // アイテム管理
            new Setting("UItemIndex", "UItemIndex01", "uitem_index", "Mypage"),
            new Setting("UItemCompoundList", "UItemCompoundList01", "uitem_compound_list"),
            new Setting("UItemOrganize", "UItemOrganizeList01", "uitem_organize_list"),

            // 悪魔王国
            new Setting("UcardUnion", "UcardUnion01", "ucard_union"),
            new Setting("UcardUnionEvoSelect", "UcardUnionEvo01", "ucard_union_evo"),
            new Setting("UcardShow", "UcardShow01", "ucard_show")
        };

        /// <summary>
        /// Actions waiting for a successful completion update. They stay queued across failed
        /// attempts and run with the next success on this same object.
        /// </summary>
        private List<Action> afterFinishActions = new List<Action>();

        #endregion
        #region Constructor
        public Settings(string sceneName, bool isForce)
        {
            // Only the forced path logs the scene name before scanning.
            Logger.Log("-------------------sceneName: " + sceneName);
            searchAndSetListIndex(sceneName, isForce);
        }

        public Settings(string sceneName)
        {
            searchAndSetListIndex(sceneName, false);
        }
        #endregion

        #region Private Properties
        private int allSettingsCount
        {
            get { return _settings.Count; }
        }

        private User user
        {
            get { return G.Instance.User; }
        }

        private List<string> completedSubtutorialKeys
        {
            get { return user.St.CompletedSubtutorialKeys; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Scans in table order and stops at the first match. For example, "QuestConfirm" has two
        /// entries, Quest01 at index 6 and Quest03 at index 7. If "ucard_organize1" is completed,
        /// index 7 is chosen; when forced, index 6 is always chosen.
        /// </summary>
        private void searchAndSetListIndex(string sceneName, bool isForce)
        {
            IsNotSubTutorial = true;
            for (int i = 0; i < allSettingsCount; i++)
            {
                Setting setting = _settings[i];
                if (setting.SceneName != sceneName)
                {
                    continue;
                }
                if (
                    !isForce &&
                    completedSubtutorialKeys.Contains(setting.FlgKeyName)
                )
                {
                    continue;
                }
                // With no match, this line never runs, so the index keeps its default of 0.
                playingSettingListIndex = i;
                IsNotSubTutorial = false;
                break;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// 現在のリストのインデックス
        /// </summary>
        public int CurrentSettingListIndex
        {
            get { return playingSettingListIndex; }
        }

        /// <summary>
        /// 現在のsetting取得ゲッター
        /// </summary>
        public Setting CurrentSetting
        {
            // If no entry matched, the index is still 0 and this returns the first table entry, so
            // callers check IsNotSubTutorial first.
            get { return _settings[CurrentSettingListIndex]; }
        }

        /// <summary>
        /// サブチュートリアルを閉じる場所で、完了フラグの更新
        /// </summary>
        public void FinishSubTutorial(Action action)
        {
            // The action is queued before the update starts, so it runs only inside the success
            // callback.
            afterFinishActions.Add(action);
            var stModel = new UpdateSubTutorial();
            stModel.Init();
            stModel.St.SubTutorialCompleteFlgKey = CurrentSetting.FlgKeyName;
            // The update runs as a coroutine on G.Instance, so it continues independently of the
            // story component.
            G.Instance.StartCoroutine(
                stModel.Process(
                    (bool result) =>
                    {
                        // On failure nothing runs, and the "SubTutorialBeginEndProcess" flag set
                        // by the caller stays true.
                        if (result)
                        {
                            foreach (var a in afterFinishActions)
                            {
                                a.Invoke();
                            }
                            afterFinishActions.Clear();
                            // Clears the flag that endSubTutorial and ForseEndSubTutorial set to
                            // true before starting the update.
                            G.Instance.Storage.Set("SubTutorialBeginEndProcess", false);
                        }
                    }
                )
            );
        }
        #endregion
    }
}
