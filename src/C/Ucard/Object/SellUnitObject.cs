/*
 * Represents one card in a sell-list grid, positioned from PositionKey and labelled with its sale
 * gold. init stores the card, key and parent, and UpdateView then places the object and writes the
 * label. Clicks are reported with the stored card to clickHandler subscribers.
 */
using System;
using C.Object;
using Models;
using UnityEngine;
using Utility.Server;

namespace C.Ucard.Object
{
	public class SellUnitObject : UCardObjectBase
	{
		public event ClickSellUnitHandler clickHandler;
		public const string MAIN_DECK_TEXT_COLOR = "f4a460";
		public const string DECK_TEXT_COLOR = "b0e0e6";
		public int PositionKey;
		public bool isSelected;
		/// <summary>
		/// PositionX steps the column back by this count, while PositionY divides by a literal 5
		/// rather than reading this field.
		/// </summary>
		public int UcardWidthCount = 5;

		public void init(UserCardStructure St, int Index, Transform BaseTransform)
		{
			this.Structure = St;
			this.PositionKey = Index;
			this.ParentTransform = BaseTransform;
		}

		public void UpdateView()
		{
			this.Appear();
			this.UpdateDefaultListLabels();
		}

		private void OnClicked()
		{
			Logger.Log("clicked");
			this.clickHandler(this, this.Structure);
		}

		public override void Appear()
		{
			Vector3 scale = base.transform.localScale;
			base.transform.parent = base.ParentTransform;
			base.transform.localScale = scale;
			base.transform.localPosition = new Vector3(PositionX, PositionY, 0f);
		}

		public void UpdateDefaultListLabels()
		{
			this.UpdateSellGoldLabel();
		}

		public void UpdateSellGoldLabel()
		{
			UILabel costLabel = base.transform.FindChild("Label").gameObject.GetComponent<UILabel>();
			// isSelected is read only here, so a change of selection shows only after this method
			// runs again.
			if (this.isSelected) {
				costLabel.text = this.SellGold.ToString() + ":selected";
			} else {
				costLabel.text = this.SellGold.ToString();
			}
		}

        public void UpdateCardImage(string SpriteName)
        {
            GameObject spriteObject = base.transform.FindChild("CardImage").gameObject.transform.FindChild("Sprite").gameObject;
            UISprite sellUnitSprite = spriteObject.GetComponent<UISprite>();
            sellUnitSprite.spriteName = SpriteName;
        }

		public Vector3 TruePosition
		{
			get {
				return new Vector3(PositionX, PositionY, PositionZ);
			}
		}

		/// <summary>
		/// Column is PositionKey, pulled back by UcardWidthCount until it fits in a row. Example: key
		/// 6 gives -180 + 60 * 1 = -120.
		/// </summary>
		public float PositionX
		{
			get {
				float originX = -180f;
				float gapX = 60f;
				int column = this.PositionKey;
				int rowBreak = 6;
				while (column >= rowBreak) {
					column -= this.UcardWidthCount;
				}
				return originX + gapX * column;
			}
		}

		/// <summary>
		/// Keys 1 to 5 form the first row at 150 - 68 = 82, and keys 6 to 10 the second at 14. C#
		/// integer division truncates toward zero, so key 0 also lands in the first row.
		/// </summary>
		public float PositionY
		{
			get {
				float originY = 150f;
				float gapY = 68f;
				int row = (this.PositionKey - 1) / 5;
				return originY - gapY * (row + 1);
			}
		}

		/// <summary>
		/// Lower keys get a higher Z: key 1 gives 0 and key 3 gives -2. Only TruePosition uses it,
		/// while Appear places the object at Z 0.
		/// </summary>
		public float PositionZ
		{
			get {
				return 1 - this.PositionKey;
			}
		}
	}
}
