/*
 * Shows one deck card on the quest result screen and animates its experience gauge. Init sets the
 * inherited unit fields and stores the card, and UpdateView starts the card image load.
 * SetQuestResultLog supplies per-card result values that renderLvUpGauge reads. It tweens the bar
 * from the pre-quest experience to the current one, or on a level-up to full width and then the
 * Lvup effect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Utility;
using Utility.Server;
using Models;
using C.Ucard.Object;

namespace C.Quest.Object
{
		public class ResultDeckCardObject : UnitObject
		{
				/// <summary>
				/// Result values keyed by "update_level" and "update_keiken"; when null, the gauge
				/// starts from empty.
				/// </summary>
				protected Dictionary<string,int> questResultLog {
						get;
						set;
				}

				protected ResourceManager resourceManager {
						get;
						set;
				}

				public ResultDeckCardObject () : base ()
				{
				}

				public void Init (UserCardStructure ucard, ResourceManager resourceManager)
				{
						startAbRequest = false;
						IsUnionSelect = false;
						IsDeckCard = false;
						isDummyImageActive = true;
						SortKey = "Lv";
						this.Structure = ucard;
						this.resourceManager = resourceManager;
				}

				public void UpdateView ()
				{
						renderCardImage ();  
				}

				/// <summary>
				/// The Loading object is hidden as soon as the load starts, not when the texture
				/// arrives, and stays visible when the card has no image info.
				/// </summary>
				private void renderCardImage ()
				{
						GameObject sprite = this.transform.FindChild ("CardImage/Sprite").gameObject;
						sprite.SetActive (true);		
						AssetBundleInfoStructure infoSt = Structure.Card.Image140x140AbInfo;
						if (infoSt == null) {
								return;
						}
						AssetBundleRequestManager<Texture2D> abm = new AssetBundleRequestManager<Texture2D> (infoSt);
						abm.SetCallback (delegate(Texture2D texture) {
								if (texture == null) {
										return;
								}
								SetUITexture (sprite, texture);
						});
						G.Instance.StartCoroutine (abm.Load ());
						this.transform.FindChild ("CardImage/Loading").gameObject.SetActive (false);
				}

				public void SetResourceManager (ResourceManager resourceManager)
				{
						this.resourceManager = resourceManager;
				}

				public void SetQuestResultLog (Dictionary<string,int> resultLog)
				{
						questResultLog = resultLog;
				}

				/// <summary>
				/// The bar's x scale runs from 0 to 47. Without a level-up, CurrentKeiken 60,
				/// NextKeiken 100 and update_keiken 20 give a start of 40/100 × 47 = 18.8 and an
				/// end of 60/100 × 47 = 28.2. A value outside 1..NextKeiken counts as 0. With
				/// update_level 1 or more the start stays 0, because the experience branch is
				/// skipped, and the end is the full 47.
				/// </summary>
				public bool renderLvUpGauge ()
				{
						bool lvUpFlag = false;
						float gaugeTotalWidth = 47.0f;
						int inputedKeiken = 0;
						if (questResultLog != null) {
								if (questResultLog.ContainsKey ("update_level") && questResultLog ["update_level"] >= 1) {
										lvUpFlag = true;
								} else if (questResultLog.ContainsKey ("update_keiken")) {
										int diff = questResultLog ["update_keiken"];
										inputedKeiken = Structure.CurrentKeiken - diff;
										if (inputedKeiken < 0) {
												inputedKeiken = 0;
										}
								}
						}
			
						GameObject gauge = transform.FindChild ("Gauge").gameObject;
						float totalPercentage = 0.0f;
						if (Structure.CurrentKeiken > 0 && Structure.CurrentKeiken <= Structure.NextKeiken) {
								totalPercentage = (float)Structure.CurrentKeiken / (float)Structure.NextKeiken;
						}
						GameObject gaugeBar = gauge.transform.FindChild ("Bar").gameObject;
						Vector3 baseVec = gaugeBar.transform.localScale;
						float inputPercentage = 0.0f;
						if (inputedKeiken > 0 && inputedKeiken <= Structure.NextKeiken) {
								inputPercentage = gaugeTotalWidth * ((float)inputedKeiken / (float)Structure.NextKeiken);
						}
						float nextPercentage = gaugeTotalWidth;
						if (!lvUpFlag) {
								nextPercentage = gaugeTotalWidth * totalPercentage;
						}
						if (nextPercentage > gaugeTotalWidth) {
								nextPercentage = gaugeTotalWidth;
						}
						gaugeBar.transform.localScale = new Vector3 (inputPercentage, baseVec.y, baseVec.z);
						TweenScale scale = TweenScale.Begin (gaugeBar, 1.0f, new Vector3 (nextPercentage, baseVec.y, baseVec.z));
						scale.from = new Vector3 (inputPercentage, baseVec.y, baseVec.z);
						// The tween calls showLvUpEffect on this object by its name when it
						// finishes, so that method must keep its name.
						scale.eventReceiver = base.gameObject;
						if (lvUpFlag) {
								scale.callWhenFinished = "showLvUpEffect";
						}
						return lvUpFlag;
				}
	
				private void showLvUpEffect ()
				{
						this.transform.FindChild ("Lvup").gameObject.SetActive (true);
				}
		}			
}
