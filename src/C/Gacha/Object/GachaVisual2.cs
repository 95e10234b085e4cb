/*
 * Shows a featured card on the gacha screen, with its picture, comment, name, rank and element
 * icons. Init looks up the card by id, clears the pick-up texture, shows the Loading child and,
 * when bundle info is given, prepares a texture load whose callback fills PicUpImage and sets
 * loadOK. UpdateView shows the panels, writes the texts and icons, and starts a second bundle load
 * for the card's dot sprite material. That load sets up a looping "wait" animation and makes its
 * parent clickable. A click switches to a one-shot "attack" animation, and OnUpdate switches back
 * to "wait" once it stops.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Utility;
using Server = Utility.Server;
using Models;

namespace C.Gacha.Object
{
	public class GachaVisual2 : C.Object.ListObjectBase
	{
		public GameObject PicUpImage;
		public GameObject TextField;
		public GameObject CardStatus;
		public GameObject Elements;
		public GameObject CardName;
		public GameObject Rank;
		private GameObject DotImg;
		/// <summary>
		/// True while OnUpdate should check whether the current animation has stopped so it can
		/// restore the wait loop.
		/// </summary>
		private bool AttackNow;
		
		private Models.UserStructure user{get;set;}
		private string Comment = string.Empty;
		private Models.CardStructure ViewCardStructure; 
		private Utility.Server.AssetBundleRequestManager<Texture2D> abRequest{get;set;}
		private Utility.Server.AssetBundleRequestManager<Material> abRequest_dot{get;set;}
		/// <summary>
		/// Set only by the texture callback and only for a non-null texture; UpdateImage skips the
		/// load once it is true.
		/// </summary>
		public bool loadOK;
		public bool dotloadOK;

		/// <summary>
		/// True only after both the picture and the dot material have arrived non-null.
		/// </summary>
		public bool AllLoadOk
		{
			get {
				return (loadOK && dotloadOK);
			}
		}
		
		public void Init (string cardId,Models.AssetBundleInfoStructure abInfo,string comment)
		{
			user = Singleton<G>.Instance.User.St;
			ViewCardStructure = CardStructure.Get(cardId);
			visNowLoading(true);
			
			// Requires the path "dot/img" under CardStatus; the dot callback and both animation
			// methods use this object.
			DotImg = CardStatus.transform.FindChild("dot/img").gameObject;
			
			if (PicUpImage.GetComponent<UITexture>() != null)
			{
				PicUpImage.GetComponent<UITexture>().mainTexture = null;
			}

			if (abInfo != null)
			{
				abRequest = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
				abRequest.SetCallback((Texture2D texture)=>{
					if(texture==null)return;
					SetUITexture(PicUpImage,texture);
					loadOK = true;
				});
			}

			Comment = comment;
			PicUpImage.SetActive(false);
			CardStatus.SetActive(false);
			TextField.SetActive(false);
		}

		public void UpdateView ()
		{
			PicUpImage.SetActive(true);
			CardStatus.SetActive(true);
			TextField.SetActive(true);
			updateGachaDesc();
			setUpGachaDatas();
		}
		
		public IEnumerator UpdateImage ()
		{
			
			// If loadOK is already true, both the load and the hiding of the Loading child are
			// skipped.
			if (!loadOK)
			{
				yield return Singleton<G>.Instance.StartCoroutine(requestAssetBundle());
				visNowLoading(false);
			}	
			
			yield return null;
		}
		
		private IEnumerator requestAssetBundle()
		{
			if (abRequest == null) yield break;
			yield return Singleton<G>.Instance.StartCoroutine(abRequest.Load(null,false,true));
		}
		
		private void updateGachaDesc()
		{
			UpdateText(TextField,Comment);
			UpdateText(CardName,ViewCardStructure.Name);
			Rank.GetComponent<UISprite>().spriteName = ViewCardStructure.Rank.RateIconSpriteName;
			Elements.GetComponent<UISprite>().spriteName = ViewCardStructure.Type.IconSpriteName;
		}
		
		private void visNowLoading(bool visFlag){
			var trans = transform.FindChild ("Loading");
			if (trans) {
				var go = trans.gameObject;
				go.SetActive(visFlag);
			}
		}

		private void setUpGachaDatas()
		{
			LoadDotImage();
		}
		
		private void LoadDotImage()
		{

				Models.AssetBundleInfoStructure abInfo = ViewCardStructure.DotImagesAssetBundleInfo;
				// Without dot bundle info, dotloadOK stays false, so AllLoadOk stays false and
				// PlayAttackAnime does nothing.
				if (abInfo == null) return;
				abRequest_dot = new Utility.Server.AssetBundleRequestManager<Material>(abInfo);
				abRequest_dot.SetCallback((Material material)=>{
					if(material==null)return;
					SetUISpriteAnimation(DotImg,material,abInfo,ViewCardStructure.MoveSetting.AttackWaitFrame,"wait");
					Vector3 localPosition = DotImg.transform.localPosition;
					localPosition.x = ViewCardStructure.MoveSetting.CenterPositionX;
					localPosition.y = ViewCardStructure.MoveSetting.CenterPositionY;
					DotImg.transform.localPosition = localPosition;
					dotloadOK = true;
					AttackNow = true;
					GameObject target = DotImg.transform.parent.gameObject;
					// A 64 by 64 collider on the dot's parent lets clicks reach PlayAttackAnime
					// through SetButtonEvent.
					BoxCollider collider = target.AddComponent<BoxCollider>();
					collider.size = new Vector3(64,64,1);
					SetButtonEvent(target, "OnClick", gameObject, "PlayAttackAnime",false);

				});
				// The material load is started but not awaited, so UpdateView returns before the
				// dot appears.
				Singleton<G>.Instance.StartCoroutine(abRequest_dot.Load(null,false,true));
		}

		public void  PlayAttackAnime()
		{
			if(dotloadOK)
			{
				UISpriteAnimation anim = DotImg.GetComponent<UISpriteAnimation>();
				// The attack starts only while the prefix begins with "wait", so clicks during an
				// attack are ignored.
				if(anim.namePrefix.IndexOf("wait") == 0) {
					anim.loop = false;
					anim.namePrefix = "attack";
					anim.framesPerSecond = ViewCardStructure.MoveSetting.AttackFrame;
					anim.Reset ();
					AttackNow = true;
				}
			}
		}

		public override void OnUpdate()
		{
			if (AttackNow)
			{
				UISpriteAnimation anim = DotImg.GetComponent<UISpriteAnimation>();
				
				// When the non-looping attack stops playing, the looping wait animation returns at
				// AttackWaitFrame frames per second and checking stops.
				if(!anim.isPlaying) {
					anim.loop = true;
					anim.namePrefix = "wait";
					anim.framesPerSecond = ViewCardStructure.MoveSetting.AttackWaitFrame;
					anim.Reset ();
					AttackNow = false;
				}
			}
		}
	}
}
