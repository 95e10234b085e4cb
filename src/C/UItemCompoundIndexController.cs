/*
 * Lists every compound formula as a row, marks each as producible or not through
 * updateCompoundItem, and opens the UItemCompound scene when a row is tapped. Before leaving, it
 * saves the list's scroll offset in G.Instance.Storage, and setCompoundItems restores that offset
 * on return, so the list comes back where the user left it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using C.UItem.Object;
using Models;
using Utility;
using C.Object;

namespace C
{
	public class UItemCompoundIndexController : UItemCompoundBase 
	{
		
		public GameObject UIRoot;
		public GameObject UIInner;
		public GameObject UitemNum;
		public GameObject BackBnt;
		public GameObject CompoundItemPrefab;
		User user;

		public ListViewControllerBase listViewController; 

		/// <summary>
		/// Baseline y for the scroll offset; setCompoundItems replaces it with this object's local
		/// y before it is used.
		/// </summary>
		float listStartPos = 20f;
		/// <summary>
		/// Storage key for the saved scroll offset, written by showDetail and read by
		/// setCompoundItems.
		/// </summary>
		const string COMPOUNDLIST_START_INDEX = "compoundlist_start_index" ;

		private void initUpdateTargetRef(){
		}

		public void Awake()
		{
			this.initUpdateTargetRef();
		}

		public override void AfterInit()
		{
			listViewController = UIInner.GetComponent<VirticalListViewController>() ;
			user = G.Instance.User;

			//--- データベースのインスタンス化
			if (null == updateCompoundItem) 
			{
				// Created only when the base class has none, then shared with the UItemCompound
				// scene through SelectedFormula.
				updateCompoundItem = new ExcecuteProduction();
				updateCompoundItem.Init();
			}
			
			// メインメニューへのリンク
			SetButtonEvent(this.BackBnt, "OnClick", this.gameObject, "BackPage", false);
			
			UpdateView();
		}
		

		private void BackPage()
		{
			StartCoroutine(ChangeScene("Mypage"));
		}

		public override void OnUpdate()
		{
		}
		
		public void UpdateView()
		{
			setUitemNum();
			StartCoroutine (this.setCompoundItems ());
		}

		void setUitemNum()
		{
			int max = user.St.MaxUitemCount;
			int now = user.St.GetAllUitems().Count;
			UitemNum.GetComponent<UILabel>().text = string.Format("{0}/{1}", now, max);
		}
		IEnumerator setCompoundItems()
		{
			listStartPos = this.gameObject.transform.localPosition.y ;
			if ( G.Instance.Storage.Get( COMPOUNDLIST_START_INDEX ) != null )
			{
				// Example: baseline 0 and a saved offset 300 move the list to y = 300.
				float tapStoryIdx = (float)G.Instance.Storage.Get( COMPOUNDLIST_START_INDEX ) ;
				Vector3 pos = UIInner.transform.localPosition ;
				pos.y = listStartPos + tapStoryIdx;
				UIInner.transform.localPosition = pos ;
				Vector4 clipRange = UIInner.GetComponent<UIPanel>().clipRange;
				// The clip window is shifted the opposite way by the same amount, so the visible
				// area follows the moved content.
				clipRange.y = clipRange.y - tapStoryIdx;
				UIInner.GetComponent<UIPanel>().clipRange = clipRange;
			}
			// The offset is applied one frame before any rows are added.
			yield return null;
			UserStructure userStructure = G.Instance.User.St;
			List<FormulaStructure> formulas = FormulaStructure.All ();

			foreach( FormulaStructure formula in formulas )
			{
				GameObject go = GetInstantiate(CompoundItemPrefab);
				CompoundItemObject cio = go.GetComponent<CompoundItemObject>();
				listViewController.AddListGameObject( go );
				
				FormulaElement product = formula.GetProduction();
				FormulaElement.ElementType productType = product.GetElementType();

				// The three handled types run identical code; rows of any other type are added but
				// never initialised or given a click event.
				switch(productType)
				{
				case FormulaElement.ElementType.ITEM:
					cio.Init(formula);
					if( updateCompoundItem.CanProduce(formula) ){
						cio.SetGeneratable(true);
					}else{
						cio.SetGeneratable(false);
					}
					cio.UpdateView();
					this.SetButtonEvent(cio.gameObject, "OnClick", this.gameObject, "showDetail", true) ;
					break ;
				case FormulaElement.ElementType.CARD:
					cio.Init(formula);
					if( updateCompoundItem.CanProduce(formula) ){
						cio.SetGeneratable(true);
					}else{
						cio.SetGeneratable(false);
					}
					cio.UpdateView();
					this.SetButtonEvent(cio.gameObject, "OnClick", this.gameObject, "showDetail", true) ;
					break ;
				case FormulaElement.ElementType.EQUIP:
					cio.Init(formula);
					if( updateCompoundItem.CanProduce(formula) ){
						cio.SetGeneratable(true);
					}else{
						cio.SetGeneratable(false);
					}
					cio.UpdateView();
					this.SetButtonEvent(cio.gameObject, "OnClick", this.gameObject, "showDetail", true) ;
					break ;
				}

				// Builds one row per frame.
				yield return null;
			}
			yield return null;
		}

		void showDetail( GameObject go ){
			// Saves how far the list has scrolled from its baseline; setCompoundItems adds it back
			// on return.
			var tmpY = UIInner.transform.localPosition.y - listStartPos;
			G.Instance.Storage.Set( COMPOUNDLIST_START_INDEX, tmpY );
			updateCompoundItem.SelectedFormula = go.GetComponent<CompoundItemObject>().GetFormula();
			StartCoroutine(ChangeScene("UItemCompound"));
		} 


	}
}
