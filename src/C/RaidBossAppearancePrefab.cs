/*
 * Shows the raid boss appearance screen: a timed reveal with sounds, a status panel with the
 * boss's name, level, type icon and image, and a countdown to the boss's escape that refreshes
 * every half second. Init must be called first, because setDatas and LoadRaidImages read the
 * battle and boss card it stores. ShowRaidBossEffect stores a target object and a method name
 * during the sequence, and at the end skipEffect sends that message once and then clears both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using C.Object;

namespace C
{
	public class RaidBossAppearancePrefab : C.drataLorSceneBehaviour
	{
		private RaidBossBattleStructure raidBb;
		private CardStructure BossCard;
		private string CallBackFunc = string.Empty;
		private GameObject CallBackObje;
		
		public void Init(RaidBossBattleStructure raidBb)
		{
			this.raidBb = raidBb;
			BossCard = this.raidBb.Boss.BossEnemyCard.Card;
		}
		
		/// <summary>
		/// Fades out the background music on the global coroutine runner, then reveals parts in
		/// order: the boss view at once, the line at 1.25 s, the text and status panel at 3.25 s, a
		/// sound effect at 3.75 s and the callback at 6.25 s.
		/// </summary>
		public IEnumerator ShowRaidBossEffect(GameObject go, string funcName)
		{
			G.Instance.StartCoroutine(SoundManager.Instance.FadeOutBGM());
			
			gameObject.SetActive(true);
			SoundManager.Instance.PlaySE("Jingle002");
			
			GameObject go_BossView = transform.FindChild("BossView").gameObject;
			go_BossView.SetActive(true);
			
			yield return new WaitForSeconds(0.5f);

			// The callback target is stored only after the first 0.5 s; skipEffect reads it at the
			// end of the sequence.
			CallBackObje = go;
			CallBackFunc = funcName;
			
			yield return new WaitForSeconds(0.75f);
			
			GameObject go_Line = transform.FindChild("BossView/Line").gameObject;
			go_Line.SetActive(true);

			yield return new WaitForSeconds(2f);

			GameObject go_Text = transform.FindChild("BossView/BossText").gameObject;
			go_Text.SetActive(true);

			Transform t_Status = transform.FindChild ("Status");
			// Setting the scale to one is what reveals the status panel at this point.
			t_Status.localScale = new Vector3(1, 1, 1);
			
			yield return new WaitForSeconds(0.5f);
			SoundManager.Instance.PlaySE("SE061");
				
			yield return new WaitForSeconds(2.5f);

			skipEffect();
			
			yield return null;
		}
		
		/// <summary>
		/// All of the work happens on the coroutine's first step; the countdown refresh starts at
		/// once and repeats every 0.5 s.
		/// </summary>
		public IEnumerator setDatas(string BossName, int BossLv)
		{
			var t_NameParts = transform.FindChild("Status/NameParts/Text");

			LoadRaidImages();
			
			UpdateText(t_NameParts.FindChild("name").gameObject, BossName);
			// The bracketed hex code is an inline colour tag, so only the level number is tinted.
			UpdateText(t_NameParts.FindChild("lv").gameObject, string.Format("LV:[ffff99]{0}",BossLv));
			
			transform.FindChild("Status/Type/img").GetComponent<UISprite>().spriteName = BossCard.Type.IconSpriteName;
			InvokeRepeating("updateBossEscapeDelta", 0, 0.5f);
			
			yield return null;
		}
		
		/// <summary>
		/// Does nothing when the boss has no raid image info. When a non-null texture arrives, it
		/// is applied and the parent's scale and alpha tweens are enabled, so the image animates in
		/// only after it has loaded.
		/// </summary>
		public void LoadRaidImages()
		{
			AssetBundleInfoStructure info = null;
			info = raidBb.Boss.RaidImageAssetBundleInfo;
			
			if(info != null)
			{
				var rm = new AssetBundleRequestManager<Texture2D>(info);
				
				GameObject BossImageParent = transform.FindChild("BossImage").gameObject;
				GameObject BossImage = BossImageParent.transform.FindChild("img").gameObject;
				rm.SetCallback((Texture2D texture) => 
				{
					if(texture != null)
					{
						SetUITexture(BossImage, texture);
						BossImageParent.GetComponent<TweenScale>().enabled = true;
						BossImageParent.GetComponent<TweenAlpha>().enabled = true;
					}
				});
				
				G.Instance.StartCoroutine(rm.Load());
			}
		}
		
		/// <summary>
		/// Sends only when both a target and a non-empty method name are set; clearing them
		/// afterwards stops the message from being sent twice.
		/// </summary>
		private void skipEffect()
		{
			// スキップボタン表示時はスキップした後に指定のメソッドを呼ぶ
			if(CallBackObje != null && CallBackFunc.Length > 0)
			{
				CallBackObje.SendMessage(CallBackFunc);
				CallBackObje = null;
				CallBackFunc = string.Empty;
			}
		}
		
		/// <summary>
		/// A time of zero or less shows the fixed escape text; more than 24 hours shows whole days;
		/// otherwise hours:minutes while at least an hour remains, else minutes:seconds. For
		/// example, 30 h shows 1 day, 2 h 5 m shows 02:05 and 4 m 9 s shows 04:09.
		/// </summary>
		public void updateBossEscapeDelta()
		{
			GameObject go = transform.FindChild("Status/NameParts/Text/time").gameObject;
			var escapeDt = raidBb.EscapeDelta;
			
			string time = string.Empty;
			if(escapeDt <= new TimeSpan(0))
			{
				time = "逃走";
			}
			else
			{
				if(escapeDt.TotalHours > 24)
				{
					time = string.Format("{0}日", escapeDt.Days);
				}
				else
				{
					if(escapeDt.Hours > 0)
					{
						time = string.Format("{0}:{1}",
						                     escapeDt.Hours.ToString("d2"),
						                     escapeDt.Minutes.ToString("d2")
						                     );
					}
					else
					{
						time = string.Format("{0}:{1}",
						                     escapeDt.Minutes.ToString("d2"),
						                     escapeDt.Seconds.ToString("d2")
						                     );
					}
				}
			}
			
			UpdateText(go, time);
		}
	}
}
