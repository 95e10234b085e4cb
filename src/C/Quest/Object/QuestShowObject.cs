/*
 * Renders one quest entry in a quest list. Init picks the frame, badge group and background tint
 * from the quest type and open state, and dims a closed quest. UpdateView then fills the labels,
 * the stage arrows or secret-box reward icons, the bonus item and, for card quests, the target
 * card image. Init must run first, because UpdateView, UpdateData and the image callbacks read the
 * SelectSpObject it chooses. Calling onClearShowMode before UpdateView replays the step from the
 * last cleared stage. Textures arrive through asset bundle callbacks, after UpdateView has
 * returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.Object;
using Models;
using Utility;
using Utility.Server;

namespace C.Quest.Object
{
		public class QuestShowObject : ListObjectBase
		{
				public GameObject BossLevel;
				public GameObject LabelHp;
				public GameObject QuestName;
				/// <summary>
				/// Set by UpdateView to the "Advance" or "Advance_complete" child of DynamicParts,
				/// depending on the stage choice type.
				/// </summary>
				private Transform Advance;
				public GameObject go_NewIcon;
				public GameObject MoveAdvanceIcon;
				public GameObject StageElementsType;
				public GameObject StageElementsNoneType;
				public GameObject DynamicParts;
				public GameObject SpObjects;
				public GameObject FrameObjects;
				public GameObject CommonObject;
				/// <summary>
				/// Badge group under SpObjects chosen by Init from the quest type; event labels,
				/// the main-quest part label and the card image are all looked up through it.
				/// </summary>
				private GameObject SelectSpObject;
				private GameObject SelectFrameObject;
				public GameObject Background;
				/// <summary>
				/// Set by onClearShowMode; when true, UpdateView animates the moving icon onto the
				/// last cleared stage arrow.
				/// </summary>
				private bool ClearShowMode;
				protected UserQuestStructure Structure;
				protected QuestResultLogStructure QuestLogStructure;
				/// <summary>
				/// False marks a closed quest: Init dims the entry and the image callbacks grey the
				/// loaded textures.
				/// </summary>
				private bool OpenQuestFlag = true;
				/// <summary>
				/// Child index of the last arrow drawn as cleared in UpdateView; stays -1 when no
				/// stage is cleared.
				/// </summary>
				private int lastClearStageIndex = -1;

				public QuestShowObject ()
				{
				}

				public void SetLog (QuestResultLogStructure logSt)
				{
						QuestLogStructure = logSt;
				}

				public UserQuestStructure GetStructure ()
				{
						return Structure;
				}

				/// <summary>
				/// Builds a color from 0–255 style components by dividing by 256, with zero or
				/// negative components mapped to 0; for example 200 gives 0.78125.
				/// </summary>
				private Color clr (int r, int g, int b, int a)
				{
						return new Color ((r > 0 ? r / 256.0f : 0), (g > 0 ? g / 256.0f : 0), (b > 0 ? b / 256.0f : 0), (a > 0 ? a / 256.0f : 0));
				}

				public void Init (UserQuestStructure st, bool openFlag)
				{
						Structure = st;
						OpenQuestFlag = openFlag;
						QuestStructure quest = Structure.Quest;
						string frameName = "Frame_normal";
						string spName = "Free";
						// This default tint and the Frame_normal/Free names above cover "free" and
						// any unrecognised quest type.
						Color BackgroundColor = clr (0, 16, 58, 200);
						switch (quest.QuestType) {
						case "main":
								BackgroundColor = clr (73, 0, 0, 200);
								frameName = "Frame_gold";
								spName = "Main";
								break;
						case "event":
								BackgroundColor = clr (0, 39, 16, 200);
								spName = "Event";
								break;
						case "card":
								// Card quests use a darker tint and the Frame_dim frame when
								// closed.
								if (OpenQuestFlag) {
										BackgroundColor = clr (32, 3, 49, 200);
										frameName = "Frame_card";
								} else {
										BackgroundColor = clr (21, 5, 23, 200);
										frameName = "Frame_dim";
								}
								spName = "Card";
								break;
						case "pvp":
								BackgroundColor = clr (73, 0, 0, 200);
								frameName = "Frame_gold";
								spName = "PvP";
								break;
						case "free":
						default:
								break;
						}
						// Transform.FindChild returns null for a missing child, so spName and
						// frameName must exist under SpObjects and FrameObjects or reading
						// .gameObject throws.
						SelectSpObject = SpObjects.transform.FindChild (spName).gameObject;
						Background.GetComponent<UISprite> ().color = BackgroundColor;
						SelectFrameObject = FrameObjects.transform.FindChild (frameName).gameObject;
						SelectFrameObject.SetActive (true);
						SelectSpObject.SetActive (true);
						// Open PvP quests show no element icon or boss image; other open quests
						// show the enemy element sprite, or the no-type marker when GetEnemyType
						// is null.
						if (OpenQuestFlag) {
								if (quest.QuestType == "pvp") {
										StageElementsType.SetActive (false);
										SelectFrameObject.transform.FindChild ("BossImage").gameObject.SetActive (false);
								} else {
										CardTypeStructure cardType = quest.GetEnemyType;
										if (cardType == null) {
												StageElementsNoneType.SetActive (true);
										} else {
												StageElementsType.transform.FindChild ("icon").GetComponent<UISprite> ().spriteName = cardType.IconSpriteName;
												StageElementsType.SetActive (true);
										}
								}
						} else {
								// Closed quests hide the element icon and are greyed by DimColor,
								// which reads SelectSpObject and so must follow its assignment
								// above.
								StageElementsType.SetActive (false);
								DimColor ();
						}
				}

				public void onClearShowMode ()
				{
						ClearShowMode = true;
				}

				/// <summary>
				/// Started from UpdateView in clear-show mode: after 0.5 s it reveals the icon
				/// prepared by setUpMoveAdvanceIcon and plays one sound, then another 0.8 s later,
				/// ending about 1.5 s after the start.
				/// </summary>
				public IEnumerator ShowStepUp ()
				{
						yield return new WaitForSeconds (0.5f);
						MoveAdvanceIcon.SetActive (true);
						SoundManager.Instance.PlaySE ("SE031");
						yield return new WaitForSeconds (0.8f);
						SoundManager.Instance.PlaySE ("SE026");
						yield return new WaitForSeconds (0.2f);
				}

				/// <summary>
				/// Places MoveAdvanceIcon 27 units left of the target arrow and sets its
				/// TweenPosition to slide from there onto the arrow; type 0, the first arrow, also
				/// enables the fade-in TweenAlpha, while every other type only slides.
				/// </summary>
				private void setUpMoveAdvanceIcon (GameObject tgt, int type)
				{
						Vector3 pos;
						TweenPosition tweenpos;
						switch (type) {
						case 0:
								MoveAdvanceIcon.GetComponent<TweenAlpha> ().enabled = true;
								pos = tgt.transform.localPosition;
								tweenpos = MoveAdvanceIcon.GetComponent<TweenPosition> ();
								tweenpos.to = pos;
								pos.x -= 27;
								tweenpos.from = pos;
								MoveAdvanceIcon.transform.localPosition = pos;
								break;
						case 1:
						case 2:
						default:
								pos = tgt.transform.localPosition;
								tweenpos = MoveAdvanceIcon.GetComponent<TweenPosition> ();
								tweenpos.to = pos;
								pos.x -= 27;
								tweenpos.from = pos;
								MoveAdvanceIcon.transform.localPosition = pos;
								break;
						}
				}

				/// <summary>
				/// Returns one arrow name per stage id, in order: three stage ids give Icon00 to
				/// Icon02. More than four stage ids makes GetRange throw.
				/// </summary>
				public List<string> GetAdvanceChildNames ()
				{
						List<string> list = new List<string> { "Icon00", "Icon01", "Icon02", "Icon03" };
						int num = Structure.Quest.StageIds.Count;
						return list.GetRange (0, num);
				}

				public void UpdateView ()
				{
						QuestStructure quest = Structure.Quest;
						GameObject label = LabelHp;
						int hp = quest.QuestPt;
						UpdateText (label, hp.ToString ());
						UpdateText (QuestName, quest.Name);
						// Only event quests fill the restriction badge text through UpdateData.
						if (quest.QuestType == "event") {
								UpdateData ();
						}
						// pointedCount is the stage ordinal matched against ClearedStageIndex.
						// With three stages and cleared {0, 1}, Icon00 and Icon01 get the cleared
						// sprite, Icon02 the pending one, Icon03 is hidden, and
						// lastClearStageIndex ends at 1.
						if (quest.StageChoiceType == "inorder") {
								Advance = DynamicParts.transform.FindChild ("Advance");
								Advance.gameObject.SetActive (true);
								List<string> childs = GetAdvanceChildNames ();
								int max = Advance.gameObject.transform.childCount;
								int pointedCount = 0;
								for (int i = 0; i < max; ++i) {
										Transform advanceIcon = Advance.FindChild ("Icon0" + i);
										if (advanceIcon != null) {
												if (childs.Contains (advanceIcon.name)) {
														UISprite uis = advanceIcon.GetComponent<UISprite> ();
														if (Structure.ClearedStageIndex != null && Structure.ClearedStageIndex.Contains (pointedCount)) {
																lastClearStageIndex = i;
																uis.spriteName = "arrow_quest_already";
														} else {
																uis.spriteName = "arrow_quest_still";
														}
														advanceIcon.gameObject.SetActive (true);
														pointedCount++;
												} else {
														advanceIcon.gameObject.SetActive (false);
												}
										}
								}
						
								if (quest.QuestType == "main") {
										UILabel l = SelectSpObject.transform.FindChild ("dynamic/QuestPart").GetComponent<UILabel> ();
										Logger.Log (lastClearStageIndex);
										// Shows AreaId minus one, floored at 0, and
										// lastClearStageIndex + 2 as the stage: AreaId "3" with
										// last cleared index 1 shows "2-3", and with nothing
										// cleared "2-1". int.Parse throws if AreaId is not
										// numeric.
										int area = int.Parse (quest.AreaId) - 1;
										if (area < 0) {
												area = 0;
										}
										l.text = string.Format ("{0}-{1}", area, lastClearStageIndex + 2);
								}
								if (ClearShowMode) {
										// tgt is 0 when the last cleared arrow is the first child,
										// 2 when it is the last child of Advance, otherwise 1; the
										// arrow is set back to the pending sprite so the moving
										// icon can land on it.
										int tgt = 1;
										if (lastClearStageIndex == 0) {
												tgt = 0;
										} else if (lastClearStageIndex == max - 1) {
												tgt = 2;
										}
										Transform advanceIcon = Advance.FindChild ("Icon0" + lastClearStageIndex);
										if (advanceIcon != null) {
												UISprite uis = advanceIcon.GetComponent<UISprite> ();
												uis.spriteName = "arrow_quest_still";
												setUpMoveAdvanceIcon (advanceIcon.gameObject, tgt);
										}
										StartCoroutine (ShowStepUp ());
								}
						} else if (quest.StageChoiceType != "none") {
								Advance = DynamicParts.transform.FindChild ("Advance_complete");
								Advance.gameObject.SetActive (true);
								Transform hatena = Advance.FindChild ("hatena");
								int openItemStack = 0;
								for (int i = 0; i < Structure.OpenedSecretBoxIndexes.Count; ++i) {
										int index = Structure.OpenedSecretBoxIndexes [i];
										// childName and advanceIcon are declared inside the loop
										// so each load callback captures its own slot.
										string childName = "Icon0" + index;
										if (index < Advance.childCount && index < quest.CompleteRewardDatas.Count) {
												// The count is taken before the image lookup, so a
												// reward without image info still counts toward
												// completion.
												openItemStack++;
												Transform advanceIcon = Advance.FindChild (childName);
												if (advanceIcon != null) {
														AssetBundleInfoStructure infoSt = quest.CompleteRewardDatas [index].ToRewardObject ().GetImageAssetBundleInfo ();
														if (infoSt == null) {
																continue;
														}
														AssetBundleRequestManager<Texture2D> abm = new AssetBundleRequestManager<Texture2D> (infoSt);
														abm.SetCallback (delegate(Texture2D texture) {
																if (texture != null) {
																		advanceIcon.gameObject.SetActive (true);
																		SetUITexture (advanceIcon.gameObject, texture);
																		hatena.FindChild (childName).gameObject.SetActive (false);
																}
														});
														G.Instance.StartCoroutine (abm.Load ());
												}
										}
								}
								if (quest.CompleteRewardDatas.Count == openItemStack) {
										ItemComplete ();
								}
						}
						if (OpenQuestFlag) {
								go_NewIcon.SetActive (Structure.IsNew);
						}
						// PvP entries replace the boss level and boss image with the user's PvP
						// event rank name.
						if (quest.QuestType == "pvp") {
								BossLevel.SetActive (false);
								CommonObject.transform.FindChild ("parts/BossImage").gameObject.SetActive (false);
								GameObject labelUR = DynamicParts.transform.FindChild ("LabelUserRank").gameObject;
								labelUR.SetActive (true);
								labelUR.GetComponent<UILabel> ().text = G.Instance.User.St.PvP.EventUser.Rank.Name;
						} else {
								BossLevel.GetComponent<UILabel> ().text = quest.BossLevel.ToString ();
						}
						LoadBonusItemImage ();
						if (quest.QuestType == "card") {
								loadImage ();
						}
				}
				/// <summary>
				/// Loads the target card's 166x156 image into the badge's CardImage sprite, tinting
				/// it to 33% brightness for a closed quest; nothing changes when there is no image
				/// info or the texture is null.
				/// </summary>
				private void loadImage ()
				{
						AssetBundleInfoStructure st = Structure.Quest.TargetCard.Image166x156AbInfo;
						if (st == null) {
								return;
						}
						AssetBundleRequestManager<Texture2D> abm = new AssetBundleRequestManager<Texture2D> (st);
						abm.SetCallback ((Texture2D texture) => {
								if (texture == null) {
										return;
								}
								GameObject tex = SelectSpObject.transform.FindChild ("dynamic/CardImage/Sprite").gameObject;
								SetUITexture (tex, texture);
								if (OpenQuestFlag == false) {
										UITexture t = tex.GetComponent <UITexture> ();
										t.color = new Color (1.0f * 0.33f, 1.0f * 0.33f, 1.0f * 0.33f, 1.0f);
								}
						});
						StartCoroutine (abm.Load ());
				}

				/// <summary>
				/// Quests with a card ability show the skill-up sprite instead of an item image.
				/// PvP quests show the next mission's reward and the points still needed, e.g.
				/// CheckEventPt 500 and EventPt 320 give "あと 180 Pt". Other quests show the clear
				/// reward. Missing image info or a null texture shows ChargeItem instead.
				/// </summary>
				private void LoadBonusItemImage ()
				{
						GameObject itemImg = DynamicParts.transform.FindChild ("BonusCharge/itemImg").gameObject;
						GameObject ChargeItem = DynamicParts.transform.FindChild ("BonusCharge/ChargeItem").gameObject;
						GameObject noBonus = base.gameObject.transform.FindChild ("dynamic_parts/BonusCharge/Text").gameObject;
						if (ChargeItem != null && itemImg != null) {
								QuestStructure st = Structure.Quest;
								if (st.CardAbility != null) {
										UISprite spr = ChargeItem.GetComponent<UISprite> ();
										ChargeItem.transform.localScale = new Vector3 (46, 43, 1);
										spr.spriteName = "questSkillupIcon";
										if (OpenQuestFlag == false) {
												spr.color = new Color (0.6f, 0.6f, 0.6f);
										}
										ChargeItem.SetActive (true);
										itemImg.SetActive (false);
										noBonus.SetActive (false);
								} else {
										AssetBundleInfoStructure infoSt = null;
										if (st.QuestType == "pvp") {
												noBonus.SetActive (false);
												GameObject nextGo = DynamicParts.transform.FindChild ("NextMission").gameObject;
												nextGo.SetActive (true);
												GameObject labelPt = nextGo.transform.FindChild ("LabelNextMissionPt").gameObject;
												// With no next mission the point label shows a
												// placeholder and no reward image is loaded.
												if (G.Instance.User.St.PvP.EventUser.NextMission == null) {
														labelPt.GetComponent<UILabel> ().text = "------ Pt";
														return;
												}
												infoSt = G.Instance.User.St.PvP.EventUser.NextMission.RewardObject.GetImageAssetBundleInfo ();
												int restPt = G.Instance.User.St.PvP.EventUser.NextMission.CheckEventPt - G.Instance.User.St.PvP.EventUser.EventPt;
												labelPt.GetComponent<UILabel> ().text = string.Format ("あと {0} Pt", restPt); 
										} else {
												infoSt = st.ClearRewardData.ToRewardObject ().GetImageAssetBundleInfo ();
										}
										if (infoSt == null) {
												ChargeItem.SetActive (true);
												return;
										}
										AssetBundleRequestManager<Texture2D> abm = new AssetBundleRequestManager<Texture2D> (infoSt);
										abm.SetCallback (delegate(Texture2D texture) {
												if (texture == null) {
														ChargeItem.SetActive (true);
														return;
												}
												GameObject tex = itemImg;
												SetUITexture (tex, texture);
												if (OpenQuestFlag == false) {
														UITexture t = tex.GetComponent <UITexture> ();
														t.color = new Color (0.6f, 0.6f, 0.6f);
												}
										});
										G.Instance.StartCoroutine (abm.Load ());
								}
						}
				}

				/// <summary>
				/// Only affects quests whose stage choice type is not "inorder".
				/// </summary>
				private void ItemComplete ()
				{
						if (Structure.Quest.StageChoiceType != "inorder") {
								GameObject label = DynamicParts.transform.FindChild ("Advance_complete/compText").gameObject;
								UpdateText (label, "お宝コンプリート!!");
								DynamicParts.transform.FindChild ("Advance_complete/CompMark").gameObject.SetActive (true);
						}
				}

				/// <summary>
				/// Labels and sprites get about 61% grey from clr(156, ...), while the boss image
				/// keeps full color at about 65% alpha. Null lookups are skipped by changeDimColor,
				/// but the Advance child must exist for the loop.
				/// </summary>
				private void DimColor ()
				{
						Color dc = clr (156, 156, 156, 255);
						Color bc = clr (255, 255, 255, 166);
						changeDimColor (SelectSpObject.transform.FindChild ("static/Thumb"), dc);
						changeDimColor (CommonObject.transform.FindChild ("parts/NeedHp"), dc);
						changeDimColor (CommonObject.transform.FindChild ("parts/BossImage"), bc);
						changeDimColor (DynamicParts.transform.FindChild ("BonusCharge/Text"), dc);
						Transform st = DynamicParts.transform.FindChild ("Advance");
						for (int i = 0; i < st.childCount; ++i) {
								changeDimColor (st.FindChild ("Icon0" + i), dc);
						}
						changeDimColor (DynamicParts.transform.FindChild ("QuestName"), dc);
						changeDimColor (DynamicParts.transform.FindChild ("LabelHp"), dc);
						changeDimColor (DynamicParts.transform.FindChild ("LabelBossLv"), dc);
				}

				/// <summary>
				/// Colors the UISprite if present, otherwise the UILabel; a null transform or one
				/// with neither component is left unchanged.
				/// </summary>
				private void changeDimColor (Transform tgt, Color colo)
				{
						if (tgt != null) {
								if (tgt.GetComponent<UISprite> () != null) {
										tgt.GetComponent<UISprite> ().color = colo;
								} else if (tgt.GetComponent<UILabel> () != null) {
										tgt.GetComponent<UILabel> ().color = colo;
								}
						}
				}

				/// <summary>
				/// Records which branch UpdateData took: IdUnder, DailyCount or common; the timer
				/// and weekday branches leave it unchanged.
				/// </summary>
				private string EventType = string.Empty;

				/// <summary>
				/// Fills the event badge from the first restriction found, in this order: user id
				/// limit, daily count, timer, weekday. With none, only quests whose icon type is
				/// icon_quest_limited get the generic EVENT layout; otherwise the labels stay as
				/// they are.
				/// </summary>
				public void UpdateData ()
				{
						Transform topLabel = SelectSpObject.transform.FindChild ("dynamic/Text/EventNameTop");
						Transform bottomLabel = SelectSpObject.transform.FindChild ("dynamic/Text/EventNameBottom");
			
						QuestStructure quest = Structure.Quest;
						var restrictionId = quest.GetRestrictionOf<RestrictionUserIdUnderOneColum> ();
						var restrictionDaily = quest.GetRestrictionOf<RestrictionQuestDailyCount> ();
						var restrictionTimer = quest.GetRestrictionOf<RestrictionTimer> ();
						var restrictionDow = quest.GetRestrictionOf<RestrictionWeekday> ();
						if (restrictionId != null) {
								EventType = "IdUnder";
								// An id-limited quest also shows its remaining time when it has a
								// timer.
								if (restrictionTimer != null) {
										TimeSpan delta = restrictionTimer.GetTimerSetting ().EndDt.GetDateTime () - DateTime.Now;
										setTimeLabel (delta);
								}
								topLabel.GetComponent<UILabel> ().text = string.Format ("ID下{0}", restrictionId.RestrictionValue);
								bottomLabel.GetComponent<UILabel> ().text = "限定";
						} else if (restrictionDaily != null) {
								EventType = "DailyCount";
								// RestrictionValue holds a quest id and a daily maximum joined by
								// '_'. The shown count is that maximum minus the user's daily
								// count for the quest, floored at 0, so "X_3" after one play shows
								// 2; a quest with no user record shows 0.
								string[] tmp = restrictionDaily.RestrictionValue.Split ('_');
								string qid = tmp [0];
								int num = int.Parse (tmp [1]);
								UserQuestStructure ust = G.Instance.User.St.GetUQuest (qid);
								if (ust == null) {
										num = 0;
								} else {
										num -= ust.GetDailyCount ();
										if (num < 0) {
												num = 0;
										}
								}
								setChallengeNum (num, "回");
								topLabel.GetComponent<UILabel> ().text = "回数";
								bottomLabel.GetComponent<UILabel> ().text = "限定";
						} else if (restrictionTimer != null) {
								TimeSpan delta = restrictionTimer.GetTimerSetting ().EndDt.GetDateTime () - DateTime.Now;
								setTimeLabel (delta);
								topLabel.GetComponent<UILabel> ().text = "期間";
								bottomLabel.GetComponent<UILabel> ().text = "限定";
						} else if (restrictionDow != null) {
								TimeSpan delta = restrictionDow.GetEndDt (DateTime.Now).GetDateTime () - DateTime.Now;
								setTimeLabel (delta);
								topLabel.GetComponent<UILabel> ().text = restrictionDow.WeekDayString + "曜日";
								bottomLabel.GetComponent<UILabel> ().text = "限定";
						} else {
								if (quest.QuestIconType == "icon_quest_limited") {
										EventType = "common";
										topLabel.GetComponent<UILabel> ().text = "EVENT";
										// The generic layout moves the top label, repurposes
										// CountTxt for fixed text at y -25 and scale 10, and
										// blanks both other count labels.
										Vector3 pos = topLabel.transform.localPosition;
										pos.y = 5.5f;
										topLabel.transform.localPosition = pos;
										bottomLabel.GetComponent<UILabel> ().text = string.Empty;
										Transform st = SelectSpObject.transform.FindChild ("dynamic/Text/CountTxt");
										st.GetComponent<UILabel> ().text = "期間限定";
										pos = st.transform.localPosition;
										pos.y = -25;
										st.transform.localPosition = pos;
										UILabel lb = st.GetComponent<UILabel> ();
										lb.color = new Color (1, 1, 1);
										lb.lineWidth = 0;
										lb.lineHeight = 0;
										st.transform.localScale = new Vector3 (10, 10, 1);

										Transform st2 = SelectSpObject.transform.FindChild ("dynamic/Text/CountTxt_m");
										st2.GetComponent<UILabel> ().text = string.Empty;

										Transform st3 = SelectSpObject.transform.FindChild ("static/CountTxt");
										st3.GetComponent<UILabel> ().text = string.Empty;
								}
						}
				}

				/// <summary>
				/// Shows the remaining time in its largest non-zero unit: 1 day 5 hours shows "1"
				/// 日, and 3 hours 20 minutes shows "3" 時間. Any negative component, as for an end
				/// time already past, or an all-zero span shows "0" 秒.
				/// </summary>
				private void setTimeLabel (TimeSpan delta)
				{
						int d, h, m, s;
						d = delta.Days;
						h = delta.Hours;
						m = delta.Minutes;
						s = delta.Seconds;
						string time = "0";
						string unit = "秒";
						if (d < 0 || h < 0 || m < 0 || s < 0) {
								time = "0";
								unit = "秒";
						} else if (d > 0) {
								time = d.ToString ();
								unit = "日";
						} else if (h > 0) {
								time = h.ToString ();
								unit = "時間";
						} else if (m > 0) {
								time = m.ToString ();
								unit = "分";
						} else if (s > 0) {
								time = s.ToString ();
								unit = "秒";
						}
						Transform topLabel = SelectSpObject.transform.FindChild ("dynamic/Text/CountTxt");
						Transform bottomLabel = SelectSpObject.transform.FindChild ("dynamic/Text/CountTxt_m");
						// Values three or more characters long move the number label 3 units right
						// of its current position.
						if (time.Length >= 3) {
								topLabel.localPosition = new Vector3 (topLabel.transform.localPosition.x + 3.0f, topLabel.transform.localPosition.y, topLabel.transform.localPosition.z);
						}
						topLabel.GetComponent<UILabel> ().text = time;
						bottomLabel.GetComponent<UILabel> ().text = unit;
				}

				/// <summary>
				/// Writes a count and its unit into the same labels setTimeLabel uses; counts of 3
				/// or more move the number 3 units right.
				/// </summary>
				private void setChallengeNum (int num, string unit)
				{
						Transform topLabel = SelectSpObject.transform.FindChild ("dynamic/Text/CountTxt");
						Transform bottomLabel = SelectSpObject.transform.FindChild ("dynamic/Text/CountTxt_m");
						if (num >= 3) {
								topLabel.localPosition = new Vector3 (topLabel.transform.localPosition.x + 3.0f, topLabel.transform.localPosition.y, topLabel.transform.localPosition.z);
						}
						topLabel.GetComponent<UILabel> ().text = num.ToString ();
						bottomLabel.GetComponent<UILabel> ().text = unit;
				}
	
		}

}
