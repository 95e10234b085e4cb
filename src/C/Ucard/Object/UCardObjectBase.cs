/*
 * Keeps one user card and a parent Transform, and exposes the card's stats through read-only
 * properties that read straight from the stored structure, so each of them throws until a
 * structure is set. Initialize stores both values and then calls Appear, which moves the object
 * under the stored parent while keeping its local scale and position. The setters only store
 * values, so a new parent takes effect at the next Appear.
 */
using UnityEngine;
using System;
using Utility;
using Utility.Server;
using Models;
using C.Object;


namespace C.Ucard.Object
{
	/// <summary>
	/// UCard 表示基底オブジェクト
	/// ユーザーの持つカードをベースにした情報を保持するクラス
	/// UCardベースのオブジェクトはこのクラスを継承して拡張していくこと
	/// </summary>
	public class UCardObjectBase : ListObjectBase
	{

		/// <summary>
		/// 親Transform
		/// </summary>
		protected Transform		ParentTransform	= null;

		/// <summary>
		/// カード情報基底クラス
		/// </summary>
		protected UserCardStructure	Structure	= null;

		#region Properties
		public string	Id			{ get { return Structure.Id;		} }
		public int		BattlePt	{ get { return Structure.BattlePt;	} }
		public int		Hp			{ get { return Structure.Hp;		} }
		public int		Power		{ get { return Structure.Power;		} }
		public int		Defence	{ get { return Structure.Defence;	} }
		public int		Heal		{ get { return Structure.Heal;		} }
		public int		level		{ get { return Structure.Level;		} }
		public string	Name		{ get { return Structure.FullName;	} }
		public int		SellGold	{ get { return Structure.SellGold;	} }
		public CardStructure Card	{ get { return Structure.Card; } }
		#endregion Properties

		/// <summary>
		/// 表示時の設定
		/// </summary>
		public virtual void Appear()
		{
			//サイズと、位置の退避
			Vector3 ScaleSize = this.transform.localScale;
			Vector3 LocalPostion = this.transform.localPosition;

			// Assigning parent keeps the world pose and rewrites the local values, which is why
			// they were saved first and are restored below; a null ParentTransform leaves the
			// object at the scene root.
			this.transform.parent = ParentTransform;

			//サイズと位置設定を反映して復帰
			this.transform.localScale = ScaleSize;
			this.transform.localPosition = LocalPostion;

		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="St">Structure of Card.</param>
		/// <param name="BaseTransform">Parent transform.</param>
		public virtual void Initialize(UserCardStructure St, Transform BaseTransform)
		{
			Structure = St;
			ParentTransform = BaseTransform;
			
			// Runs last because Appear reads ParentTransform; being virtual, a subclass override
			// runs at this point too.
			this.Appear();
		}

		public UserCardStructure GetCardStructure()
		{
			return	Structure	;
		}

		public void SetCardStructure( UserCardStructure Structure )
		{
			this.Structure = Structure;
		}

		public void SetParentTransform( Transform BaseTransform )
		{
			ParentTransform = BaseTransform;
		}

	}
}
