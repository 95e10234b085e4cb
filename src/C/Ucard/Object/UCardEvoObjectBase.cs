/*
 * Base for list objects that wrap a master card, exposing its identity, cost, sell price and the
 * minimum values of its stats. Initialize stores the card and parent, then calls the virtual
 * Appear, which reparents while keeping local scale and position. SetCardStructure and
 * SetParentTransform only store their values and do not reparent.
 */
using System;
using Models;
using UnityEngine;

namespace C.Ucard.Object
{
    public class UCardEvoObjectBase : C.Object.ListObjectBase
	{
		protected Transform ParentTransform;
		protected CardStructure Structure;
		
		
		public string Id
		{
			get {
				return this.Structure.Id;
			}
		}
		public int BattlePt
		{
			get {
				return this.Structure.BattlePt;
			}
		}
		/// <summary>
		/// This and the three stats below return the card's minimum values, which do not depend on
		/// any level.
		/// </summary>
		public int Hp
		{
			get {
				return this.Structure.HpMin;
			}
		}
		public int Power
		{
			get {
				return this.Structure.PowerMin;
			}
		}
		public int Defence
		{
			get {
				return this.Structure.DefenceMin;
			}
		}
		public int Heal
		{
			get {
				return this.Structure.HealMin;
			}
		}
		public int MaxLevel {
			get {
				return this.Structure.MaxLevel;
			}
		}
		public string Name
		{
			get {
				return this.Structure.Name;
			}
		}
		public int SellGold
		{
			get {
				return this.Structure.SellGold;
			}
		}
		public CardStructure Card
		{
			get {
				return this.Structure;
			}
		}
		
		
		
		/// <summary>
		/// Reparenting keeps the world transform, so local scale and position are saved first and
		/// restored afterwards. This keeps the object's previous local offset under the new parent.
		/// </summary>
		public virtual void Appear()
		{
			Vector3 scale = base.transform.localScale;
			Vector3 pos = base.transform.localPosition;
			base.transform.parent = ParentTransform;
			base.transform.localScale = scale;
			base.transform.localPosition = pos;
		}
		
		public virtual void Initialize(CardStructure St, Transform BaseTransform)
		{
			this.Structure = St;
			this.ParentTransform = BaseTransform;
			this.Appear();
		}

		public CardStructure GetCardStructure()
		{
			return this.Structure;
		}

		public void SetCardStructure(CardStructure Structure)
		{
			this.Structure = Structure;
		}
		
		public void SetParentTransform(Transform BaseTransform) {
			this.ParentTransform = BaseTransform;
		}
	}
}
