/*
 * Shows one skill slot of a card, holding either a user skill or a card ability, in a two-column
 * grid with a name, a level and a background that depends on the skill type. The caller picks the
 * content with Initialize or Initialize2. It then calls SkillViewSetup to set the type and place
 * the button with its background hidden, and finally UpdateSkillView or UpdateBlankSkillView to
 * reveal it. Only UpdateSkillView binds the click, and OnClicked prefers the skill over the
 * ability. skillType must be "active" or "passive", because every background lookup indexes a
 * two-entry table.
 */
using System;
using System.Collections.Generic;
using Models;
using UnityEngine;

namespace C.Ucard.Object
{
	public class SkillButton : drataLorBehaviour
	{
		public const string SKILL_TYPE_ACTIVE = "active";
		public const string SKILL_TYPE_PASSIVE = "passive";
		public event ClickSkillButtonHandler clickHandler;
		public event ClickCardAbilityButtonHandler clickHandler2;
		public Transform ParentTransform { get; set; }
		public int PositionKey { get; set; }
		public string skillType { get; set; }
		/// <summary>
		/// Whichever of these two is non-null decides which click event fires and which name is
		/// shown.
		/// </summary>
		private UserCardSkillStructure skillStructure;
        private CardAbilityStructure cardAbilityStructure;

        /// <summary>
        /// Two columns 160 apart: key 3 gives 2 + 160 * 1 = 162.
        /// </summary>
        public float PositionX {
            get {
                float originX = 2f;
                float gapX = 160f;
                int positionKey2 = PositionKey % 2;
                return originX + gapX * positionKey2;
            }
        }

        /// <summary>
        /// Rows are 38 apart, and passive slots start 16 lower: passive key 3 gives 28 - 38 * 1 =
        /// -10.
        /// </summary>
        public float PositionY {
            get {
                float originY = 44f;
                float gapY = -38f;
                if (skillType == SKILL_TYPE_PASSIVE) {
                    originY = 28;
                }
                int positionKey2 = PositionKey / 2;
                return originY + positionKey2 * gapY;
            }
        }

		public void OnClicked()
		{
            // A button with neither structure set ignores the click.
            if(skillStructure != null) {
                clickHandler(this, skillStructure);
            } else if(cardAbilityStructure != null) {
                clickHandler2(this, cardAbilityStructure);
            }
		}

		public void Initialize(UserCardSkillStructure Structure, Transform BaseTransform , int index)
		{
			this.skillStructure = Structure;
			this.ParentTransform = BaseTransform;
			this.PositionKey  = index;
		}

        public void Initialize2(CardAbilityStructure Structure, Transform BaseTransform, int index)
        {
            this.cardAbilityStructure = Structure;
            this.ParentTransform = BaseTransform;
            this.PositionKey = index;
        }

		public void SkillViewSetup(Transform BaseTransform, string skillType, int index)
		{
			this.ParentTransform = BaseTransform;
			this.PositionKey = index;
			this.skillType = skillType;
			
			// Any skillType other than the two constants throws KeyNotFoundException here.
			UISprite backgroundObject = base.gameObject.transform.FindChild("Background").gameObject.GetComponent<UISprite>();
			backgroundObject.spriteName = this.getSkillBackGroundBlankSpriteName()[this.skillType];

			GameObject backgroundSprite = base.gameObject.transform.FindChild("Background").gameObject;

            // Hidden until UpdateSkillView or UpdateBlankSkillView switches it back on.
            backgroundSprite.SetActive(false);

            this.Appear();
		}

		public void Appear()
		{
			Vector3 scale = base.transform.localScale;
			base.transform.parent = ParentTransform;
			base.transform.localScale = scale;
			base.transform.localPosition = new Vector3(PositionX, PositionY, 0f);
		}

		public void UpdateSkillView()
		{
            // Abilities carry no level, so the level labels are filled only for user skills.
            if(this.skillStructure != null) {
                this.updateSkillLevel();
            }
			this.updateSkillName();
			this.updateBackgroundSprite();
		}
		
		public void UpdateBlankSkillView()
		{
			this.updateBlankSkillName();
			this.updateBlankBackgroundSprite();
		}

        /// <summary>
        /// Tolerates a missing "Free" child, unlike the other lookups here, which call .gameObject
        /// directly.
        /// </summary>
        public void updateFreeLabel()
        {
            Transform freeTransform = base.gameObject.transform.FindChild("Free");
            if (freeTransform != null)
            {
                freeTransform.gameObject.SetActive(true);
            }
        }

		private void updateSkillLevel()
		{
			GameObject levelRoot = base.gameObject.transform.FindChild("Level").gameObject;
			UpdateText(levelRoot.transform.FindChild ("Description").gameObject, "Lv.");
			UpdateText(levelRoot.transform.FindChild ("Level").gameObject, this.skillStructure.Level.ToString());
		}

		private void updateBlankSkillName()
		{

			GameObject nameObject = base.gameObject.transform.FindChild("SkillName").gameObject;
			UpdateText(nameObject, "スキル継承可能");
		}

        private void updateSkillName()
        {
            GameObject nameObject = base.gameObject.transform.FindChild("SkillName").gameObject;
            if (skillStructure != null)
            {
                UpdateText(nameObject, skillStructure.Skill.Name);   
            }
            else
            {
                UpdateText(nameObject, cardAbilityStructure.Name);
            }         
        }

		private void updateBackgroundSprite()
		{
			UISprite backgroundObject = base.gameObject.transform.FindChild("Background").gameObject.GetComponent<UISprite>();
			backgroundObject.spriteName = this.getSkillBackGroundSpriteName()[this.skillType];
			// Full opacity together with the click binding marks a filled slot. The blank variant
			// is dimmed to 0.3 and never binds OnClicked.
			backgroundObject.alpha = 1f;
			GameObject backgroundSprite = base.gameObject.transform.FindChild("Background").gameObject;

			backgroundSprite.SetActive(true);
			
			// Routes the object's own OnClick to OnClicked. Because only this path binds it, blank
			// slots raise no click through this binding.
			SetButtonEvent(base.gameObject, "OnClick", base.gameObject, "OnClicked");
		}
		
		private void updateBlankBackgroundSprite()
		{
			UISprite backgroundObject = base.gameObject.transform.FindChild("Background").gameObject.GetComponent<UISprite>();
			backgroundObject.spriteName = this.getSkillBackGroundSpriteName()[this.skillType];
			backgroundObject.alpha = 0.3f;
			GameObject backgroundSprite = base.gameObject.transform.FindChild("Background").gameObject;
			
			backgroundSprite.SetActive(true);
		}

		/// <summary>
		/// The table is rebuilt on every call, and both tables map active and passive to the same
		/// two sprite names.
		/// </summary>
		protected Dictionary<string, string> getSkillBackGroundSpriteName()
		{
			Dictionary<string, string> skillBackGroundCorrespondTable = new Dictionary<string, string>();
			skillBackGroundCorrespondTable.Add (SKILL_TYPE_ACTIVE, "UcardShowActive");
			skillBackGroundCorrespondTable.Add (SKILL_TYPE_PASSIVE, "UcardShowAbility");
			return skillBackGroundCorrespondTable;
		}

		protected Dictionary<string, string> getSkillBackGroundBlankSpriteName()
		{
            Dictionary<string, string> skillBackGroundCorrespondTable = new Dictionary<string, string>();
            skillBackGroundCorrespondTable.Add (SKILL_TYPE_ACTIVE, "UcardShowActive");
            skillBackGroundCorrespondTable.Add (SKILL_TYPE_PASSIVE, "UcardShowAbility");
            return skillBackGroundCorrespondTable;
		}

		public Dictionary<string, string> GetSkillIconName()
		{
			Dictionary<string, string> skillIcons = new Dictionary<string, string>();
			skillIcons.Add(SKILL_TYPE_ACTIVE, "IconActive");
			skillIcons.Add(SKILL_TYPE_PASSIVE, "IconPassive");
			return skillIcons;
		}

        /// <summary>
        /// Reveals a "LeaderOnlyText" child; nothing in this class hides it again.
        /// </summary>
        public void ShowLeaderOnlyText()
        {
            GameObject leaderText = base.gameObject.transform.FindChild("LeaderOnlyText").gameObject;
            leaderText.SetActive(true);
        }
	}
}
