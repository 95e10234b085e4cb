/*
 * Shows one library card in detail, chosen by the list index that the library scene stored under
 * DetailViewSortIndex. On setup it builds compoleteCardList from the cards the user has completed,
 * keyed by each card's index in CardStructure.AllNoEnemies. It then fills labels and icons, starts
 * asset bundle loads for the card art and the animated unit sprite, and collects the card's voice
 * clips. Swiping, or calling nextCard_Right or nextCard_Left, moves to the adjacent completed
 * card, wrapping at either end, by storing the new index and reloading this same scene. The back
 * button stores the page holding the current index so the library reopens on that page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;
using Models;
using System.Linq;

namespace C
{
	public class InfoUnitLibraryShow : drataLorSceneBehaviour
	{
		/// <summary>
		/// Storage keys shared with InfoUnitLibrary, which writes the sort index and reads the page
		/// number.
		/// </summary>
		public const string CURRENT_PAGE_NUM = "CurrentPageNum";
		public const string DETAIL_SORT_INDEX = "DetailViewSortIndex";
		public const string DETAIL_SORT_LIST = "DetailViewSortList";
		
		
		public GameObject cardName;
		public GameObject comment;
		public GameObject typeIcon;
		public GameObject typeRank;
		public GameObject BtnBack;
		public GameObject HeadlineBack;
		public GameObject CardImage;
		public GameObject BattleUnit;
		public GameObject VoiceButton;
		public GameObject UnitNumber;

		private CardStructure modelCard;
		private SceneInfoStructure sceneInfo;
		/// <summary>
		/// Index into CardStructure.AllNoEnemies. It doubles as the key into compoleteCardList.
		/// </summary>
		private int viewIndex;
		private const int MAX_VOICE_COUNT = 4;
		/// <summary>
		/// Holds only the non-null voice infos, so its count is between 0 and MAX_VOICE_COUNT.
		/// </summary>
		private List<AssetBundleInfoStructure> abInfoList;
		public bool animationStarted = false;
		/// <summary>
		/// Last value of floor(Time.time)/5 at which the unit image was reloaded.
		/// </summary>
		public double animationCountr = 0;
		/// <summary>
		/// Filled in ascending index order. The navigation methods treat key enumeration order as
		/// card order.
		/// </summary>
		private Dictionary<int, CardStructure >compoleteCardList;
		private UnityEngine.Vector3 touchPosition;
		private UnityEngine.Vector3 touchRemovePosition;

		override public void AfterInit()
		{
			this.sceneInfo				= SceneInfoStructure.Get(GetCurrentSceneName());
			
			int sortIdx = Utility.Singleton<Utility.G>.Instance.Storage.Get<int>(InfoUnitLibraryShow.DETAIL_SORT_INDEX, 0);
			this.viewIndex = sortIdx;
			
			List<CardStructure> sortList = CardStructure.AllNoEnemies();

			compoleteCardList = new Dictionary<int, CardStructure>();

			for (int i = 0; i < sortList.Count; i++)
			{
				if(Utility.Singleton<Utility.G>.Instance.User.St.IsCompoleteCard(sortList[i]))
				{
					compoleteCardList.Add(i, sortList[i]);
				}
			}

			CardStructure tempCard = compoleteCardList[viewIndex];
			
			if (tempCard == null) 
			{
				StartCoroutine(base.ChangeScene("InfoUnitLibrary"));
				return ;
			}
			this.modelCard				= tempCard;

			if (this.modelCard.IsEnemy)
			{
				this.VoiceButton.SetActive(false);
			}
			
			renderCardData();
			renderCardImage();
			initVoiceList();
			setButtonEvents();
			setCardNumber();
		}

		public void setCardNumber()
		{
			// Pads ViewId to three digits; for example, 7 becomes "No. 007".
			UnitNumber.GetComponent<UILabel>().text = string.Format("No. {0:000}", modelCard.ViewId);	
		}
		
		/// <summary>
		/// While animationStarted is set, this reloads the unit image once per 5-second boundary.
		/// At Time.time 10.3, the floor is 10, 10%5 is 0, and 10/5=2 differs from the counter, so
		/// it redraws and stores 2. Later frames in that second match 2 and skip, and the next
		/// redraw happens at 15.
		/// </summary>
		public override void OnUpdate()
		{
			if(animationStarted && Math.Floor(Time.time)%5 == 0 && Math.Floor(Time.time)/5 != animationCountr){
				animationCountr = Math.Floor(Time.time)/5;
				_renderUnitImage();
			}
		}
		
		void setCardRankIconScale()
		{	var localScale = this.typeRank.transform.localScale;
			// Width comes from the atlas sprite's outer width; an outer width of 100 gives an x
			// scale of 70.
			localScale.x   =  this.typeRank.GetComponent<UISprite>().GetAtlasSprite().outer.width * 0.7f;
			this.typeRank.transform.localScale = localScale;
		}
		
		void setButtonEvents()
		{
			SetButtonEvent(this.VoiceButton, 	"OnClick", 	gameObject,	"startVoice");
			SetButtonEvent(this.BtnBack, 		"OnClick", 	gameObject, 	"onClickBtnBack");
		}
		
		void initVoiceList()
		{
			abInfoList = new List<AssetBundleInfoStructure>();
			
			AssetBundleInfoStructure abInfo	= null;
			
			// The switch maps i to the four voice fields, so MAX_VOICE_COUNT must match that
			// count.
			for(int i = 0; i < MAX_VOICE_COUNT; i++) {
				switch(i) {
					case 0:	abInfo = this.modelCard.Voice1AbInfo;	break;
					case 1:	abInfo = this.modelCard.Voice2AbInfo;	break;
					case 2:	abInfo = this.modelCard.Voice3AbInfo;	break;
					case 3:	abInfo = this.modelCard.Voice4AbInfo;	break;
				}
				
				if (abInfo != null)
				{
					abInfoList.Add(abInfo);
				}
			}
		}
		
		public void startVoice()
		{
			var vc = this.VoiceButton.GetComponent<BoxCollider>();
			// The voice button stays disabled until playVoiceCallback runs after the clip length
			// has elapsed.
			vc.enabled = false;

			if (this.modelCard.Voice1AbInfo == null)
			{
				return;
			}

			if (abInfoList.Count == 0)
			{
				noVoice();
				return;
			}

			// Picks one voice uniformly. The int overload of Range excludes its maximum, so rnd is
			// always a valid list index.
			int rnd = UnityEngine.Random.Range(0, abInfoList.Count);
			var abInfo = abInfoList[rnd];
			
			AssetBundleRequestManager<UnityEngine.AudioClip> abLoader = new AssetBundleRequestManager<UnityEngine.AudioClip>(abInfo);

			//----------[ 正常になったURLでのリクエスト結果判定 ]--------------------
			abLoader.SetCallback((UnityEngine.AudioClip audio) =>
			{
				if(audio == null)
				{
					noVoice();
					return;
				}
	
				SoundManager.Instance.StopSE();
				SoundManager.Instance.PlayVoice(audio);
				// Re-enables the button once the clip's length in seconds has passed.
				Invoke("playVoiceCallback", audio.length);
			});

			StartCoroutine(abLoader.Load());
		}
		
		void playVoiceCallback()
		{
			var vc = this.VoiceButton.GetComponent<BoxCollider>();
			vc.enabled = true;
		}
		
		void noVoice()
		{
			SoundManager.Instance.StopSE();
			SoundManager.Instance.PlaySE("SE018");
		}
		
		void renderCardImage()
		{
			_renderCardImage();
			_renderUnitImage();
		}
		
		void _renderCardImage()
		{
			AssetBundleInfoStructure abInfo = this.modelCard.Image480x480AbInfo;
			
			if (abInfo == null)
			{
				return;
			}
			
			AssetBundleRequestManager<UnityEngine.Texture2D> abLoader = new AssetBundleRequestManager<UnityEngine.Texture2D>(abInfo);
			
			//----------[ 正常になったURLでのリクエスト結果判定 ]--------------------
			abLoader.SetCallback((UnityEngine.Texture2D texture) => {
				if(texture == null)
				{
					return ;
				}
				UnityEngine.GameObject cardImage = this.CardImage.transform.FindChild("Image").gameObject;
				SetUITexture(cardImage, texture);
			});

			StartCoroutine(abLoader.Load());
		}
		
		void _renderUnitImage()
		{
			var moveSetting = this.modelCard.MoveSetting;
			var defPos		= BattleUnit.transform.localPosition;
			
			// Applies the card's magnification before the material loads, so the container is
			// sized even when loading fails.
			BattleUnit.transform.FindChild("UnitImage").localScale = new UnityEngine.Vector3((float)moveSetting.UnitMagnification,(float)moveSetting.UnitMagnification,(float)1.0);
			
			AssetBundleInfoStructure abInfo = this.modelCard.DotImagesAssetBundleInfo;
			
			if (abInfo == null)
			{
				return ;
			}
			
			AssetBundleRequestManager<UnityEngine.Material> abLoader = new AssetBundleRequestManager<UnityEngine.Material>(abInfo);
			
			//----------[ 正常になったURLでのリクエスト結果判定 ]--------------------
			abLoader.SetCallback((UnityEngine.Material material) => {
				if(material == null)
				{
					return ;
				}
				UnityEngine.GameObject powerArea = BattleUnit.transform.FindChild("UnitImage/Image").gameObject;
				
				// Once the material loads, this starts the sprite animation, moves its parent to
				// the card's configured center, and scales it again by the same magnification.
				SetUISpriteAnimation(powerArea, material, abInfo, 5, "wait");
				
				UnityEngine.Vector3 _defPos			= powerArea.transform.parent.localPosition;
				_defPos.x							= (float)this.modelCard.MoveSetting.CenterPositionX;
				_defPos.y							= (float)this.modelCard.MoveSetting.CenterPositionY;
				powerArea.transform.parent.localPosition = _defPos;
				powerArea.transform.parent.localScale = new UnityEngine.Vector3((float)this.modelCard.MoveSetting.UnitMagnification,(float)this.modelCard.MoveSetting.UnitMagnification,1f);
				powerArea.SetActive(true);
			});

			StartCoroutine(abLoader.Load());
		}
		
		void renderCardData()
		{
			UpdateText(this.HeadlineBack.transform.FindChild("Label").GetComponent<UILabel>(), this.sceneInfo.HeaderText);
			
			UpdateText(this.cardName, this.modelCard.Name);
			UISprite typeIconSprite = this.typeIcon.GetComponent<UISprite>();
			typeIconSprite.spriteName = this.modelCard.Type.IconSpriteName;
			
			UpdateText(this.comment, this.modelCard.Comment);

			UISprite rankSprite = this.typeRank.GetComponent<UISprite>();
			rankSprite.spriteName = this.modelCard.Rank.RateImageSpriteName;
			
			setCardRankIconScale();
		}
		
		void onClickBtnBack()
		{
			
			// Converts the global index to a 1-based page of 16, matching InfoUnitLibrary's
			// perPage. For example, index 35 gives 35/16=2, which is page 3.
			int currentNo			= (int)(this.viewIndex / 16) + 1;
			Utility.Singleton<Utility.G>.Instance.Storage.Set(CURRENT_PAGE_NUM,			currentNo);
		
			StartCoroutine(base.ChangeScene("InfoUnitLibrary", "default"));
		}
		
		public void nextCard_Right()
		{
			for (int i = 0; i < compoleteCardList.Count; i++)
			{
				// Finds the current key's position and takes the next key, or the first key when
				// the current one is last. For example, keys 2, 5, 9 with viewIndex 9 give 2.
				int key = compoleteCardList.Keys.ElementAt(i);
				if (this.viewIndex == key 
				   && i != compoleteCardList.Count - 1)
				{
					this.viewIndex = compoleteCardList.Keys.ElementAt(i + 1);
					break;
				}
				else if (this.viewIndex == key 
						&& i == compoleteCardList.Count - 1)
				{
					this.viewIndex = compoleteCardList.Keys.ElementAt(0);
					break;
				}
			}
			NextCard(viewIndex);
		}
		
		public void nextCard_Left()
		{
			for (int i = 0; i < compoleteCardList.Count; i++)
			{
				int key = compoleteCardList.Keys.ElementAt(i);
				if (this.viewIndex == key 
				   && i != 0)
				{
					this.viewIndex = compoleteCardList.Keys.ElementAt(i - 1);
					break;
				}
				else if (this.viewIndex == key 
						&& i == 0)
				{
					// At the first key this wraps to the last. For example, keys 2, 5, 9 with
					// viewIndex 2 give 9.
					this.viewIndex = compoleteCardList.Keys.ElementAt(compoleteCardList.Count - 1);
					break;
				}
			}
			NextCard(viewIndex);
		}
		
		void NextCard(int index)
		{
			// Moving to another card reloads this scene, so AfterInit rebuilds everything from the
			// stored index.
			Utility.Singleton<Utility.G>.Instance.Storage.Set(DETAIL_SORT_INDEX, index);
			StartCoroutine(ChangeScene("InfoUnitLibraryShow", "default"));
		}

		public void TouchStart2()
		{
			UnityEngine.Vector3 mousePosition	= UnityEngine.Input.mousePosition;
			// Recorded in world space so TouchRemove2 can compare horizontal movement.
			this.touchPosition					= UnityEngine.Camera.main.ScreenToWorldPoint(mousePosition);
		}


		public void TouchRemove2()
		{
			UnityEngine.Vector3 mousePosition	= UnityEngine.Input.mousePosition;
			this.touchRemovePosition				= UnityEngine.Camera.main.ScreenToWorldPoint(mousePosition);

			// A release more than 0.2 world units left of the press moves to the next card, and
			// more than 0.2 right moves to the previous one. Smaller moves do nothing.
			if ((touchPosition.x - 0.2f ) > touchRemovePosition.x)
			{
				nextCard_Right();
			}
			else if ((touchPosition.x + 0.2f ) < touchRemovePosition.x)
			{
				nextCard_Left();
			}
		}
	}
}
