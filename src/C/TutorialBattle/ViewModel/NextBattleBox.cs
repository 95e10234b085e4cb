/*
 * Drives the between-wave panel of a tutorial quest battle. It labels the quest and area, fills a
 * progress gauge by wave, places a player face icon along that gauge, and stages a small sprite
 * scene of the player, a row of enemies and a boss. init must run first to store the QuestBattle
 * model, because its currentStage.EnemyCount and currentEnemyIndex feed nearly every later
 * calculation through the EnemyCount and currentEnemyIndex properties. viewUpdate then sets the
 * labels and gauge. From the menu it snaps the units into a still layout with SetUnitPosition;
 * otherwise it runs the CharacterAction coroutine, which chains reset, attack, recoil and advance
 * coroutines with fixed waits. Motion uses NGUI tweens, reusing a tween component already on an
 * object or creating one with Begin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace C.TutorialBattle.ViewModel
{
	/*
	========================
	@brief:	チュートリアルのメニューハコ
	@date:	2014/9/17
	========================
	*/
	//--------------------------------------
	//! @brief メニューで表示されるハコクラス
	//--------------------------------------
	public class NextBattleBox : MonoBehaviour
	{
		//プレイヤーオブジェクトな
		public GameObject	PlayerUnit;
		//ボスオブジェクト
		public GameObject	BossUnit;
		//敵ユニットの親オブジェクト
		public GameObject	EnemyUnits;
		//敵ユニットのオブジェクト群
		public GameObject[]	EnemyUnit;
		//戦力調べているアイコン
		public GameObject	PlayerIcon;
		//ボス用アイコン
		public GameObject	BaseEnemyIcon;
		//敵アイコン
		public GameObject[]	EnemyIcon;
		//ククエスト名ラベル
		public GameObject	TitleName;
		//エリア名
		public GameObject	AreaName;
		//最大ウェーブ数
		public GameObject	MaxNum;
		//現在のウェーブ数
		public GameObject	CurrentNum;
		//古い表示用ラベル
		public GameObject	OldNum;
		//ゲージ本体
		public GameObject	StageGauge;
		//自分の状態
		private NewQuestBattle.Model.QuestBattle			battle = null;
		//メニュー経由で開いた時のフラグ
		private bool		MenuMode = false;
		//敵数
		public int	_EnemyCount = 10;
		/// <summary>
		/// 敵数
		/// </summary>
		private int	EnemyCount
		{
			// Reads the wave count from the battle's current stage, so it dereferences battle and
			// needs init to have run.
			get{ return battle.currentStage.EnemyCount; }
			set{ _EnemyCount = value; }
		}
		//敵現在位置数
		public int	_currentEnemyIndex = 0;
		//現在の敵数プロパティ
		private int	currentEnemyIndex
		{
			// Zero-based index of the current wave, read live from the battle model.
			get{ return battle.currentEnemyIndex; }
			set{ _currentEnemyIndex = value; }
		}
		//ボス戦ならtrue
		private bool BossBattle
		{
			// True only on the last wave; with 5 waves, index 4 gives 4+1 == 5.
			get{ return((currentEnemyIndex + 1) == EnemyCount ? true : false);}
		}
		/*
		@brief 開いたよ
		@date 2014/9/17
		*/
		public void open()
		{
			if(battle == null) { return; }
		}
		/*
		@brief 初期位置へ
		@date 2014/9/17
		*/
		public void init(NewQuestBattle.Model.QuestBattle qb,bool MenuType)
		{
			// Later calls still replace battle and MenuMode; only the first call, made while
			// battle is still null, sets the player's visibility.
			MenuMode = MenuType;
			//一乙ならプレイヤー位置を目的位置に、
			bool newF = (battle == null);
			battle = qb;
			if( newF )
			{
				// From the menu the player is visible at once. Otherwise it stays hidden until
				// ResetPosition, at the start of CharacterAction, turns it on.
				if(MenuMode) {
					PlayerUnit.SetActive(true);
				}
				else {
					PlayerUnit.SetActive(false);
				}
			}
		}
		/*
		@brief ビューの更新
		@date 2014/9/17
		*/
		public void viewUpdate()
		{
			// init must run first. SetLabels and GaugeAnimation return early on a null battle, but
			// CharacterAction and SetUnitPosition read battle through the properties without a
			// check.
			SetLabels();
			GaugeAnimation();
			if(!MenuMode) {
				// The animated scene runs as a coroutine, so viewUpdate returns before it
				// finishes.
				StartCoroutine(CharacterAction());
			}
			else {
				SetUnitPosition();
			}
		}
		/*
		@brief ラベル類の変更
		@date 2014/9/17
		*/
		private void SetLabels()
		{
			if(battle == null) { return; }
			var area		= battle.quest.Area;
			// A quest with no Area shows its own name in the area label as well.
			var areaStr		= area == null? battle.quest.Name : area.Name;
			//エリア名
			AreaName.GetComponent<UILabel>().text		= areaStr;
			//クエスト名
			TitleName.GetComponent<UILabel>().text		= battle.quest.Name;
			//敵の数
			MaxNum.GetComponent<UILabel>().text		= EnemyCount.ToString();
			//現在のウェーブ数は+1して設定する
			CurrentNum.GetComponent<UILabel>().text	= (currentEnemyIndex+1).ToString();
			// Outside the menu the counter animates. OldNum shows the previous number at full
			// alpha and MaxNum's scale, while CurrentNum shrinks from three times MaxNum's scale
			// down to it.
			if(!MenuMode) {
				//古い番号数用
				Color a									= OldNum.GetComponent<UILabel>().color;
				a.a										= 1f;
				OldNum.GetComponent<UILabel>().color	= a;
				OldNum.transform.localScale				= MaxNum.transform.localScale;
				OldNum.SetActive(true);
				// For index 2, CurrentNum reads "3" and OldNum reads "2", the previous one-based
				// wave number.
				OldNum.GetComponent<UILabel>().text		= currentEnemyIndex.ToString();
				//現在の番号数
				var tsca					= CurrentNum.GetComponent<TweenScale>();
				// An existing tween is disabled, given new endpoints and Reset before being
				// re-enabled, so it replays from the start instead of continuing from where it
				// stopped.
				if(tsca != null) {
					tsca.enabled = false;
					tsca.from = MaxNum.transform.localScale * 3;
					tsca.to = MaxNum.transform.localScale;
					// NGUI sends changeNum to this object by name when the shrink finishes, which
					// starts the old-number fade-out.
					tsca.callWhenFinished = "changeNum";
					tsca.eventReceiver = this.gameObject;
					tsca.Reset();
					tsca.enabled = true;
				}
				else {
					// Begin adds a 0.3 second tween toward MaxNum's scale; the start value is set
					// right after it.
					tsca = TweenScale.Begin(CurrentNum,0.3f,MaxNum.transform.localScale);
					tsca.from = MaxNum.transform.localScale * 3;
					tsca.callWhenFinished = "changeNum";
					tsca.eventReceiver = this.gameObject;
				}
			}
		}
		/*
		@brief ゲージのアニメーション
		@date 2014/9/17
		*/
		private void GaugeAnimation()
		{
			// The gauge fraction is (index+1)/EnemyCount, capped at 1: index 1 of 4 waves gives
			// 0.5, and a single wave fills it completely. valueMax is set to the wave count, and
			// DrawIcons runs afterwards.
			if(battle == null) { return; }
			//ウェーブで分割する
			StageGauge.GetComponent<UIFillProgressBar>().valueMax = EnemyCount;
			//メニューからなら、アニメーションはとうぜんカット
			if(MenuMode) {
				// Smooth change is only ever switched off here; nothing in this class turns it
				// back on.
				StageGauge.GetComponent<UIFillProgressBar>().effectSmoothChange = false;
			}
			//ゲージを何％までにするか
			float		scaleper	= 1.0f;
			//ウェーブが１以上なら、処理
			if(EnemyCount > 1) {
				//ウェーブの位置を計算し、
				scaleper	= ((float)currentEnemyIndex+1) / ((float)EnemyCount);
				//100％以上なら強制100％
				if(scaleper > 1.0f) { scaleper = 1.0f; }
			}
			//値を格納
			StageGauge.GetComponent<UIFillProgressBar>().SetValueF(scaleper);
			//アイコン類も再描画
			DrawIcons();
		}
		/*
		@brief スプライトを設定するよ
		@date 2014/9/17
		@param int tgt = 設定先
		*/
		private IEnumerator changeSprite(int tgt)
		{
			// Expects PlayerUnit to have a child named "0" carrying a UISprite; that child gets
			// the pose's offset, scale and sprite name.
			Transform	unit	= PlayerUnit.transform.FindChild("0");
			Vector3		pos		= Vector3.zero;
			Vector3		size	= Vector3.zero;
			size.z = 1;
			string		spName	= string.Empty;
			// Poses 0 to 3 are walk, exclamation, wait and attack. Any other value leaves the
			// offset at zero, the scale at (0,0,1) and an empty sprite name.
			switch(tgt)
			{
				//移動
				case 0:
					pos.x		= 0;
					pos.y		= 0;
					size.x		= 80;
					size.y		= 75;
					spName		= "QuestAdvance_Walk01";
					break;
				//!
				case 1:
					pos.x		= 18f;
					pos.y		= 0;
					size.x		= 87;
					size.y		= 106;
					spName		= "QuestAdvance_ExMark";
					break;
				//待機
				case 2:
					pos.x		= 1.5f;
					pos.y		= 0;
					size.x		= 72;
					size.y		= 72;
					spName		= "QuestAdvance_Wait";
					break;
				//攻撃
				case 3:
					pos.x		= 7;
					pos.y		= 0;
					size.x		= 78;
					size.y		= 78;
					spName		= "QuestAdvance_Attack";
					break;
			}
			// The pose size is applied as localScale, so each pose sets its own pixel dimensions.
			unit.localPosition						= pos;
			unit.localScale							= size;
			unit.GetComponent<UISprite>().spriteName= spName;
			// StartCoroutine runs up to this first yield at once, so the pose changes in the same
			// frame as the call.
			yield return null;
		}
		//アニメーションが始まる前に初期位置にもどす
		private void ResetPosition(bool nowBoss,int enmId,int limit)
		{
			// Snaps the scene to its pre-animation layout. Slots Enemy0 to Enemy6 each get a fixed
			// position and draw depth, and Enemy0 is the front slot at depth 10.
			PlayerUnit.SetActive(true);
			int					i;
			Transform			tmp;
			Vector3				pos;
			UISprite			us;
			//全体チェック
			for(i = 0;i < 7;i++)
			{
				// Expects children Enemy0 to Enemy6 under EnemyUnits, each with a UISprite.
				tmp = EnemyUnits.transform.FindChild("Enemy"+i.ToString());
				pos = Vector3.zero;
				us	= tmp.GetComponent<UISprite>();
				//目的パターンによって
				switch(i)
				{
					case 0:
						us.depth	= 10;
						pos.x		= 113;
						pos.y		= 9.5f;
						break;
					case 1:
						us.depth	= 3;
						pos.x		= 36;
						pos.y		= -19;
						break;
					case 2:
						us.depth	= 2;
						pos.x		= 80;
						pos.y		= 9.5f;
						break;
					case 3:
						us.depth	= 1;
						pos.x		= 36;
						pos.y		= 42;
						break;
					case 4:
						us.depth	= 3;
						pos.x		= -36;
						pos.y		= -19;
						break;
					case 5:
						us.depth	= 2;
						pos.x		= 8;
						pos.y		= 9.5f;
						break;
					case 6:
						us.depth	= 1;
						pos.x		= -36;
						pos.y		= 42;
						break;
				}
				tmp.localPosition					= pos;
				//ウェーブ数が１ならみんなないよ
				if(EnemyCount == 1) {
					// With a single wave, every enemy slot is hidden.
					tmp.gameObject.SetActive(false);
				}
				//ボス戦ならボスのみ
				else if(nowBoss) {
					// In the boss wave only the front slot stays visible.
					if( i==0 ) {
						tmp.gameObject.SetActive(true);
					}
					else {
						tmp.gameObject.SetActive(false);
					}
				}
				//雑魚ならIDか、予約注文で考える
				else {
					//０ばんは実は抜いた方が良い
					if(i==0) {
						// On the first wave the front slot starts empty; it is filled on later
						// waves.
						if(enmId == 0) {
							tmp.gameObject.SetActive(false);
						}
						else {
							tmp.gameObject.SetActive(true);
						}
					}
					//1以降は予約注文に従って、
					else {
						// The back slots follow the remaining-wave rules in EnemyUnitVisCheck.
						tmp.gameObject.SetActive(EnemyUnitVisCheck(limit,i));
					}
				}
			}
			//ボスの表示非表示
			us					= BossUnit.GetComponent<UISprite>();
			us.depth			= 2;
			//最初なら敵全体を初期位置へ
			if( enmId == 0 ) {
				// On the first wave the whole enemy group is moved to x -283.5, the point
				// initStartAction slides it in from.
				EnemyUnits.transform.localPosition			= new Vector3(-283.5f,66,0);
				BossUnit.SetActive(true);
			}
			else {
				// The boss waits at x -160 when fewer than five waves remain; otherwise it is
				// parked hidden at x -232.
				if( checkFirstVis(limit) ) {
					BossUnit.transform.localPosition		= new Vector3(-160,66,0);
					BossUnit.SetActive(true);
				}
				else {
					BossUnit.transform.localPosition		= new Vector3(-232,66,0);
					BossUnit.SetActive(false);
				}
			}
		}
		//initのスタートアクション
		private IEnumerator initStartAction(bool nowBoss,int enmId,int limit)
		{
			// viewShellId is 0 here after CharacterAction's reset, so the walk pose is shown and
			// the counter moves on to 1.
			StartCoroutine(changeSprite(viewShellId));
			++viewShellId;

			//声の位置を調整し、
			TweenPosition tp	= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				// The player slides from x 205 to x 80 at height 93 over 0.4 seconds while the
				// enemy group slides in from the opposite side.
				tp.from = new Vector3(205,93,0);
				tp.to = new Vector3(80,93,0);
				tp.duration = 0.4f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.4f,new Vector3(80,93,0));
				tp.from = new Vector3(205,93,0);
				tp.style = UITweener.Style.Once;
			}
			tp	= EnemyUnits.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = new Vector3(-283.5f,66,0);
				tp.to = new Vector3(-136,66,0);
				tp.duration = 0.4f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(EnemyUnits,0.4f,new Vector3(-136,66,0));
				tp.from = new Vector3(-283.5f,66,0);
				tp.style = UITweener.Style.Once;
			}
			//ボス呼び出してもいい状態？
			if(checkFirstVis(limit)) {
				// The boss slides into view from x -212 to x -160, using the same limit rule as
				// ResetPosition.
				BossUnit.SetActive(true);
				tp	= BossUnit.GetComponent<TweenPosition>();
				if(tp != null) {
					tp.enabled = false;
					tp.from = new Vector3(-212,66,0);
					tp.to = new Vector3(-160,66,0);
					tp.duration = 0.4f;
					tp.style = UITweener.Style.Once;
					tp.Reset();
					tp.enabled = true;
				}
				else {
					tp = TweenPosition.Begin(BossUnit,0.4f,new Vector3(-160,66,0));
					tp.from = new Vector3(-212,66,0);
					tp.style = UITweener.Style.Once;
				}
			}
			else {
				BossUnit.SetActive(false);
			}
			// The 0.6 second wait outlasts the 0.4 second slides, so CharacterAction resumes only
			// after they end.
			yield return new WaitForSeconds(0.6f);
		}
		/*
		@brief 敵攻撃
		@date 2014/9/17
		@param bool nowBoss = 今現在、ボスがいるか
		@param int enmId = いるならどのIDか
		@param limit = 残り何人か
		*/
		private IEnumerator StartAction(bool nowBoss,int enmId,int limit)
		{
			//ボスの位置をリセット
			if(limit < 6) {
				// The boss is repositioned with a threshold of 6 remaining waves, whereas
				// checkFirstVis uses 5.
				BossUnit.transform.localPosition		= new Vector3(-160,66,0);
			}
			else {
				BossUnit.transform.localPosition		= new Vector3(-232,66,0);
			}
			// Enemy0, the front slot, is restored to x 113 and height 9.5 so it can be knocked
			// away below.
			Transform		enmy						= EnemyUnits.transform.FindChild("Enemy0");
			Vector3			startPos					= Vector3.zero;
			if(enmy != null) {
				enmy.gameObject.SetActive(true);
				startPos.x								= 113;
				startPos.y								= 9.5f;
				enmy.localPosition						= startPos;
			}
			//攻撃するためのアニメーション関連
			StartCoroutine(changeSprite(2));
			// Pose 2 is passed directly, but the counter is still advanced so later coroutines
			// pick up pose 1 onward, exactly as after initStartAction.
			++viewShellId;
			TweenRotation	tr							= PlayerUnit.GetComponent<TweenRotation>();
			if(tr != null) {
				tr.enabled = false;
				tr.from = new Vector3(0,0,0);
				tr.to = new Vector3(0,0,-45);
				tr.duration = 0.15f;
				tr.Reset();
				tr.enabled = true;
			}
			else {
				// The rotation Begin targets is overridden by the from and to that follow, so the
				// player tilts from 0 to -45 degrees.
				tr = TweenRotation.Begin(PlayerUnit,0.15f,Quaternion.Euler(0,0,-45));
				tr.from = new Vector3(0,0,0);
				tr.to = new Vector3(0,0,-45);
			}
			TweenPosition	tp	= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = new Vector3(42,93,0);
				tp.to = new Vector3(57,160,0);
				tp.duration = 0.15f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.15f,new Vector3(57,160,0));
				tp.from = new Vector3(42,93,0);
				tp.style = UITweener.Style.Once;
			}
			//ここで、SE。
			SoundManager.Instance.PlaySE("SE018");
			// After 0.05 seconds of the jump from (42,93) to (57,160), the struck enemy starts
			// flying away.
			yield return new WaitForSeconds(0.05f);
			//プレイヤーが少々アクションを起こしたら、
			if(enmy != null) {
				startPos.x								= 113;
				startPos.y								= 9.5f;
				tp										= enmy.GetComponent<TweenPosition>();
				if(tp != null) {
					tp.enabled = false;
					tp.from = startPos;
					// Enemy0 flies from (113,9.5) to (-138,109.5) over 0.5 seconds while rotating
					// from 45 back to 0 degrees.
					tp.to = new Vector3(-138,startPos.y+100,0);
					tp.duration = 0.5f;
					tp.style = UITweener.Style.Once;
					tp.Reset();
					enmy.localPosition = startPos;
					tp.enabled = true;
				}
				else {
					enmy.localPosition = startPos;
					tp = TweenPosition.Begin(enmy.gameObject,0.5f,new Vector3(-138,startPos.y+100,0));
					tp.from = startPos;
					tp.style = UITweener.Style.Once;
				}
				tr = enmy.GetComponent<TweenRotation>();
				if(tr != null) {
					tr.enabled = false;
					tr.from = new Vector3(0,0,45);
					tr.to = new Vector3(0,0,0);
					tr.duration = 0.5f;
					tr.Reset();
					tr.enabled = true;
				}
				else {
					tr = TweenRotation.Begin(enmy.gameObject,0.5f,Quaternion.Euler(0,0,45));
					tr.from = new Vector3(0,0,45);
					tr.to = new Vector3(0,0,0);
				}
			}
			// The player then tilts back to 0 and lands at (60,93) over 0.15 seconds.
			yield return new WaitForSeconds(0.1f);
			//攻撃アクション。。
			tr	= PlayerUnit.GetComponent<TweenRotation>();
			if(tr != null) {
				tr.enabled = false;
				tr.from = new Vector3(0,0,-45);
				tr.to = new Vector3(0,0,0);
				tr.duration = 0.15f;
				tr.Reset();
				tr.enabled = true;
			}
			else {
				tr = TweenRotation.Begin(PlayerUnit,0.15f,Quaternion.Euler(0,0,-45));
				tr.from = new Vector3(0,0,-45);
				tr.to = new Vector3(0,0,0);
			}
			tp	= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = new Vector3(57,160,0);
				tp.to = new Vector3(60,93,0);
				tp.duration = 0.15f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.15f,new Vector3(60,93,0));
				tp.from = new Vector3(57,160,0);
				tp.style = UITweener.Style.Once;
			}
			// Waiting 0.6 seconds lets the 0.5 second knock-away finish before the next step.
			yield return new WaitForSeconds(0.6f);
		}
		/*
		@brief ボスくん登場よふたつめ
		@date 2014/9/17
		*/
		private IEnumerator BossIn()
		{
			// The boss hops forward: up 29 and forward 24 in 0.1 seconds, with a sound, then down
			// 29 and forward 24, for a net move of +48 on x.
			Vector3		pos				= BossUnit.transform.localPosition;
			pos.x						+= 24;
			pos.y						+= 29;
			TweenPosition tp			= BossUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = BossUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.1f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(BossUnit,0.1f,pos);
				tp.from = BossUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			SoundManager.Instance.PlaySE("SE021");
			yield return new WaitForSeconds(0.1f);
			
			// The second leg starts from wherever the first tween has reached after the 0.1 second
			// wait.
			pos								= BossUnit.transform.localPosition;
			pos.x							+= 24;
			pos.y							-= 29;
			tp								= BossUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = BossUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.1f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(BossUnit,0.1f,pos);
				tp.from = BossUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			// In the boss wave the boss starts at x -160, so BossIn and BossIn2 together carry it
			// to about x -64 if each leg completes.
			yield return new WaitForSeconds(0.1f);
		}
		/*
		@brief プレイヤーの攻撃後アクションrt
		@date 2014/9/17
		*/
		private IEnumerator PlayerBackAction()
		{
			// A short recoil: the player nudges 5 right, takes the next pose (the exclamation,
			// counter 1), then rises 14 over 0.05 seconds.
			Vector3		pos				= PlayerUnit.transform.localPosition;
			pos.x						+= 5;
			TweenPosition tp			= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = PlayerUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.05f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.05f,pos);
				tp.from = PlayerUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			//残心バージョンに変更
			StartCoroutine(changeSprite(viewShellId));
			// The counter moves on to 2 for the pose set later in CharacterAction.
			++viewShellId;
			yield return new WaitForSeconds(0.1f);
			// The rise is measured from the position after the nudge, read after the 0.1 second
			// wait.
			pos							= PlayerUnit.transform.localPosition;
			pos.y						+= 14;
			tp							= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = PlayerUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.05f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.05f,pos);
				tp.from = PlayerUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			yield return new WaitForSeconds(0.1f);
		}
		/*
		@brief ボスくん登場よみっつめ
		@date 2014/9/17
		*/
		private IEnumerator BossIn2()
		{
			// Same two-leg hop as BossIn, but it returns without waiting on the second leg, so
			// that leg overlaps PlayerBackAction2.
			Vector3		pos				= BossUnit.transform.localPosition;
			pos.x						+= 24;
			pos.y						+= 29;
			TweenPosition tp			= BossUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = BossUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.1f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(BossUnit,0.1f,pos);
				tp.from = BossUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			SoundManager.Instance.PlaySE("SE021");
			yield return new WaitForSeconds(0.1f);
			
			pos								= BossUnit.transform.localPosition;
			pos.x							+= 24;
			pos.y							-= 29;
			tp								= BossUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = BossUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.1f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(BossUnit,0.1f,pos);
				tp.from = BossUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			// A single-frame yield, so the caller continues while the boss is still moving.
			yield return null;
		}
		/*
		@brief プレイヤーの攻撃後アクションrt
		@date 2014/9/17(キャラクタアクション最終版用
		*/
		private IEnumerator PlayerBackAction2()
		{
			// Undoes the 14 unit rise from PlayerBackAction over 0.1 seconds, leaving the player 5
			// to the right of where the recoil began.
			Vector3		pos				= PlayerUnit.transform.localPosition;
			pos.y						-= 14;
			TweenPosition tp			= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = PlayerUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.1f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.1f,pos);
				tp.from = PlayerUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			// Returns after one frame; the drop keeps playing during CharacterAction's following
			// waits.
			yield return null;
		}
		/*
		@brief 敵くんごー
		@date 2014/9/17
		@param bool nowBoss = 今現在、ボスがいるか
		@param int enmId = いるならID
		@param limit = 残り何人か
		*/
		private IEnumerator MoveUnitGo(bool nowBoss,int enmId,int limit)
		{
			//いい感じの所へ到着
			StartCoroutine(changeSprite(viewShellId));
			// The counter is 3 here, so this step uses the attack pose, and it then becomes 4.
			++viewShellId;
			//到着先
			Vector3		pos				= PlayerUnit.transform.localPosition;
				// The player advances 45 units left over 0.5 seconds, measured from its current
				// position.
				pos.x						-= 45;
			TweenPosition tp			= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = PlayerUnit.transform.localPosition;
				tp.to = pos;
				tp.duration = 0.5f;
				tp.style = UITweener.Style.Once;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.5f,pos);
				tp.from = PlayerUnit.transform.localPosition;
				tp.style = UITweener.Style.Once;
			}
			//ボスの時と雑魚で演出が異なる
			//ボスなら到着位置逆に近い所に来てダーッと
			if(nowBoss) {
				// In the boss wave the boss slides from its current spot to x -30, close to the
				// player.
				pos						= new Vector3(-30f,66,0);
				tp						= BossUnit.GetComponent<TweenPosition>();
				if(tp != null) {
					tp.enabled = false;
					tp.from = BossUnit.transform.localPosition;
					tp.to = pos;
					tp.duration = 0.5f;
					tp.style = UITweener.Style.Once;
					tp.Reset();
					tp.enabled = true;
				}
				else {
					tp = TweenPosition.Begin(BossUnit,0.5f,pos);
					tp.from = BossUnit.transform.localPosition;
					tp.style = UITweener.Style.Once;
				}
			}
			//雑魚なら出現してスライド
			else {
				//演出処理
				enmId						= (enmId+1) % 3;
				// Picks which enemy row steps forward. After (index+1)%3, waves above 4 shift the
				// row by EnemyCount%3: remainder 2 adds 2, remainder 0 adds 1, remainder 1 adds
				// nothing. The resulting 0 is treated as row 3, so rows are 1 to 3.
				if( EnemyCount > 4  ) {
					switch( EnemyCount % 3 ) 
					{
						case 2:
							enmId	+= 2;
							enmId	%= 3;
							break;
						case 0:
							enmId	+= 1;
							enmId	%= 3;
							break;
						case 1:
							enmId	%= 3;
							break;
					}
				}
				if(enmId == 0) { enmId = 3; }
				int		i			= 0;
				for(; i < 3; i++) {
					// Ids enmId, enmId+3 and enmId+6 are the front, middle and back enemy in that
					// row. For example, 7 waves at index 1 give limit 5 and row 2, so ids 2, 5 and
					// 8.
					int id			= enmId+(i*3);
					int ind			= id;
					// The third step reuses the Enemy0 object, which StartAction knocked away, as
					// the new back-most enemy in the row.
					if(i == 2) { ind = 0; }
					// Visibility is judged on id, not ind. In the 7-wave example, id 8 fails the
					// check at limit 5, so only Enemy2 and Enemy5 move.
					if( !EnemyUnitVisCheck(limit,id) ) {
						continue;
					}
					Transform	enmy				= EnemyUnits.transform.FindChild("Enemy"+ind.ToString() );
					if(enmy != null) {
						UISprite			us		= enmy.GetComponent<UISprite>();
						Vector3				startPos= Vector3.zero;
						float				toX		= 113;
						switch(id)
						{
							// Rows sit at heights -19, 9.5 and 42 with depths 3, 2 and 1. Each
							// enemy slides one slot of 72 forward: the front one from 36 (80 for
							// the middle row) to 113, the next from -36 to 36.
							case 1: case 4: case 7:
								startPos.y					= -19;
								if(i == 0) { startPos.x		= 36; toX = 113; }
								else { startPos.x			= 36 - (72 * i); toX = 36 - (72 * (i-1)); }
								us.depth	= 3;
								break;
							case 2: case 5: case 8:
								startPos.y			= 9.5f;
								if(i == 0) {
									startPos.x		= 80;
									toX				= 113;
								}
								else {
									startPos.x		= 80 - (72 * i);
									toX				= 80 - (72 * (i-1));
								}
								us.depth	= 2;
								break;
							case 3: case 6: case 9:
								startPos.y					= 42;
								if(i == 0) { startPos.x		= 36; toX = 113; }
								else { startPos.x			= 36 - (72 * i); toX = 36 - (72 * (i-1)); }
								us.depth	= 1;
								break;
						}
						tp								= enmy.GetComponent<TweenPosition>();
						if(tp != null) {
							tp.enabled = false;
							tp.from = startPos;
							tp.to = new Vector3(toX,startPos.y,0);
							tp.duration = 0.5f;
							tp.style = UITweener.Style.Once;
							tp.Reset();
							tp.enabled = true;
						}
						else {
							tp = TweenPosition.Begin(enmy.gameObject,0.5f,new Vector3(toX,startPos.y,0));
							tp.from = startPos;
							tp.style = UITweener.Style.Once;
						}
						// Only the reused Enemy0 needs activating; the other slots were already
						// shown or hidden by ResetPosition.
						if(ind == 0) {
							enmy.gameObject.SetActive(true);
						}
					}
				}
				//ボスの表示
				if(!BossUnit.activeSelf) {
					// A hidden boss appears once the wave count left after this advance, limit-1,
					// drops below five.
					if(checkFirstVis(limit-1) ) {
						tp					= BossUnit.GetComponent<TweenPosition>();
						if(tp != null) {
							tp.enabled = false;
							tp.from = new Vector3(-212,66,0);
							tp.to = new Vector3(-160,66,0);
							tp.duration = 0.5f;
							tp.style = UITweener.Style.Once;
							tp.Reset();
							tp.enabled = true;
						}
						else {
							tp = TweenPosition.Begin(BossUnit,0.5f,new Vector3(-160,66,0));
							tp.from = new Vector3(-212,66,0);
							tp.style = UITweener.Style.Once;
						}
						BossUnit.SetActive(true);
					}
				}
			}
			// Both the boss branch and the enemy branch end with the same sound effect.
			SoundManager.Instance.PlaySE("SE017");
			yield return null;
		}
		//敵くんのアクション
		private int		viewShellId									= 0;
		/// <summary>
		/// Runs the full animated turn. Each yield on StartCoroutine waits for that nested
		/// coroutine to end, so the steps run strictly in order.
		/// </summary>
		private IEnumerator CharacterAction()
		{
			viewShellId												= 0;
			//現在の敵ID
			int		enmId											= currentEnemyIndex;
			//残り何回か
			int		limit											= EnemyCount-1-enmId;
			// limit counts waves left after the current one, clamped at 0. For example, 5 waves at
			// index 2 give limit 2.
			if(limit < 0) { limit = 0; }
			//現在がボス戦か
			bool	nowBoss											= BossBattle;
			ResetPosition(nowBoss,enmId,limit);
			yield return new WaitForSeconds(0.25f);
			// The first wave slides everyone in; later waves knock the front enemy away instead.
			if(currentEnemyIndex == 0) {
				yield return StartCoroutine(initStartAction(nowBoss,enmId,limit));
			}
			else {
				yield return StartCoroutine(StartAction(nowBoss,enmId,limit));
			}
			// The boss wave adds waits and the two boss hops between the player's recoil steps.
			if(nowBoss) {
				yield return new WaitForSeconds(0.6f);
				yield return StartCoroutine(BossIn());
			}
			yield return StartCoroutine(PlayerBackAction());
			if(nowBoss) {
				yield return StartCoroutine(BossIn2());
			}
			yield return StartCoroutine(PlayerBackAction2());
			if(nowBoss) {
				yield return new WaitForSeconds(0.8f);
			}
			yield return new WaitForSeconds(0.4f);
			// The counter is 2 here, so the player shows the wait pose before advancing.
			yield return StartCoroutine(changeSprite(viewShellId));
			++viewShellId;
			yield return new WaitForSeconds(0.45f);
			if(nowBoss) {
				yield return new WaitForSeconds(1.0f);
			}
			// The advance runs last with the same limit, so the layout it produces matches what
			// SetUnitPosition shows from the menu.
			yield return StartCoroutine(MoveUnitGo(nowBoss,enmId,limit));
		}
		/**
		 * @brief	顔アイコンの描画
		 */
		private void DrawIcons()
		{
			// Places the player's face icon along the gauge. The bar's x scale is split into one
			// step per wave, and the icon moves one step per wave.
			int	i            = currentEnemyIndex;
			float BarW       = StageGauge.transform.FindChild("Bar").localScale.x;
			float depth      = 1;
			if( EnemyCount > 1 ) {
				// depth holds the per-wave step: a bar scale of 400 with 4 waves gives 100.
				depth        = BarW / EnemyCount;
			}
			// Measured from half the bar, one step in. Continuing the example, 400/2 - 100 = 100.
			BarW                = BarW / 2 - depth;
			
			Vector3 posv     = Vector3.zero;
			if( EnemyCount > 1 ) {
				// x decreases as the index grows. At index 1: 100 - 100 - iconScale/4. The y comes
				// from the first enemy icon, so EnemyIcon must not be empty when there is more
				// than one wave.
				posv.x       = BarW - depth * i - EnemyIcon[0].transform.localScale.x / 4;
				posv.y       = EnemyIcon[0].transform.localPosition.y;
			}
			else {
				posv.x       = BarW - depth * i - BaseEnemyIcon.transform.localScale.x / 4;
				posv.y       = BaseEnemyIcon.transform.localPosition.y;
			}
			float	plpos	 = 0;
			// Before the last wave the icon is offset by 0.6 of its own scale; on the last wave it
			// sits on the boss icon, offset by 0.45 of that icon's scale.
			if(i+1 < EnemyCount) {
				plpos	= ((PlayerIcon.transform.localScale.x*0.6f));
			}
			else {
				posv		= BaseEnemyIcon.transform.localPosition;
				plpos		= BaseEnemyIcon.transform.localScale.x * 0.45f;
			}
			posv.x			+= plpos;
			if(MenuMode) {
				PlayerIcon.transform.localPosition = posv;
			}
			else {
	            // Only x is animated, over 0.85 seconds; from the menu the whole position is set
	            // at once.
	            iTween.MoveTo(PlayerIcon,iTween.Hash("islocal",true,"x",posv.x,"time",0.85f));
			}
		}
		/*
		@brief 数値を動かす
		@date 2014/9/17
		*/
		private void changeNum()
		{
			//以前の値に
			OldNum.GetComponent<UILabel>().text						= CurrentNum.GetComponent<UILabel>().text;
			// Runs when CurrentNum's shrink finishes. OldNum takes the current text and, over 0.3
			// seconds, grows from MaxNum's scale to three times it.
			TweenScale	ts	= OldNum.GetComponent<TweenScale>();
			if(ts != null) {
				ts.enabled = false;
				ts.from = MaxNum.transform.localScale;
				ts.to = MaxNum.transform.localScale * 3;
				ts.Reset();
				ts.enabled = true;
			}
			else {
				ts = TweenScale.Begin(OldNum,0.3f,MaxNum.transform.localScale * 3);
				ts.from = MaxNum.transform.localScale;
			}
			// OldNum also fades from alpha 1 to 0. SetLabels restores it to alpha 1 and normal
			// scale on the next update.
			TweenAlpha	ta	= OldNum.GetComponent<TweenAlpha>();
			if(ta != null) {
				ta.enabled = false;
				ta.from = 1f;
				ta.to = 0f;
				ta.Reset();
				ta.enabled = true;
			}
			else {
				ta = TweenAlpha.Begin(OldNum,0.3f,0f);
				ta.from = 1f;
			}
		}
		//動かした後
		private void SetUnitPosition()
		{
			// Lays out the scene with no sequence, for menu views. It uses the same limit as
			// CharacterAction.
			int		i										= 0;
			int		enmId									= currentEnemyIndex;
			int		limit									= EnemyCount-1-enmId;
			if(limit < 0) { limit = 0; }
			bool	nowBoss									= BossBattle;
			//スプライトを変更
			StartCoroutine(changeSprite( 3) );
			//プレイヤー
			PlayerUnit.transform.localPosition				= new Vector3(42 * 1f,93,0);
			// In the boss wave the boss stands at x -30, where MoveUnitGo leaves it.
			if( nowBoss ) {
				BossUnit.transform.localPosition			= new Vector3(-30f,66,0);
			}
			else {
				if(limit < 6) {
					BossUnit.transform.localPosition			= new Vector3(-160,66,0);
				}
				else {
					BossUnit.transform.localPosition			= new Vector3(-260,66,0);
				}
			}
			// The player sways between x 20 and 35 with a PingPong tween, so it keeps moving back
			// and forth.
			TweenPosition	tp	= PlayerUnit.GetComponent<TweenPosition>();
			if(tp != null) {
				tp.enabled = false;
				tp.from = new Vector3(20f*1,93,0);
				tp.to = new Vector3(35f*1,93,0);
				tp.duration = 0.5f;
				tp.style = UITweener.Style.PingPong;
				tp.Reset();
				tp.enabled = true;
			}
			else {
				tp = TweenPosition.Begin(PlayerUnit,0.5f,new Vector3(35f*1,93,0));
				tp.from = new Vector3(20f*1,93,0);
				tp.style = UITweener.Style.PingPong;
			}
			//敵キャラクタの処理
			UISprite		us;
			// The inner loop reuses i and leaves it at 7, and the increment makes it 8. With one
			// to eight children the layout below runs once; with none, the enemy and boss layout
			// is skipped.
			int				childNum						= EnemyUnits.transform.childCount;
			i = 0;
			for(; i < childNum; i++) {
				i = 0;
				for(; i < 7; i++) {
					Transform	enmy		= EnemyUnits.transform.FindChild("Enemy"+i.ToString());
					Vector3		startPos	= Vector3.zero;
					us						= enmy.GetComponent<UISprite>();
					switch(i)
					{
						case 0:
							us.depth	= 10;
							startPos.x	= 113;
							startPos.y	= 9.5f;
							break;
						case 1:
							us.depth	= 3;
							startPos.x	= 36;
							startPos.y	= -19;
							break;
						case 2:
							us.depth	= 2;
							startPos.x	= 80;
							startPos.y	= 9.5f;
							break;
						case 3:
							us.depth	= 1;
							startPos.x	= 36;
							startPos.y	= 42;
							break;
						case 4:
							us.depth	= 3;
							startPos.x	= -36;
							startPos.y	= -19;
							break;
						case 5:
							us.depth	= 2;
							startPos.x	= 8;
							startPos.y	= 9.5f;
							break;
						case 6:
							us.depth	= 1;
							startPos.x	= -36;
							startPos.y	= 42;
							break;
					}
					enmy.localPosition		= startPos;
					//ボス戦なら雑魚は出さない
					if(nowBoss) {
						// In the boss wave all enemy slots are hidden.
						enmy.gameObject.SetActive(false);
					}
					//先頭の雑魚は揺らす
					else if(i == 0) {
						// The front enemy is always shown and sways 15 units to the right on a
						// PingPong tween.
						enmy.gameObject.SetActive(true);
						tp = enmy.GetComponent<TweenPosition>();
						if(tp != null) {
							tp.enabled = false;
							tp.from = startPos;
							tp.to = new Vector3(startPos.x+15,startPos.y,startPos.z);
							tp.duration = 0.5f;
							tp.style = UITweener.Style.PingPong;
							tp.Reset();
							tp.enabled = true;
						}
						else {
							tp = TweenPosition.Begin(enmy.gameObject,0.5f,new Vector3(startPos.x+15,startPos.y,startPos.z));
							tp.from = startPos;
							tp.style = UITweener.Style.PingPong;
						}
					}
					else if(limit == 1) {
						// With one wave left after the current one, the back slots stay empty.
						enmy.gameObject.SetActive(false);
					}
					else {
						// limit-1 is used so the back slots show the arrangement after the
						// advance.
						enmy.gameObject.SetActive(EnemyUnitVisCheck(limit-1,i));
					}
				}
				//ボスの表示非表示
				us					= BossUnit.GetComponent<UISprite>();
				us.depth			= 2;
				// The boss uses depth 2 and sways between x -30 and -15 on a PingPong tween.
				if(nowBoss) {
					BossUnit.transform.localPosition		= new Vector3(-30f,66,0);
					tp	= BossUnit.GetComponent<TweenPosition>();
					if(tp != null) {
						tp.enabled = false;
						tp.from = new Vector3(-30f,66,0);
						tp.to = new Vector3(-15f,66,0);
						tp.duration = 0.5f;
						tp.style = UITweener.Style.PingPong;
						tp.Reset();
						tp.enabled = true;
					}
					else {
						tp = TweenPosition.Begin(BossUnit,0.5f,new Vector3(-15f,66,0));
						tp.from = new Vector3(-30f,66,0);
						tp.style = UITweener.Style.PingPong;
					}
					BossUnit.SetActive(true);
				}
				else if(checkFirstVis(limit-1)) {
					// Outside the boss wave, the boss is shown at -160 when limit-1 is below five,
					// and hidden at -232 otherwise.
					BossUnit.transform.localPosition		= new Vector3(-160,66,0);
					BossUnit.SetActive(true);
				}
				else {
					BossUnit.transform.localPosition		= new Vector3(-232,66,0);
					BossUnit.SetActive(false);
				}
			}
		}
		/*
		@brief 各ユニットの表示非表示
		@date 2014/9/18
		*/
		private bool	EnemyUnitVisCheck(int limit,int ind)
		{
			// Returns whether slot ind is drawn when limit waves remain; any case not listed below
			// returns true.
			bool			ret			= true;
			//最大数３未満だと、
			if(EnemyCount < 3)
			{
				//Limitで切る
				switch(limit)
				{
					// With fewer than 3 waves: nothing is shown at limit 0, only slot 1 at limit
					// 1, and every slot otherwise.
					case 0:
						ret				= false;
						break;
					case 1:
						if(ind != 1) {
							ret = false;
						}
						break;
				}
			}
			//３の場合
			else if(EnemyCount == 3)
			{
				switch(limit)
				{
					// With exactly 3 waves: nothing at limit 0, only slot 2 at limit 1, and slots
					// up to 2 at limit 2.
					case 0:
						ret				= false;
						break;
					case 1:
						if(ind != 2) {
							ret = false;
						}
						break;
					case 2:
						if(ind > 2) {
							ret = false;
						}
						break;
				}
			}
			//ほかは残り数で判定
			else {
				// Above 3 waves, each limit allows a fixed set: 0 gives slot 3; 1 gives 0 and 3; 2
				// gives 0, 2 and 3; 3 gives 0 to 3; 4 adds 6; 5 adds 5 and 6; 6 gives 0 to 6; and
				// above 6 every id passes, including 7 to 9.
				switch(limit)
				{
					case 0:
						if(ind != 3) {
							ret = false;
						}
						break;
					case 1:
						if(ind == 1 || ind == 2 || ind > 3) {
							ret = false;
						}
						break;
					case 2:
						if(ind == 1 || ind > 3) {
							ret = false;
						}
						break;
					case 3:
						if(ind > 3) {
							ret = false;
						}
						break;
					case 4:
						if(ind == 4 || ind == 5 || ind > 6) {
							ret = false;
						}
						break;
					case 5:
						if(ind == 4 || ind > 6) {
							ret = false;
						}
						break;
					case 6:
						if(ind > 6) {
							ret = false;
						}
						break;
				}
			}
			return ret;
		}
		/*
		@brief ボスくん表示できるかよ
		@date 2014/9/19
		@param int limit=残り敵数
		*/
		private bool checkFirstVis(int limit)
		{
			// The boss becomes visible once fewer than five waves remain; zero and negative counts
			// also return true.
			if(limit < 5) {
				return true;
			}
			return false;
		}
	}
}
