/*
 * Shows the evolution screen for one chosen base card: the base card and its evolution target side
 * by side, their stats, the gold cost and the material cards, and runs the evolution when the
 * checks pass. AfterInit reads the card picked on the select scene from shared Storage, wires the
 * buttons and calls UpdateView, whose early steps fill BaseCard and TargetCard for the later ones.
 * The evolve click re-runs CheckEvoStatus, then the gold, deck and facility checks, then
 * FinalAnswer confirms and runs the DoEvolution kept in Storage under "UcardDoEvolution". On
 * success the result becomes a one-entry gacha log, an animation plays, and RedirectToUnionDo
 * hands the log to the Newcomer scene with the select scene as its next scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C
{
	public class UcardUnionEvoBaseController : drataLorSceneBehaviour
	{
		public GameObject BaseCardZone;
		public GameObject TargetCardZone;
		public GameObject MaterialCardZone;
		public GameObject EvoBtn;
		public GameObject NotEvoBtn;
		public GameObject goBackButton;
		public GameObject TextNotLv;
		public GameObject TextGoldNum;
		public GameObject CenterParts;
		public GameObject BottomParts;
		public GameObject TouchGuard;
		public GameObject EffectParts;
		public GameObject BaseCardPrefab;
		public GameObject MaterialPrefab;

		public Models.User User;
		public Models.UserCardStructure BaseCard;
		/// <summary>
		/// Filled by UpdateView; TargetCard stays null when the base card has no evolution entry,
		/// and every later view step and CheckEvoStatus return early in that case.
		/// </summary>
		public Models.CardEvolutionStructure TargetCard;

		/// <summary>
		/// Backed by shared Storage rather than a field, so every reader of the "UcardDoEvolution"
		/// key gets the same DoEvolution object, including the select controller's identical
		/// property.
		/// </summary>
		private Models.DoEvolution doEvolution
		{
			get{
				return Utility.Singleton<Utility.G>.Instance.Storage.Get("UcardDoEvolution") as Models.DoEvolution;
			}
			set{
				Utility.Singleton<Utility.G>.Instance.Storage.Set("UcardDoEvolution",value);
			}
		}

		/// <summary>
		/// useGold is copied from TargetCard in SetCardSatus; isNotLv and isNotHaveMaterial are set
		/// by SetMaterialCards and CheckEvoStatus and block the evolve click.
		/// </summary>
		private int useGold;
		private bool isNotLv;
		private bool isNotHaveMaterial;
		
		/// <summary>
		/// Filled in showUnitAnime and iterated by updateParticle, so it must be filled before the
		/// tween that calls updateParticle starts.
		/// </summary>
		private List<ParticleEmitter> virticalParticle;

		public Object.UnionEvoMaterialListViewController materialListViewController;
		public Models.GachaLogStructure CardGetLog;

		/// <summary>
		/// Creates and initialises a DoEvolution on first use and defaults its base card to the
		/// leader card; a card stored under SELECT_EVO_BASE_CARD then overrides it.
		/// </summary>
		public override void AfterInit()
		{
			materialListViewController = MaterialCardZone.GetComponent<Object.UnionEvoMaterialListViewController>();
			User = Utility.Singleton<Utility.G>.Instance.User;
			if(doEvolution == null){
				doEvolution = new Models.DoEvolution();
				doEvolution.Init();
			}
			if(doEvolution.GetBaseUcard() == null){
				doEvolution.SetBaseUcard(User.St.LeaderUcard);
			}
			if(Utility.Singleton<Utility.G>.Instance.Storage.Get(UcardUnionEvoSelectController.SELECT_EVO_BASE_CARD) != null){
				doEvolution.SetBaseUcard(Utility.Singleton<Utility.G>.Instance.Storage.Get(UcardUnionEvoSelectController.SELECT_EVO_BASE_CARD) as Models.UserCardStructure);
			}else{
				// Without a card picked on the select scene, the scene goes back there and skips
				// the button wiring and drawing below.
				StartCoroutine (this.ChangeScene("UcardUnionEvoSelect", "default"));
				return;
			}
			setButtonEvents ();
			UpdateView ();
		}

		/// <summary>
		/// Order matters: SetBaseCard sets BaseCard and SetEvoCard sets TargetCard, which
		/// SetCardSatus, SetMaterialCards and CheckEvoStatus read.
		/// </summary>
		public void UpdateView(){
			SetBaseCard();
			SetEvoCard();
			SetCardSatus();
			SetMaterialCards();
			CheckEvoStatus();
		}

		public void SetBaseCard(){
			// If the UnitLeft anchor is missing, nothing is drawn and BaseCard is not refreshed
			// from doEvolution either, since the assignment sits inside this check.
			Transform unit = CenterParts.transform.FindChild("UnitLeft");
			if(unit != null){
				GameObject go = GetInstantiate(BaseCardPrefab);
				Ucard.Object.UnionEvoBaseCardObject uo = go.GetComponent<Ucard.Object.UnionEvoBaseCardObject>();
				BaseCard = doEvolution.GetBaseUcard();
				uo.Initialize(BaseCard.Card, unit);
				uo.UpdateStatusLabel();
				uo.UpdateCardImage();
			}
		}
		public void SetEvoCard(){
			// Looked up by the base card's master card id; a null result leaves the right-hand
			// slot empty.
			TargetCard = Models.CardEvolutionStructure.Get(BaseCard.Card.Id);
			if(TargetCard == null){
				return;
			}
			Transform unit = CenterParts.transform.FindChild("UnitRight");
			if(unit != null){
				GameObject go = GetInstantiate(BaseCardPrefab);
				Ucard.Object.UnionEvoBaseCardObject uo = go.GetComponent<Ucard.Object.UnionEvoBaseCardObject>();
				uo.Initialize(TargetCard.Card, unit);
				uo.UpdateStatusLabel();
				uo.UpdateCardImage();
			}
		}
		public void SetCardSatus(){
			GameObject label = BaseCardZone.transform.FindChild("Label").gameObject;
			// The base side shows the owned card's current values, including its level.
			label.transform.FindChild("BaseCost").gameObject.GetComponent<UILabel>().text = BaseCard.BattlePt.ToString();
			label.transform.FindChild("BaseDef").gameObject.GetComponent<UILabel>().text = BaseCard.Defence.ToString();
			label.transform.FindChild("BaseHeal").gameObject.GetComponent<UILabel>().text = BaseCard.Heal.ToString();
			label.transform.FindChild("BaseHp").gameObject.GetComponent<UILabel>().text = BaseCard.Hp.ToString();
			label.transform.FindChild("BaseLv").gameObject.GetComponent<UILabel>().text = BaseCard.Level.ToString();
			label.transform.FindChild("BasePower").gameObject.GetComponent<UILabel>().text = BaseCard.Power.ToString();
			BaseCardZone.transform.FindChild("RankIcon").gameObject.GetComponent<UISprite>().spriteName = BaseCard.Card.Type.IconSpriteName;
			if(TargetCard == null){
				return;
			}
			GameObject label2 = TargetCardZone.transform.FindChild("Label").gameObject;
			Models.CardStructure card = TargetCard.Card;
			// The target side shows the master card's minimum stats and writes no level label.
			label2.transform.FindChild("BaseCost").gameObject.GetComponent<UILabel>().text = card.BattlePt.ToString();
			label2.transform.FindChild("BaseDef").gameObject.GetComponent<UILabel>().text = card.DefenceMin.ToString();
			label2.transform.FindChild("BaseHeal").gameObject.GetComponent<UILabel>().text = card.HealMin.ToString();
			label2.transform.FindChild("BaseHp").gameObject.GetComponent<UILabel>().text = card.HpMin.ToString();
			label2.transform.FindChild("BasePower").gameObject.GetComponent<UILabel>().text = card.PowerMin.ToString();
			TargetCardZone.transform.FindChild("RankIcon").gameObject.GetComponent<UISprite>().spriteName = card.Type.IconSpriteName;
			// Kept for the gold check in onClickBtn_Evo.
			useGold = TargetCard.UseGold;
			TextGoldNum.gameObject.GetComponent<UILabel>().text = useGold.ToString();
		}
		public void SetMaterialCards(){
			if(TargetCard == null){
				return;
			}
			// One material object per entry; MaterialCardNums is read with the same index, so it
			// needs at least as many entries as MaterialCards.
			List<Models.CardStructure> eCard = TargetCard.MaterialCards;
			int ic = eCard.Count;
			materialListViewController.CardNum = ic;
			// Reset here and set when any material has no owned card; CheckEvoStatus can only add
			// to it, never clear it.
			isNotHaveMaterial = false;
			for (int i = 0; i < ic; i++) {
				Models.CardStructure ecard = eCard[i];
				bool havebonus = false;
				GameObject go = GetInstantiate(MaterialPrefab);
				Ucard.Object.GeneralCardObject uo = go.GetComponent<Ucard.Object.GeneralCardObject>();
				// -1 means no owned card matched this material; havebonus then stays false and
				// setEvoParam gets that flag for the slot.
				int mUndex = User.St.GetUcardIndexByCardId(ecard.Id,BaseCard.Id);
				if( mUndex != -1 ){
					havebonus = true;
				}else{
					isNotHaveMaterial = true;
				}
				materialListViewController.AddListGameObject(go);
				uo.Init(ecard);
				uo.SortKey = string.Empty;
				uo.UpdateImage();
				uo.UpdateView();
				uo.setEvoParam(havebonus,TargetCard.MaterialCardNums[i],BaseCard.CardId);		
			}
		}
		/// <summary>
		/// Levels below maxLvup block evolution: with MaxLevel 60, LimitBreakCount 2 and
		/// LimitBreakMaxlvup 5, maxLvup is 60 - 10 = 50, so a level 49 card shows TextNotLv with
		/// 50.
		/// </summary>
		public void CheckEvoStatus(){
			isNotLv = false;
			TextNotLv.SetActive(false);
			if(TargetCard == null){
				return;
			}
			int maxLvup = BaseCard.MaxLevel-(BaseCard.LimitBreakCount*BaseCard.Card.LimitBreakMaxlvup);
			if(BaseCard.Level < maxLvup){
				isNotLv = true;
				TextNotLv.GetComponent<UILabel>().text = string.Format(FormatText.UCARD_UNION_EVO_NOT_LV,maxLvup);
				TextNotLv.SetActive(true);
			}else if(!TargetCard.HaveAllMaterialCards(User.St)){
				isNotHaveMaterial = true;
			}

			// Only enables EvoBtn and hides NotEvoBtn; the opposite state is not set here and
			// comes from the scene's initial layout.
			if(!isNotLv && !isNotHaveMaterial){
				EvoBtn.SetActive (true);
				NotEvoBtn.SetActive (false);
			}
		}

		public void deleteObj(GameObject go){
			Destroy (go);
		}

		/// <summary>
		/// Close callback of the error popup after a failed evolution; returns to the select scene.
		/// </summary>
		public void PushOK(){
			StartCoroutine (this.ChangeScene("UcardUnionEvoSelect", "default"));
		}
		
		public GameObject GetMaterialCardObject(int Index){
			return null;
		}

		/// <summary>
		/// Called by name through iTween's onstart in showUnitAnime, so its name and string
		/// parameter must stay as they are.
		/// </summary>
		public void startSE(string se){
			SoundManager.Instance.PlaySE(se);
		}

		/// <summary>
		/// Buttons dispatch by method name, so renaming onClickBtn_Fade or onClickBtn_Evo breaks
		/// this wiring.
		/// </summary>
		private void setButtonEvents()
		{
			SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickBtn_Fade", true);

			//進化させる
			SetButtonEvent(EvoBtn, "OnClick", this.gameObject, "onClickBtn_Evo", true);
		}

		private void onClickBtn_Fade(GameObject button)
		{
			StartCoroutine (ChangeScene("UcardUnionEvoSelect", "default"));
			return;
		}
		private void onClickBtn_Evo(GameObject button)
		{
			// Raised first to block further touches; each later refusal popup lowers it again, and
			// from FinalAnswer on the confirmation and process callbacks own it.
			TouchGuard.SetActive(true);
			CheckEvoStatus();
			if(isNotLv || isNotHaveMaterial){
				return;
			}
			// With too little gold the popup offers a jump to the UcardSell scene or a plain
			// close.
			if(User.St.Gold < useGold){
				PopupArea.Instance.Show2(
					"ゴールド不足です。悪魔を売却してゴールドを増やしてください。","悪魔売却へ",
					()=>{
						StartCoroutine (ChangeScene("UcardSell",string.Empty));
						return;
					},"戻る",
					()=>{
						return;
					});
				TouchGuard.SetActive(false);
				return;
			}
			
			// Ids matched against BaseCard.Id below, using the same list source as the select
			// scene's facility check.
			List<string> KibouIds = User.St.GetFacilityOwnerCardIds();
			Models.UserBattleDeckStructure deck = Utility.Singleton<Utility.G>.Instance.User.St.GetCurrentDeck();
			// The base card is checked against the current deck and then against any deck, with
			// the same message.
			if (deck.IsPositionedUcard(BaseCard)) {
				PopupArea.Instance.Show(
					"ベース悪魔がパーティ編成中の為、パーティ編成から外してください。",
					null);
				TouchGuard.SetActive(false);
				return;
			}
			if(User.St.IsDeckUcard(BaseCard)){
				PopupArea.Instance.Show(
					"ベース悪魔がパーティ編成中の為、パーティ編成から外してください。",
					null);
				TouchGuard.SetActive(false);
				return;
			}
			if(KibouIds.Contains(BaseCard.Id)){
				PopupArea.Instance.Show(
					"ベース悪魔が施設担当中の為、施設担当から外してください。",
					null);
				TouchGuard.SetActive(false);
				return;
			}
			// A false result from either material check stops with its own popup before any
			// confirmation.
			if(!TargetCard.CheckSetDeckAllMaterialCards(User.St)){
				PopupArea.Instance.Show(
						"進化素材悪魔にパーティ編成中の悪魔が含まれているため、進化合成することが出来ません。",
						null);
				TouchGuard.SetActive(false);
				return;
			}
			if(!TargetCard.CheckAssignedToFacilityAllMaterialCards(User.St)){
				PopupArea.Instance.Show(
						"進化素材悪魔に施設担当中の悪魔が含まれているため、進化合成することが出来ません。",
						null);
				TouchGuard.SetActive(false);
				return;
			}

			StartCoroutine(FinalAnswer());
			return;
		}
		/// <summary>
		/// Shows a yes/no confirmation, with an extra line when BaseCard.LockFlag is set, and polls
		/// once per frame until either answer sets res; "no" also sets cancel and lowers
		/// TouchGuard. On "yes" it starts doEvolution.Process, whose callback either shows the
		/// stored error and returns via PushOK, or builds CardGetLog and starts the animation.
		/// </summary>
		IEnumerator FinalAnswer(){
			bool res = false;
			bool cancel = false;
			if (BaseCard.LockFlag){
				PopupArea.Instance.Show2(
					"ベース悪魔が保護設定にされています。\n進化を実行するとレベルが1に戻りますが\nよろしいですか？","はい",
					()=>{
						res = true;
						return;
					},"いいえ",
					()=>{
						TouchGuard.SetActive(false);
						res=true;
						cancel = true;
						return;
					});
			}else{
				PopupArea.Instance.Show2(
					"進化を実行するとレベルが1に戻りますが\nよろしいですか？","はい",
					()=>{
						res = true;
						return;
					},"いいえ",
					()=>{
						TouchGuard.SetActive(false);
						res=true;
						cancel = true;
						return;
					});
			}
			while(!res){
				yield return null;
			}
			if(cancel){yield break;}
			StartCoroutine(doEvolution.Process(
				(result)=>{
					if(!result){
						PopupArea.Instance.Show(doEvolution.St.Error.Message, PushOK);
						TouchGuard.SetActive(false);
						return;
					}
					SetCardGetLog();
					// The select controller's renderEvoResultStatusBonus reads this pre-evolution
					// card to compute the limit-break bonus.
					Utility.Singleton<Utility.G>.Instance.Storage.Set("UcardDoEvolutionBaseUcard",BaseCard);
					StartCoroutine(showUnitAnime());
					return;
				}
			));

			yield return null;
		}
		/// <summary>
		/// Slides the side panels and bottom bar out, moves the magic circles and unit anchors over
		/// 3 s, switches the cards to image-only, then after 0.4 s starts the flash, particle ramp,
		/// material fly-in and ball before leaving the scene.
		/// </summary>
		private IEnumerator showUnitAnime(){
			MoveToLeft(BaseCardZone,string.Empty,string.Empty,-330,0,0f,0.4f);
			MoveToRight(TargetCardZone,string.Empty,string.Empty,330,0,0f,0.4f);
			MoveToBottom(BottomParts, string.Empty,string.Empty,0,-250,0f,0.4f);
			int count;
			CenterParts.transform.FindChild("Cursor").gameObject.SetActive(false);
			virticalParticle = new List<ParticleEmitter>();
			Transform particle =  EffectParts.transform.FindChild("Particle");
			count = particle.childCount;
			for(int i = 0;i < count;i++){
				ParticleEmitter epe = particle.GetChild(i).GetComponent<ParticleEmitter>();
				if(epe != null ){
					virticalParticle.Add( epe );
				}
			}

			GameObject MagicCircleLeft =  CenterParts.transform.FindChild("MagicCircleLeft").gameObject;
			iTween.MoveTo(
				MagicCircleLeft,
				iTween.Hash(
					"x",0.0f, "islocal",true,
					"time",3f, "easetype", iTween.EaseType.easeOutCubic)
			);
			GameObject UnitLeft =  CenterParts.transform.FindChild("UnitLeft").gameObject;
			iTween.MoveTo(
				UnitLeft,
				iTween.Hash(
					"x", 3.0f, "islocal",true,
					"time",3f, "easetype", iTween.EaseType.easeOutCubic)
			);

			GameObject MagicCircleRight =  CenterParts.transform.FindChild("MagicCircleRight").gameObject;
			iTween.MoveTo(
				MagicCircleRight,
				iTween.Hash(
					"x",0.0f, "islocal",true,
					"time",3f, "easetype", iTween.EaseType.easeOutCubic)
			);
			GameObject UnitRight =  CenterParts.transform.FindChild("UnitRight").gameObject;
			iTween.MoveTo(
				UnitRight,
				iTween.Hash(
					"x", 3.0f, "islocal",true,
					"time",3f, "easetype", iTween.EaseType.easeOutCubic)
			);
			// ic 0 and 1 select UnitLeft then UnitRight; each child carrying a
			// UnionEvoBaseCardObject switches to image-only display.
			for(int ic = 0;ic < 2;ic++){
				Transform unit = null;
				if(ic == 0){
					count = CenterParts.transform.FindChild("UnitLeft").childCount;
					unit = CenterParts.transform.FindChild("UnitLeft");
				}else{
					count = CenterParts.transform.FindChild("UnitRight").childCount;
					unit = CenterParts.transform.FindChild("UnitRight");
				}
				if(unit != null){
					for(int i = 0;i < count;i++){
						Ucard.Object.UnionEvoBaseCardObject uo = unit.GetChild(i).GetComponent<Ucard.Object.UnionEvoBaseCardObject>();
						if( uo != null ){
							uo.viewCardImageOnly();
						}
					}
				}
			}
			yield return new WaitForSeconds (0.4f);

			GameObject flash = EffectParts.transform.FindChild("flash").gameObject;
			flash.SetActive (true);
			// Tweens 10 to 30 over 1.5 s, calling updateParticle with 5 on start and with the
			// current value on every update.
			iTween.ValueTo(
				this.EffectParts,
				iTween.Hash(
					"from",10f, "to",30f,
					"time",1.5f, 
					"onstart","updateParticle",
					"onstarttarget",this.gameObject,
					"onstartparams",5f,
					"onupdate","updateParticle",
					"onupdatetarget",this.gameObject)
			);

			float delay = 0.0f;
			count = MaterialCardZone.transform.childCount;
			for(int i = 0;i < count;i++){
				// Each material card starts 0.1 s after the previous one: three cards get delays
				// 0, 0.1 and 0.2, and delay keeps the last value for the wait further down.
				delay = (0.1f*i);
				GameObject go = MaterialCardZone.transform.GetChild(i).gameObject;
				// Flies to world x 0, y 0.1, playing SE032 at start and hiding the card through
				// hideMaterialCard on completion.
				iTween.MoveTo(
					go,
					iTween.Hash(
						"x",0.0f,"y",0.1f, "islocal", false,
						"time",0.5f, "delay",delay,
						"onstart","startSE",
						"onstarttarget",this.gameObject,
						"onstartparams","SE032",
						"oncomplete","hideMaterialCard",
						"oncompletetarget",this.gameObject,
						"oncompleteparams",go)
				);

				// Begin starts a fade to 0 over 0.35 s; disabling it, setting delay and from 1,
				// then Reset and re-enabling makes the fade wait the same delay as the move and
				// start from full opacity.
				TweenAlpha ta = TweenAlpha.Begin(go, 0.35f, 0);
				ta.enabled = false;
				ta.delay = delay;
				ta.from = 1.0f;
				ta.Reset();
				ta.enabled = true;
			}

			GameObject Ball = EffectParts.transform.FindChild("Ball").gameObject;
			TweenScale ts = Ball.GetComponent<TweenScale>();
			if(ts != null){
				ts.duration = 1.5f;
				// Only the Ball child named after the target card type's KeyName is shown; if none
				// matches, the ball appears alone.
				string ElementType = TargetCard.Card.Type.KeyName;
				Transform sp = Ball.transform.FindChild(ElementType);
				if( sp != null){
					sp.gameObject.SetActive(true);
				}
				Ball.SetActive(true);
			}

			// Waits the last material's delay (0 with no materials), plays SE017, then 0.4 s more
			// before the scene change.
			yield return new WaitForSeconds(delay);
			startSE("SE017");
			yield return new WaitForSeconds (0.4f);
			StartCoroutine(RedirectToUnionDo());
			yield return null;
		}
		
		public void hideParticles(){
			EffectParts.transform.FindChild("Particle").gameObject.SetActive(false);
		}
		public void hideMaterialCard(GameObject go){
			go.SetActive(false);
		}
		/// <summary>
		/// Truncates the value to a whole number and adds it to both emission bounds of every
		/// collected emitter, so emission grows with each call: an update at 12.7 adds 12.
		/// </summary>
		public void updateParticle(float val){
			val = (int)val;
			int ic = virticalParticle.Count;
			for(int i = 0;i < ic;i++){
				ParticleEmitter pe = virticalParticle[i];
				float counter = pe.maxEmission;
				pe.maxEmission = counter+val;
				counter = pe.minEmission;
				pe.minEmission = counter+val;
			}
		}

		/// <summary>
		/// After 0.1 s, stores the next scene name and CardGetLog under the keys the Newcomer scene
		/// is given, then changes scene.
		/// </summary>
		public IEnumerator RedirectToUnionDo(){
			yield return new WaitForSeconds (0.1f);
			Utility.Singleton<Utility.G>.Instance.Storage.Set("NewCommerNextSceneName","UcardUnionEvoSelect");
			Utility.Singleton<Utility.G>.Instance.Storage.Set("NewCommerGachaLog",CardGetLog);
			StartCoroutine(this.ChangeScene("Newcomer", "default"));
		}
		/// <summary>
		/// One-entry log from the target master card id and doEvolution's new-card flag and
		/// resulting user card key; the select controller reads UcardKeys[0] from it.
		/// </summary>
		public void SetCardGetLog(){
			CardGetLog = new Models.GachaLogStructure();
			CardGetLog.CardKeys = new List<string>(){TargetCard.CardId};
			CardGetLog.NewCardFlgs = new List<bool>(){doEvolution.GetNewCardFlg()};
			CardGetLog.UcardKeys = new List<string>(){doEvolution.GetResultUcardKey()};
		}
		
	}
}
