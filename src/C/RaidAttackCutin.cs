/*
 * Plays the cut-in animation for a raid boss attack, showing the leader card's banner beside the
 * boss's banner. Init must run before Appear, because Appear and its helpers read the leader, the
 * battle and the attack points that Init stores. Appear loads the images, fills the combo display,
 * starts one of two timed coroutine sequences and wires a tap collider to CutinEnd. Both sequences
 * end by calling CutinEnd, so the public IsCutinEnd flag turns true after the animation or on the
 * first tap, whichever comes first.
 */
using UnityEngine;
using System.Collections;
using Models;
using Utility;
using Utility.Server;

namespace C
{
	public class RaidAttackCutin : drataLorBehaviour
	{
		/// <summary>
		/// These objects are assigned from outside this class, and the sequences look up fixed
		/// child paths under them, so each must contain the children named below.
		/// </summary>
		public GameObject go_AssaultAttack;
		public GameObject go_NormalAttack;
		public GameObject go_LeaderCutin;
		public GameObject go_RaidCutin;
		public GameObject go_Background;
		public GameObject go_RaidCombo;
		
		/// <summary>
		/// Attack points spent on this attack; Appear compares this value with the event maximum to
		/// choose between the two sequences.
		/// </summary>
		private int useAttackPt;
		public UserCardStructure leader;
		public RaidBossBattleStructure raidBb;
		
		/// <summary>
		/// Only CutinEnd sets this, and nothing here resets it, so a reused instance stays marked
		/// as finished.
		/// </summary>
		public bool IsCutinEnd;
		
		public void Init(UserCardStructure leader, RaidBossBattleStructure raidBb, int useAttackPt)
		{
			this.leader = leader;
			this.raidBb = raidBb;
			this.useAttackPt = useAttackPt;
		}
		
		public void Appear()
		{
			UpdateView();
			
			// Spending less than the event maximum plays the normal sequence, and spending the
			// maximum plays the assault sequence; with a maximum of 3, spending 1 or 2 is normal
			// and 3 is assault.
			if(useAttackPt < G.Instance.User.St.RaidBoss.EventUser.MaxAttackPt)
				StartCoroutine(NormalAttackView());
			else
				StartCoroutine(AssaultAttackView());

			// A tap only sets the flag through CutinEnd, so the running coroutine keeps animating
			// even though the cut-in already counts as finished.
			GameObject go_BoxCollider = transform.FindChild("BoxCollider").gameObject;
			SetButtonEvent(go_BoxCollider, "OnClick", gameObject, "CutinEnd", false);
		}
		
		/// <summary>
		/// The two banner loads finish later through callbacks; the combo panel is updated only
		/// when at least one combo is active, and the background fades from transparent to opaque
		/// over 0.3 s.
		/// </summary>
		public void UpdateView()
		{
			UpdateLeaderImage();
			UpdateRaidImage();

			// コンボ表示
			if(raidBb.CurrentComboCount > 0)
			{
				go_RaidCombo.SetActive(true);
				UpdateCurrentComboCount();
				UpdatePowerupFactor();
			}

			// 背景ＢＧ
			TweenAlpha.Begin(go_Background, 0.3f, 1f).from = 0f;
		}

		/// <summary>
		/// Returns without loading when there is no leader or no bundle info; otherwise a coroutine
		/// on this component loads the texture and applies it to Thumb/Image, but only if a
		/// non-null texture arrives.
		/// </summary>
		public void UpdateLeaderImage()
		{
			if(leader == null) return;
			
			var info = leader.Card.Image640x158AbInfo;
			if(info == null) return;
			
			var request = new AssetBundleRequestManager<Texture2D>(info);
			request.SetCallback((Texture2D texture) => {
				if(texture == null) return;

				GameObject go_Image = go_LeaderCutin.transform.FindChild("Thumb/Image").gameObject;
				SetUITexture(go_Image, texture);
			});
			
			StartCoroutine(request.Load());
		}

		/// <summary>
		/// Uses the same load-and-apply pattern as the leader image, taking the boss enemy card and
		/// the boss banner object instead.
		/// </summary>
		public void UpdateRaidImage()
		{
			if(raidBb == null) return;
			
			var info = raidBb.Boss.BossEnemyCard.Card.Image640x158AbInfo;
			if(info == null) return;
			
			var request = new AssetBundleRequestManager<Texture2D>(info);
			request.SetCallback((Texture2D texture) => {
				if(texture == null) return;

				GameObject go_Image = go_RaidCutin.transform.FindChild("Thumb/Image").gameObject;
				SetUITexture(go_Image, texture);
			});
			
			StartCoroutine(request.Load());
		}
		
		// 通常攻撃
		public IEnumerator NormalAttackView()
		{
			// カットイン
			go_RaidCutin.transform.localPosition = new Vector3(-400, 130, 0);
			// The boss banner starts at the left and above centre, and the leader banner at the
			// right and below; the tweens move only x to 0, so both keep their ±130 vertical
			// offsets.
			go_LeaderCutin.transform.localPosition = new Vector3(400, -130, 0);
			
			go_RaidCutin.SetActive(true);
			go_LeaderCutin.SetActive(true);
			go_NormalAttack.SetActive(true);
			
			SoundManager.Instance.PlaySE("SE017");
			// Timeline: a 0.6 s hold, the 0.5 s slide inside a 0.8 s wait, then a 1.1 s black fade
			// and a 1.5 s zoom; about 2.9 s pass before CutinEnd.
			yield return new WaitForSeconds (0.6f);
			
			iTween.MoveTo(go_RaidCutin,   iTween.Hash("x", 0f, "islocal", true, "time", 0.5f));
			iTween.MoveTo(go_LeaderCutin, iTween.Hash("x", 0f, "islocal", true, "time", 0.5f));

			yield return new WaitForSeconds (0.8f);
			
			GameObject go_BlackOverlay = go_NormalAttack.transform.FindChild ("BlackOverlay").gameObject;
			go_BlackOverlay.SetActive (true);
			TweenAlpha.Begin (go_BlackOverlay, 1.1f, 1f).from = 0;
			
			// Scales the whole cut-in root to twice its size, not a single banner.
			iTween.ScaleTo(gameObject, iTween.Hash("x", 2.0f, "y", 2.0f, "islocal", true, "time", 1.5f));
			
			yield return new WaitForSeconds(1.5f);
			
			// If a tap already called CutinEnd, this call just sets the flag again.
			CutinEnd();
			
			yield return null;
		}
		
		// 必殺攻撃
		public IEnumerator AssaultAttackView()
		{
			// カットイン
			go_RaidCutin.transform.localPosition = new Vector3(0, 340, 0);
			// The banners start stacked 340 units above and below centre; their later motion comes
			// from the existing TweenPosition components, whose destinations are not set in this
			// class.
			go_LeaderCutin.transform.localPosition = new Vector3(0, -340, 0);
			
			go_RaidCutin.SetActive(true);
			go_LeaderCutin.SetActive(true);
			go_AssaultAttack.SetActive(true);

			SoundManager.Instance.PlaySE("SE016");
			GameObject go_Text0Effect = go_AssaultAttack.transform.FindChild("Texts/Text0Effect").gameObject;
			GameObject go_Text1Effect = go_AssaultAttack.transform.FindChild("Texts/Text1Effect").gameObject;
			
			// テキスト表示
			yield return new WaitForSeconds(0.2f);
			// The two text effects appear 0.2 s and 0.35 s after the sequence starts.
			go_Text0Effect.SetActive(true);
			yield return new WaitForSeconds(0.15f);
			go_Text1Effect.SetActive(true);
			
			// カットイン移動
			go_RaidCutin.GetComponent<TweenPosition>().enabled = true;
			// Enabling these components is what starts the banner motion.
			go_LeaderCutin.GetComponent<TweenPosition>().enabled = true;
			
			yield return new WaitForSeconds(1f);
			
			// 十字カットイン
			GameObject go_Thunder = go_AssaultAttack.transform.FindChild("Thunder").gameObject;
			go_Thunder.SetActive(true);

			// Total: 0.2 + 0.15 + 1 + 2.4 + 0.3 + 2 = 6.05 s before CutinEnd, about twice as long
			// as the normal sequence.
			yield return new WaitForSeconds(2.4f);

			// ホワイトアウト
			GameObject go_WhiteFlash	= go_AssaultAttack.transform.FindChild("WhiteFlash").gameObject;
			GameObject go_WhiteOverlay	= go_AssaultAttack.transform.FindChild("WhiteOverlay").gameObject;
			go_WhiteFlash.SetActive(true);
			
			yield return new WaitForSeconds(0.3f);
			
			// The flash shows first; 0.3 s later the overlay fades in over 0.3 s and then holds
			// for the final 2 s.
			go_WhiteOverlay.SetActive(true);
			TweenAlpha.Begin(go_WhiteOverlay, 0.3f, 1f).from = 0;
			
			yield return new WaitForSeconds(2f);
			
			CutinEnd();
			
			yield return null;
		}
		
		public void CutinEnd()
		{
			IsCutinEnd = true;
		}
		
		/// <summary>
		/// Caps the combo count at 999 so that it fits the three sprite digits; 1234 becomes 999.
		/// </summary>
		public int CheckCurrentComboCount
		{
			get
			{
				int MaxComboCount = 999;
				int number = raidBb.CurrentComboCount;
				
				if(number > MaxComboCount)
					number = MaxComboCount;
				
				return number;
			}
		}
		
		/// <summary>
		/// Turns the multiplier into tenths for three-digit display and caps the result at 999; a
		/// factor of 1.5 gives 15, and 150.0 gives 1500, which becomes 999.
		/// </summary>
		public int CheckPowerupFactor
		{
			get
			{
				double factor = raidBb.GetComboPowerupFactor();
				int maxPowerupFactor = 999;
				
				int number = Mathf.RoundToInt((float)factor * 10f);
				
				if(number > maxPowerupFactor)
					number = maxPowerupFactor;
				
				return number;
			}
		}
		
		/// <summary>
		/// Pads the capped count to three digits with "d3" and builds each sprite name from the
		/// prefix plus one digit; 42 gives "042", so Num shows 2, Num10 shows 4 and Num100 is
		/// hidden. The tens sprite is hidden only when the hundreds digit is also zero, so 105
		/// keeps its middle 0.
		/// </summary>
		public void UpdateCurrentComboCount()
		{
			GameObject go_Numbers = go_RaidCombo.transform.FindChild("ComboCount/Numbers").gameObject;
			GameObject go_Num   = go_Numbers.transform.FindChild ("Num").gameObject;
			GameObject go_Num10 = go_Numbers.transform.FindChild ("Num10").gameObject;
			GameObject go_Num100 = go_Numbers.transform.FindChild ("Num100").gameObject;
			
			string baseSprite = "QuestBattle_Text";
			string t1 = CheckCurrentComboCount.ToString("d3");
			
			string _num = t1.Substring(2,1);
			string _num10 = t1.Substring(1,1);
			string _num100 = t1.Substring(0,1);
			
			// Hidden digits still get their sprite names assigned below; hiding affects only
			// whether they are visible.
			if(_num100 == "0")
			{
				go_Num100.SetActive(false);
				
				if(_num10 == "0")
				{
					go_Num10.SetActive(false);
				}
			}
			
			go_Num.GetComponent<UISprite>().spriteName		= baseSprite + _num;
			go_Num10.GetComponent<UISprite>().spriteName	= baseSprite + _num10;
			go_Num100.GetComponent<UISprite>().spriteName	= baseSprite + _num100;
		}
		
		/// <summary>
		/// Uses the same three-digit padding for the factor in tenths, but only the hundreds digit
		/// can be hidden, so 15 shows "1" and "5". When that digit is hidden, the attack label
		/// moves 21 units right to close the gap.
		/// </summary>
		public void UpdatePowerupFactor()
		{
			GameObject go_AttackSprite	= go_RaidCombo.transform.FindChild("PowerupFactor/TextAttack").gameObject;
			GameObject go_Numbers		= go_RaidCombo.transform.FindChild("PowerupFactor/Numbers").gameObject;
			GameObject go_Num			= go_Numbers.transform.FindChild ("Num").gameObject;
			GameObject go_Num10			= go_Numbers.transform.FindChild ("Num10").gameObject;
			GameObject go_Num100		= go_Numbers.transform.FindChild ("Num100").gameObject;
			
			string baseSprite = "QuestBattle_Text";
			string t1 = CheckPowerupFactor.ToString("d3");
			
			string _num = t1.Substring(2,1);
			string _num10 = t1.Substring(1,1);
			string _num100 = t1.Substring(0,1);

			if(_num100 == "0")
			{
				// The shift is added to the label's current position rather than set to a fixed
				// position.
				Vector3 beforeScale = go_AttackSprite.transform.localPosition;
				go_AttackSprite.transform.localPosition = new Vector3(beforeScale.x + 21f, beforeScale.y, beforeScale.z);
				go_Num100.SetActive(false);
			}
			
			go_Num.GetComponent<UISprite>().spriteName		= baseSprite + _num;
			go_Num10.GetComponent<UISprite>().spriteName	= baseSprite + _num10;
			go_Num100.GetComponent<UISprite>().spriteName	= baseSprite + _num100;
		}
	}
}
