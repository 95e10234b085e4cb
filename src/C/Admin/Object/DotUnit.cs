/*
 * List row that shows a card's animated dot sprite. UpdateImage loads the card's dot asset bundle;
 * the load callback places and scales the sprite from the card's MoveSetting, hides the loading
 * mark, and starts ChangeAnimation. That coroutine cycles the sprite through wait, attack, wait
 * and move motions while AnimationLoop stays true. Each Set…Motion method sets the frame prefix,
 * frame rate and loop settings, then restarts the animation.
 */
using UnityEngine;
using System;
using System.Collections;

using C.NewQuestBattle.Util;
using Utility;
using Models;

using UIScripts;
using C.Object;

namespace C.Admin.Object
{
	public class DotUnit : ListObjectBase
	{
		public GameObject CardImage;

		protected CardStructure Structure;

		protected GameObject cachedAtlasGo;

		UISpriteAnimation spriteAnimation;

		/// <summary>
		/// Checked once per cycle of ChangeAnimation. Init sets it to true; setting it to false
		/// ends the loop after the current cycle.
		/// </summary>
		public bool AnimationLoop;

		public Utility.Server.AssetBundleRequestManager<Material> abRequest
		{
			get;
			protected set;
		}

		public void Init(CardStructure st)
		{
			Structure = st;
			AnimationLoop = true;
			// Hidden until the asset bundle callback has set up the sprite.
			CardImage.SetActive(false);
		}

		public CardStructure GetStructure()
		{
			return Structure;
		}

		public void UpdateView()
		{
			toggleListLabelRender(true);
		}

		public void UpdateImage()
		{
			StartCoroutine(requestAssetBundle());
		}

		private IEnumerator requestAssetBundle()
		{
			StartCoroutine(visNowLoading(true));

			if(Structure == null)
			{
				yield break;
			}

			// Cards without dot image info load nothing and start no animation.
			var abInfo = Structure.DotImagesAssetBundleInfo;
			if (abInfo == null)
			{
				yield break;
			}

			abRequest = new Utility.Server.AssetBundleRequestManager<Material>(abInfo);
			abRequest.SetCallback((Material material) =>
				{
					if (material == null)
					{
						return;
					}
					// The sprite starts on the wait frames at the AttackWaitFrame rate.
					SetUISpriteAnimation(CardImage, QuestBattleResourceManager.GetInstance().GetMaterial(abInfo.Id), abInfo, Structure.MoveSetting.AttackWaitFrame, "wait");
					var tmpVector3 = CardImage.transform.localPosition;
					tmpVector3.x = Structure.MoveSetting.CenterPositionX;
					tmpVector3.y = Structure.MoveSetting.CenterPositionY;
					CardImage.transform.localPosition = tmpVector3;
					// UnitMagnification scales the parent on x and y only.
					CardImage.transform.parent.localScale  = new Vector3(Structure.MoveSetting.UnitMagnification, Structure.MoveSetting.UnitMagnification, 1.0f); 
					G.Instance.StartCoroutine(visNowLoading(false));
					CardImage.SetActive(true);

					spriteAnimation = CardImage.GetComponent<UISpriteAnimation>();
					SetWaitMotion();
					// Started on G.Instance, so the loop runs on that object rather than on this
					// row.
					G.Instance.StartCoroutine(ChangeAnimation());
				});

			G.Instance.StartCoroutine(abRequest.Load());

		}

		public override void OnUpdate()
		{
		}

		/// <summary>
		/// First waits for spriteAnimation, which only the load callback sets. Each cycle lets the
		/// current motion finish, then plays wait, attack, wait and move in turn. A looping move is
		/// left running for one second before the next cycle starts.
		/// </summary>
		public IEnumerator ChangeAnimation()
		{
			while(AnimationLoop)
			{
				while(spriteAnimation == null)
				{
					yield return null;
				}

				if(spriteAnimation.loop)
				{
					SetWaitMotion();
				}
				else
				{
					while(spriteAnimation.isPlaying)
					{
						yield return null;
					}
					SetWaitMotion();
				}

				while(spriteAnimation.isPlaying)
				{
					yield return null;
				}

				SetAttackMotion();

				while(spriteAnimation.isPlaying)
				{
					yield return null;
				}

				SetWaitMotion();

				while(spriteAnimation.isPlaying)
				{
					yield return null;
				}

				SetMoveMotion();

				if(!spriteAnimation.loop)
				{
					while(spriteAnimation.isPlaying)
					{
						yield return null;
					}
				}
				else
				{
					yield return new WaitForSeconds(1f);
				}
			}
		}

		/// <summary>
		/// One pass of the attack frames at the AttackFrame rate; isAnimationWait is true only for
		/// this motion.
		/// </summary>
		public void SetAttackMotion(){
			spriteAnimation.isAnimationWait = true;
			spriteAnimation.namePrefix = "attack";
			spriteAnimation.framesPerSecond = Structure.MoveSetting.AttackFrame;
			spriteAnimation.loopCount = 1;
			spriteAnimation.loop = false;
			spriteAnimation.Reset ();
		}

		public void SetMoveMotion(){
			spriteAnimation.isAnimationWait = false;
			spriteAnimation.namePrefix = "move";
			spriteAnimation.framesPerSecond = Structure.MoveSetting.AttackMoveFrame;

			// Teleport plays the move frames once; any other move type loops them.
			if (Structure.MoveSetting.AttackMoveType == "teleport")
			{
				spriteAnimation.loopCount = 1;
				spriteAnimation.loop = false;
			}
			else
			{
				spriteAnimation.loop = true;
			}
			spriteAnimation.Reset ();
		}
		public void SetWaitMotion(){
			spriteAnimation.isAnimationWait = false;
			spriteAnimation.namePrefix = "wait";
			spriteAnimation.framesPerSecond = Structure.MoveSetting.AttackWaitFrame;
			// Wait plays three times and then stops; ChangeAnimation waits for it to stop.
			spriteAnimation.loopCount = 3;
			spriteAnimation.loop = false;
			spriteAnimation.Reset ();
		}

		public bool IsViewableInListView
		{
			get{return ListViewController.IsViewable(Position);}
		}

		private void updateTypeLine()
		{
			var TypeLine_sprite = transform.FindChild("TypeLine").gameObject.GetComponent<UISprite>();
			TypeLine_sprite.spriteName = Structure.Type.TypelineSpriteName;
		}

        /// <summary>
        /// Shows or hides the CardImage/Loading child, and does nothing if that child is absent.
        /// </summary>
        private IEnumerator visNowLoading(bool visFlag)
        {
            Transform imgLoadTrans = transform.FindChild("CardImage/Loading");
            Logger.Log("visNowLoading:"+visFlag+"/"+imgLoadTrans);
            if ( imgLoadTrans )
            {
                GameObject loadImg = imgLoadTrans.gameObject;
                loadImg.SetActive(visFlag);
            }
            yield return null;
        }

		/// <summary>
		/// Shows or hides the optional child named Label.
		/// </summary>
		private void toggleListLabelRender(bool flag)
		{
			Transform listNameLabelTrans = gameObject.transform.FindChild("Label");

			if (listNameLabelTrans != null)
			{
				listNameLabelTrans.gameObject.SetActive(flag);
				
			}
		}

		public GameObject GetCachedAtlasGo()
		{
			return cachedAtlasGo;
		}
	}
}
