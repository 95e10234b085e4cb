/*
 * Fills one opponent row in a PvP list from the data that Init stores, so Init must come before
 * either view method. UpdateView shows level, name, leader card rank and level, card image, skill
 * slots, leader skill and the party's average level. UpdateViewSimple shows a shorter form with a
 * prefixed name and shifts some parts right once per object. CopyHelperObject lets the UI
 * references come from a HelperObject. The card image loads asynchronously and hides the Loading
 * indicator when it arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;
using Utility;
using Utility.Server;

namespace C.Quest.Object
{
    /// <summary> 
    /// サポーターのバナーに対応するリストブロックと
    /// 全対応のプロフィールブロックの管理元。
    /// ブロックに対応するデータを持つ
    /// </summary> 
    /// 
    public class PvPOpponentObject: C.Object.ListObjectBase
    {
        /******************************************************
         * メンバー変数
         * ***************************************************/
        public GameObject GachaPt;
        public GameObject UcardImage;
        public GameObject UserLevel;
        public GameObject UserName;
        public GameObject UcardLeaderSkillName;
        public GameObject UcardTypeIcon;
        public GameObject FavoriteIcon;
        public GameObject FriendIcon;
        public GameObject Loading;
        public GameObject UcardLevel;
        public GameObject UcardUseAbility;
        public GameObject DotViewArea;
        public GameObject Background;
        public GameObject FriendBackground;
        public GameObject SkillSlots;
        /// <summary>
        /// Set by Init and read by every view method.
        /// </summary>
        protected Models.PvPCacheDataOpponentStructure Structure;
        private bool simpleLayoutShifted;

        /******************************************************
         * メソッド
         * ***************************************************/
        /// <summary>
        /// 受け取ったストラクチャでこのオブジェクトを初期化
        /// </summary>
        /// <param name="st">列挙型受け取りストラクチャ</param>
        public void Init(Models.PvPCacheDataOpponentStructure st)
        {
            // Only stores the data; nothing is redrawn until UpdateView or UpdateViewSimple runs.
            Structure = st;
        }

        /// <summary>
        /// ストラクチャを返す
        /// </summary>
        /// <returns>ストラクチャ</returns>
        public Models.PvPCacheDataOpponentStructure GetStructure()
        {
            return Structure;
          }

        /// <summary>
        /// Takes over the same-named UI references one by one; later view calls write to the
        /// objects referenced here.
        /// </summary>
        public void CopyHelperObject(HelperObject helperObject)
        {

            this.GachaPt = helperObject.GachaPt;
            this.UcardImage = helperObject.UcardImage;
            this.UserLevel = helperObject.UserLevel;
            this.UserName = helperObject.UserName;
            this.UcardLeaderSkillName = helperObject.UcardLeaderSkillName;
            this.UcardTypeIcon = helperObject.UcardTypeIcon;
            this.FavoriteIcon = helperObject.FavoriteIcon;
            this.FriendIcon = helperObject.FriendIcon;
            this.Loading = helperObject.Loading;
            this.UcardLevel = helperObject.UcardLevel;
            this.UcardUseAbility = helperObject.UcardUseAbility;
            this.DotViewArea = helperObject.DotViewArea;
            this.Background = helperObject.Background;
            this.FriendBackground = helperObject.FriendBackground;
            this.SkillSlots = helperObject.SkillSlots;
        }
        /// <summary>
        /// The index is the deck size and the entry is 1/size, so the average is found by
        /// multiplying. The table covers sizes 0 to 6, with NaN at 0.
        /// </summary>
        public static readonly ReadOnlyCollection<double> Reciprocals = new ReadOnlyCollection<double>(new double[] {
        /* 0          1         2          3         4         5         6 */
            double.NaN,1d,      0.5,       1d / 3d,  0.25,     0.2,       1d / 6d,
        });

        /// <summary>
        /// Opoonent情報更新
        /// </summary>
        public void UpdateView()
        {
            this.GachaPt.SetActive(false);
            // Both views hide GachaPt and the kizuna_bg child before filling in the labels.
            this.gameObject.transform.Find("static_parts/kizuna_bg").gameObject.SetActive(false);
            UserLevel.GetComponent<UILabel>().text = Structure.Level.ToString();
            UserName.GetComponent<UILabel>().text = Structure.Nickname.ToString();

            // LeaderUcard.Card supplies the rank sprite used next and the leader skill read below.
            Models.CardStructure card = Structure.LeaderUcard.Card;
            Models.CardRankStructure rank = card.Rank;
            string lankUcardSpriteName = rank.RateUcardSpriteName;
            UcardTypeIcon.GetComponent<UISprite>().spriteName = lankUcardSpriteName;


            UcardLevel.GetComponent<UILabel>().text = string.Format("LV：{0}", Structure.LeaderUcard.Level);
            // Forces the non-friend look: friend icon and friend background off, normal background
            // on.
            FriendIcon.SetActive(false);
            FriendBackground.SetActive(false);
            Background.SetActive(true);

            //ユーザーカード画像
            this.loadCardImage();
            //スキルスロット表示
            this.setSekillIcon();

            Models.LeaderCardSkillStructure leaderSkill = card.LeaderSkill;
            // Falls back to the fixed text when the leader card has no leader skill.
            string leaderSKillTitle = "なし";
            if (leaderSkill != null)
            {
                leaderSKillTitle = leaderSkill.Name;
            }
            UcardLeaderSkillName.GetComponent<UILabel>().text = leaderSKillTitle;

            // Reuses the PvPRank label for the party average and makes it visible.
            var ucardUseAbility = this.transform.FindChild("dynamic_parts/textParts/PvPRank").gameObject;
            ucardUseAbility.SetActive(true);
            // The label has two lines, and the second carries the truncated average.
            ucardUseAbility.GetComponent<UILabel>().text = string.Format("Party\n平均Lv {0}", GetPartyAverageLevel(this.Structure));
        }

        private string GetPartyAverageLevel(Models.PvPCacheDataOpponentStructure opponent)
        {
            int levels = 0;
            opponent.DeckUcards.ForEach((Models.EnemyCardStructure card) =>
            {
                levels += card.Level;
            });
            // Four deck cards at levels 10, 20, 30 and 41 sum to 101; times 0.25 that gives 25.25,
            // which the cast truncates to 25.
            double average = Reciprocals[opponent.DeckUcards.Count] * levels;
            int output = (int)average;
            return output.ToString();
        }


        public void UpdateViewSimple()
        {
            this.GachaPt.SetActive(false);
            this.transform.FindChild("static_parts/kizuna_bg").gameObject.SetActive(false);
            this.UserLevel.SetActive(false);
            this.transform.FindChild("static_parts/TxtLv").gameObject.SetActive(false);
            // Here the name carries a prefix, and the level label and its TxtLv caption are
            // hidden.
            UserName.GetComponent<UILabel>().text = string.Format("討伐者：{0}", Structure.Nickname);

            Models.CardStructure card = Structure.LeaderUcard.Card;

            Models.CardRankStructure rank = card.Rank;
            string lankUcardSpriteName = rank.RateUcardSpriteName;
            UcardTypeIcon.GetComponent<UISprite>().spriteName = lankUcardSpriteName;


            UcardLevel.GetComponent<UILabel>().text = string.Format("LV：{0}", Structure.LeaderUcard.Level);
            FriendIcon.SetActive(false);
            FriendBackground.SetActive(false);
            Background.SetActive(true);

            //ユーザーカード画像
            this.loadCardImage();
            //スキルスロット表示
            this.setSekillIcon();

            Models.LeaderCardSkillStructure leaderSkill = card.LeaderSkill;
            string leaderSKillTitle = "なし";
            if (leaderSkill != null)
            {
                leaderSKillTitle = leaderSkill.Name;
            }
            UcardLeaderSkillName.GetComponent<UILabel>().text = leaderSKillTitle;

            // Adds 38 only on the first call, so a second call on the same object does not move
            // these parts again.
            if (simpleLayoutShifted)
            {
                return;
            }
            simpleLayoutShifted = true;
            // Shifts the leader skill label, the skill slots and FrameBg each 38 units right.
            Vector3 tmpPos = this.UcardLeaderSkillName.transform.localPosition;
            tmpPos.x += 38;
            this.UcardLeaderSkillName.transform.localPosition = tmpPos;

            tmpPos = this.SkillSlots.transform.localPosition;
            tmpPos.x += 38;
            this.SkillSlots.transform.localPosition = tmpPos;

            tmpPos = this.transform.FindChild("static_parts/FrameBg").localPosition;
            tmpPos.x += 38;
            this.transform.FindChild("static_parts/FrameBg").localPosition = tmpPos;
        }

        /// <summary>ユーザーカードの画像読込</summary>
        private void loadCardImage()
        {
            Models.AssetBundleInfoStructure assetBundleInfo = null;
            //ユーザーカードの画像
            assetBundleInfo = Structure.LeaderUcard.Card.Image128x128AbInfo;

            // Without asset bundle info no load starts, and the Loading indicator keeps its
            // current state.
            if (assetBundleInfo == null)
            {
                return;
            }

            var assetBundleTaskMonitor =
                new AssetBundleRequestManager<Texture2D>(assetBundleInfo);
            assetBundleTaskMonitor.SetCallback(
                (Texture2D texture) =>
                {
                    // A null texture leaves Loading visible.
                    if (texture == null)
                    {
                        return;
                    }

                    this.SetUITexture(this.UcardImage, texture);

                    this.visNowLoading(false);
                }
            );
            // Runs on the G singleton's coroutine host rather than on this component.
            Singleton<G>.Instance.StartCoroutine(assetBundleTaskMonitor.Load(null, false, true));
        }

        /// <summary>
        /// ローディング表示を行う
        /// </summary>
        /// <param name="visFlag">ローディング表示フラグ</param>
        private void visNowLoading(bool visFlag)
        {
            Loading.SetActive(visFlag);
        }


        /// <summary>
        /// スキルアイコンを設定
        /// </summary>
        private void setSekillIcon()
        {
            // Expects skillslot1, skillslot2 and noUse children under SkillSlots.
            GameObject leaderSkill1 = SkillSlots.transform.FindChild("skillslot1").gameObject;
            GameObject leaderSkill2 = SkillSlots.transform.FindChild("skillslot2").gameObject;
            GameObject noUse = SkillSlots.transform.FindChild("noUse").gameObject;

            List<Models.UserCardSkillStructure> UcardSkill = Structure.LeaderUcard.Uskills;

            const string emptySkillIconName = "Blank";
            string skill1 = emptySkillIconName;
            string skill2 = emptySkillIconName;
            // Only the first two skills are used; a slot with no skill keeps the Blank sprite.
            for (int i = 0; i < UcardSkill.Count; i++)
            {
                if (i == 0)
                {
                    skill1 = UcardSkill[i].Skill.SkillIcon;
                }
                else if (i == 1)
                {
                    skill2 = UcardSkill[i].Skill.SkillIcon;
                }
            }

            // With one skill, slot 1 gets its icon while slot 2 shows Blank, greyed, with noUse
            // visible. With two or more skills, slot 2 is lit and noUse is hidden.
            if (this.Structure.LeaderUcard.Uskills.Count < 2)
            {
                //スキル枠が解放されていないとき暗くする
                leaderSkill2.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
                noUse.SetActive(true);
            }
            else
            {
                leaderSkill2.GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f);
                noUse.SetActive(false);
            }

            leaderSkill1.GetComponent<UISprite>().spriteName = skill1;
            leaderSkill2.GetComponent<UISprite>().spriteName = skill2;
        }
    }
}
