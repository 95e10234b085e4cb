/*
 * Fills one helper row of a list from the CachedUserStructure given to Init, which must run before
 * UpdateView or UpdateViewSimple because both read Structure. UpdateView shows gacha points, user
 * level, nickname, the leader card's rank sprite and level, the leader skill name and an ability
 * marker. UpdateViewSimple hides the level and gacha points, prefixes the nickname and shifts the
 * skill area right. Both choose the friend or normal background, set the two skill slot icons and
 * start an asynchronous card image load whose callback applies only the newest request's texture.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;

namespace C.Quest.Object
{
    /// <summary>
    /// 助っ人リストオブジェクトコントローラ
    /// </summary>
	public class HelperObject : C.Object.ListObjectBase
	{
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
		public GameObject UcardUseAbility2;
		public GameObject DotViewArea;
        public GameObject Background;
        public GameObject FriendBackground;
        public GameObject SkillSlots;
        
        /// <summary>
        /// Set by Init and read by every update and loader method, so calling either update before
        /// Init dereferences null.
        /// </summary>
        protected CachedUserStructure Structure;
        /// <summary>
        /// Becomes true after UpdateViewSimple moves the skill area, so later calls on the same row
        /// do not add another 38 to each position.
        /// </summary>
        private bool simpleLayoutShifted;
        /// <summary>
        /// Raised by each loadCardImage call; a callback whose captured value no longer matches
        /// belongs to a superseded request.
        /// </summary>
        private int cardImageLoadSeq;
				
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="st">ユーザ構造体</param>
		public void Init(CachedUserStructure st) {
			this.Structure = st;
		}
		
		public CachedUserStructure GetStructure() {
			return Structure;
		}
		
		/// <summary>
		/// 表示データをアップデートします
		/// </summary>
		public void UpdateView() {
            // ガチャpt
	        GachaPt.GetComponent<UILabel>().text = Structure.GachaPt.ToString();
	        
	        // ユーザレベル
	        UserLevel.GetComponent<UILabel>().text = Structure.Level.ToString();
	        
	        // ニックネーム
	        UserName.GetComponent<UILabel>().text = Structure.Nickname.ToString();
	        
            // The leader card supplies both the rank sprite and the leader skill below.
            CardStructure card = Structure.LeaderUcard.Card;
			
			// 討伐カードタイプアイコン
			string spriteName = card.Rank.RateUcardSpriteName;
			UcardTypeIcon.GetComponent<UISprite>().spriteName = spriteName;
						
			// ユーザカードLメダルレベル
			UcardLevel.GetComponent<UILabel>().text = string.Format("LV：{0}",Structure.LeaderUcard.Level);
            
            // Friends get the friend icon and friend background, and the normal background is
            // hidden; others get the reverse.
            if (Structure.IsFriend)
            {
                FriendIcon.SetActive(true);
                FriendBackground.SetActive(true);
                Background.SetActive(false);
            }
            else
            {
                FriendIcon.SetActive(false);
                FriendBackground.SetActive(false);
                Background.SetActive(true);
            }

			// Only starts the load; the rest of this method runs before the texture arrives.
			loadCardImage();
            
            setSekillIcon();

            LeaderCardSkillStructure lSkill = card.LeaderSkill;
            // Shown as the skill name when the card has no leader skill.
            string lName = "なし"; 
            if (lSkill != null) {
                lName = lSkill.Name;
            }
			// リーダースキル名
			UcardLeaderSkillName.GetComponent<UILabel>().text = lName;
			
			// 使用アビリティ
			if (Structure.LeaderUcard.AbilityIds != null && Structure.LeaderUcard.AbilityIds.Count > 0) {
				// One ability id shows the first marker; two or more show the second. A null or
				// empty list leaves both markers as they were.
				if (Structure.LeaderUcard.AbilityIds.Count == 1) {
					UcardUseAbility.SetActive(true);
					UcardUseAbility2.SetActive(false);
				}
				else {
					UcardUseAbility.SetActive(false);
					UcardUseAbility2.SetActive(true);
				}
			}
		}

        /// <summary>
        /// 表示データを簡易アップデートします（クエストマッチ時の助っ人選択時用）
        /// </summary>
        public void UpdateViewSimple()
        {
            // ガチャpt
            GachaPt.SetActive(false);

            // 絆
            transform.FindChild("static_parts/kizuna_bg").gameObject.SetActive(false);

            // ユーザレベル
            UserLevel.SetActive(false);
            // The static level caption is hidden along with the level value.
            transform.FindChild("static_parts/TxtLv").gameObject.SetActive(false);

            // ニックネーム
            UserName.GetComponent<UILabel>().text = string.Format("討伐者：{0}", Structure.Nickname);

            CardStructure card = Structure.LeaderUcard.Card;

            // 討伐カードタイプアイコン
            string spriteName = card.Rank.RateUcardSpriteName;
            UcardTypeIcon.GetComponent<UISprite>().spriteName = spriteName;

            // ユーザカードLメダルレベル
            UcardLevel.GetComponent<UILabel>().text = string.Format("LV：{0}", Structure.LeaderUcard.Level);

            if (Structure.IsFriend)
            {
                FriendIcon.SetActive(true);
                FriendBackground.SetActive(true);
                Background.SetActive(false);
            }
            else
            {
                FriendIcon.SetActive(false);
                FriendBackground.SetActive(false);
                Background.SetActive(true);
            }

            loadCardImage();

            setSekillIcon();

            LeaderCardSkillStructure lSkill = card.LeaderSkill;
            string lName = "なし";
            if (lSkill != null)
            {
                lName = lSkill.Name;
            }
            UcardLeaderSkillName.GetComponent<UILabel>().text = lName;

            // Moving the skill name, skill slots and frame right by 38 fills the space left by the
            // hidden level and gacha points. The shift is applied only once per row.
            if (simpleLayoutShifted)
            {
                return;
            }
            simpleLayoutShifted = true;
            // Example: a skill name at x 100 moves to x 138 on the first call and stays there on
            // later calls.
            Vector3 skillPos = UcardLeaderSkillName.transform.localPosition;
            skillPos.x += 38;
            UcardLeaderSkillName.transform.localPosition = skillPos;

            skillPos = SkillSlots.transform.localPosition;
            skillPos.x += 38;
            SkillSlots.transform.localPosition = skillPos;

            skillPos = transform.FindChild("static_parts/FrameBg").localPosition;
            skillPos.x += 38;
            transform.FindChild("static_parts/FrameBg").localPosition = skillPos;
        }

        private void loadCardImage() {
        	// Example: two quick updates give seq 1 and 2; when the first texture arrives the
        	// counter is 2, so it is dropped.
        	int seq = ++cardImageLoadSeq;
        	AssetBundleInfoStructure abInfo = null;
			abInfo = Structure.LeaderUcard.Card.Image128x128AbInfo;
			// Without bundle info no request starts, and the image and loading indicator are left
			// unchanged.
			if (abInfo == null) {
				return;
			}
			AssetBundleRequestManager<Texture2D> req = new AssetBundleRequestManager<Texture2D>(abInfo);
			req.SetCallback((texture) => {
				// A null texture or a stale request leaves the current image and loading indicator
				// in place.
				if (texture == null || seq != cardImageLoadSeq) {
					return;
				}

				SetUITexture(UcardImage, texture);
				visNowLoading(false);
				
			});
			// The coroutine runs on G.Instance, not on this row.
			G.Instance.StartCoroutine(req.Load(null, false, true));
        }
        
        private void visNowLoading(bool visFlag) {
			Loading.SetActive(visFlag);        	
        }
        
        private void setSekillIcon() {

            GameObject skill1 = SkillSlots.transform.FindChild("skillslot1").gameObject;
            GameObject skill2 = SkillSlots.transform.FindChild("skillslot2").gameObject;
            GameObject noUse = SkillSlots.transform.FindChild("noUse").gameObject;
            
            // Only the first two user skills are read; extra entries are ignored and missing ones
            // keep the "Blank" sprite.
            List<UserCardSkillStructure> skills = Structure.LeaderUcard.Uskills;
            
            string spriteName1 = "Blank";
            string spriteName2 = "Blank";
            for (int i = 0; i < skills.Count; i++)
            {
                if (i == 0)
                {
                    spriteName1 = skills[i].Skill.SkillIcon;
                }
                else if (i == 1)
                {
                    spriteName2 = skills[i].Skill.SkillIcon;
                }
            }
            //スキル2のスキャルが上がってない
            if (Structure.LeaderUcard.MaxUskillCount < 2)
            {
                skill2.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
                noUse.SetActive(true);
            }
            else
            {
                skill2.GetComponent<UISprite>().color = new Color(1f, 1f, 1f);
                noUse.SetActive(false);
            }
            skill1.GetComponent<UISprite>().spriteName = spriteName1;
            skill2.GetComponent<UISprite>().spriteName = spriteName2;
        }
	}
}
