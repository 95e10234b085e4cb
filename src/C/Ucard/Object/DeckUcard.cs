/*
 * Places a card in one of five fixed slots of a deck view and fills in its stat labels, type icon
 * and dot-image animation from a user card. Initialize stores the card and slot key, and
 * CardViewSetup then reparents and positions the object through Appear. UpdateDeckCardView reads
 * the stored card, so Initialize must run first. The dot image arrives asynchronously:
 * renderDotImage starts an asset bundle load coroutine, and the sprite is set up only in its
 * callback. Clicks are passed with the stored card to clickHandler subscribers, and the leader
 * badge is toggled separately.
 */
using System;
using Models;
using UnityEngine;
using Utility.Server;

namespace C.Ucard.Object
{
	public class DeckUcard : drataLorBehaviour
	{
		public event ClickDeckUcardButtonHandler clickHandler;
		public Transform ParentTransform { get; set; }
		public int PositionKey { get; set; }
		private bool loaded = false;
		private UserCardStructure ucardStructure {  get; set; }

		/// <summary>
		/// Maps the slot key to a fixed local X. Any key other than 2 to 5, including 1, gives 0.
		/// Slots 2 and 5 mirror each other at -100 and 100.
		/// </summary>
		public float PositionX {
			get {
				float value = 0f;
				switch (this.PositionKey) {
					case 1:
					default:
                    value = 0f;
						break;
					case 2:
                    value = -100f;
						break;
					case 3:
                    value = 60f;
						break;
					case 4:
                    value = -60f;
						break;
					case 5:
                    value = 100f;
						break;
				}
				return value;
			}
		}

		/// <summary>
		/// With PositionX the slots are: 1 at (0,-100), 2 at (-100,-50), 5 at (100,-50), 3 at
		/// (60,56) and 4 at (-60,56). Any other key falls through to Y 0.
		/// </summary>
		public float PositionY {
			get {
				float value = 0f;
				switch (this.PositionKey) {
					case 1:
						value = - 100f;
						break;
					case 2:
						value = - 50f;
						break;
					case 5:
						value = - 50f;
						break;
					case 3:
						value = 56f;
						break;
					case 4:
						value = 56f;
						break;
				}
				return value;
			}
		}

        /// <summary>
        /// Handlers receive the stored card directly, so they need not call GetStructure.
        /// </summary>
        public void OnClicked()
        {
            this.clickHandler(this, this.ucardStructure);
        }

		public void Initialize(UserCardStructure Structure, Transform BaseTransform, int index)
		{
			this.ucardStructure = Structure;
			this.PositionKey = index;
		}

		public void CardViewSetup(Transform BaseTransform, int index)
		{
			this.ParentTransform = BaseTransform;
			this.PositionKey = index;
			this.Appear();
		}

		public void Appear()
		{
			// Assigning transform.parent keeps the world transform, which would change the local
			// scale under a differently scaled parent. Saving and restoring the local scale keeps
			// the prefab's own size.
			Vector3 scale = base.transform.localScale;
			base.transform.parent = ParentTransform;
			base.transform.localScale = scale;
			base.transform.localPosition = new Vector3(PositionX, PositionY, 0f);
		}

		public void UpdateDeckCardView()
		{
			// Every lookup below uses a fixed child name under "Status", and a missing child makes
			// .gameObject throw.
			GameObject parametersRoot = base.gameObject.transform.FindChild("Status").gameObject;
			int hp = this.ucardStructure.Hp;
			GameObject hpObject = parametersRoot.transform.FindChild("Hp").gameObject;
			UpdateText(hpObject, hp.ToString());

			int lv =  this.ucardStructure.Level;
			GameObject lvObject = parametersRoot.transform.FindChild("Lv").gameObject;
			UpdateText(lvObject, lv.ToString());

			int power = this.ucardStructure.Power;
			GameObject attackObject = parametersRoot.transform.FindChild("Power").gameObject;
			UpdateText(attackObject, power.ToString());

			int defence = this.ucardStructure.Defence;
			GameObject defenceObject = parametersRoot.transform.FindChild("Defence").gameObject;
			UpdateText(defenceObject, defence.ToString());

			int heal = this.ucardStructure.Heal;
			GameObject healObject = parametersRoot.transform.FindChild("Heal").gameObject;
			UpdateText(healObject, heal.ToString());

			int rarity = this.ucardStructure.BattlePt;
			// The "Cost" label shows BattlePt; the local name rarity does not change what is
			// written.
			GameObject rarityObject = parametersRoot.transform.FindChild("Cost").gameObject;
			UpdateText(rarityObject, rarity.ToString());

			string typeIconSpriteName = this.ucardStructure.Card.Type.IconSpriteName;
			GameObject typeIconObject = parametersRoot.transform.FindChild("TypeIcon").gameObject;
			typeIconObject.GetComponent<UISprite>().spriteName = typeIconSpriteName;
			typeIconObject.SetActive(true);

            GameObject spriteObject = base.gameObject.transform.FindChild("CardImage").gameObject;


			spriteObject.SetActive(true);
			
			this.renderDotImage();
		}

		private void renderDotImage()
		{
			CardStructure ucardStructureCard = this.ucardStructure.Card;
			AssetBundleInfoStructure abInfo = ucardStructureCard.DotImagesAssetBundleInfo;
			
			// A card without dot-image bundle info leaves CardImage/Sprite showing whatever it
			// already had.
			if (abInfo == null) {
				return;		
			}
			
			AssetBundleRequestManager<Material> ss = new AssetBundleRequestManager<Material>(abInfo);
			// Runs once the load coroutine delivers the material. A null material leaves the
			// sprite untouched; otherwise the animation is set up with the card's AttackMoveFrame.
			ss.SetCallback(delegate(Material material) {
				
				if (material == null) {
					return;	
				}
				GameObject cardImage = base.transform.FindChild("CardImage/Sprite").gameObject;
				SetUISpriteAnimation(cardImage, material, abInfo, ucardStructureCard.MoveSetting.AttackMoveFrame);
				cardImage.SetActive(true);
			});

            StartCoroutine(ss.Load());
		}

        /// <summary>
        /// The badge is a child named "Leader"; this method and HideLeaderSprite only switch it on
        /// or off.
        /// </summary>
        public void AppearLeaderSprite()
        {
            GameObject sprite = base.gameObject.transform.FindChild("Leader").gameObject;
            sprite.SetActive(true);

        }
        public void HideLeaderSprite()
        {
            GameObject sprite = base.gameObject.transform.FindChild("Leader").gameObject;
            sprite.SetActive(false);
        }

        public UserCardStructure GetStructure()
        {
            return this.ucardStructure;
        }
	}
}
