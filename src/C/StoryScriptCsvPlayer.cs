/*
 * Plays a story from a list of parsed script rows in two passes. The first pass gathers atlas
 * names from the first five rows, character definitions, "x,y" size pairs and distinct voice ids,
 * then waits for InitAtlas. The second pass walks the rows by index and caches images by name for
 * Show, Scene and BG rows. It runs each command either at once through processCommand2 or as an
 * awaited coroutine through processCommand. Both command methods read the current row through the
 * shared index field, a Choice advances that index itself, and GoNextScene follows the last row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Models;
using UnityEngine;

namespace C
{
	public class StoryScriptCsvPlayer : StoryBaseCsvPlayer
	{
		private List<StoryScriptStructure> scripts = new List<StoryScriptStructure>();
		private List<StoryCharacter> StoryCharacters = new List<StoryCharacter>();
		/// <summary>
		/// The image cache is keyed by Chara or Face name, so later Show, Scene and BG rows reuse
		/// an image that an earlier row built.
		/// </summary>
		private Dictionary<string, StoryImage> storyImages = new Dictionary<string, StoryImage>();
		/// <summary>
		/// This is the row being run; processCommand and processCommand2 read it instead of taking
		/// the row as a parameter.
		/// </summary>
		private int index;
		/// <summary>
		/// Commands named here finish within one call and go to processCommand2; every other
		/// command goes to the processCommand coroutine, which the caller waits on.
		/// </summary>
		private List<string> commandVoidList = new List<string>
		{
			"Show",
			"RemoveText",
			"Scene",
			"HideMessageWindow",
			"BG",
			"Voice",
			"BattleTransition",
			"Jump",
			"Hide",
			"Shake",
			"Color",
			"PlaySE"
		};
		/// <summary>
		/// Sizes come from the rows' Size columns in the order they appear, and a row picks one
		/// with a 1-based SelectSize, so SelectSize 2 reads sizeList[1].
		/// </summary>
		private List<Vector2> sizeList = new List<Vector2>();

		public override IEnumerator StartAnimation()
		{
			// This yields a single frame; the script itself is run through StartScriptAnimation.
			yield return null;
		}

		public IEnumerator StartScriptAnimation(List<StoryScriptStructure> scripts)
		{
			this.sizeList = new List<Vector2>();
			this.AtlasList = new List<string>();
			this.VoiceIds = new List<string>();
			this.scripts = scripts;
			this.index = 0;
			for (int i = 0; i < this.scripts.Count; i++)
			{
				// Only rows 0 to 4 add to AtlasList, one entry each, even when the row's Atlas is
				// empty.
				if (i < 5)
				{
					this.AtlasList.Add(this.scripts[i].Atlas);
				}
				if (!string.IsNullOrEmpty(this.scripts[i].Character))
				{
					// Characters are appended in row order; a text row's ViewChara selects one of
					// them by 1-based position.
					this.StoryCharacters.Add(base.Character(this.scripts[i].Character, "ffffff"));
				}
				if (!string.IsNullOrEmpty(this.scripts[i].Size))
				{
					string[] sizeStr = this.scripts[i].Size.Split(new char[]
					{
						','
					});
					// A size of "120,80" adds Vector2(120, 80); if either part is empty, continue
					// skips the rest of this row, including its voice check, and no size is added.
					if (sizeStr[0].Equals(string.Empty) || sizeStr[1].Equals(string.Empty))
					{
						continue;
					}
					float x = float.Parse(sizeStr[0]);
					float y = float.Parse(sizeStr[1]);
					this.sizeList.Add(new Vector2(x, y));
				}
				// Each voice id is kept once, so two Voice rows with the same Act add one id.
				if (this.scripts[i].Command == "Voice" && !this.VoiceIds.Contains(this.scripts[i].Act))
				{
					this.VoiceIds.Add(this.scripts[i].Act);
				}
			}
			yield return base.StartCoroutine(this.InitAtlas());
			this.index = 0;
			while (this.index < scripts.Count)
			{
				if (this.scripts[this.index].Command == "Show" || this.scripts[this.index].Command == "Scene")
				{
					// An image is built when either the Chara or the Face name is not cached yet;
					// both use the atlas and size this row selects, and the Face image is built
					// only when Face is non-empty.
					if (!this.storyImages.ContainsKey(this.scripts[this.index].Chara) || !this.storyImages.ContainsKey(this.scripts[this.index].Face))
					{
						UIAtlas atlas = this.GetAtlas(int.Parse(this.scripts[this.index].SelectAtlas));
						this.storyImages[scripts[this.index].Chara] = base.Image(this.scripts[this.index].Chara, this.sizeList[this.scripts[this.index].SelectSize - 1], atlas);
						if (!string.IsNullOrEmpty(scripts[this.index].Face))
						{
							this.storyImages[scripts[this.index].Face] = base.Image(this.scripts[this.index].Face, this.sizeList[this.scripts[this.index].SelectSize - 1], atlas);
						}
					}
				}
				if (this.scripts[this.index].Command == "BG" && !this.storyImages.ContainsKey(this.scripts[this.index].Chara))
				{
					UIAtlas atlas = this.GetAtlas(int.Parse(this.scripts[this.index].SelectAtlas));
					this.storyImages[this.scripts[this.index].Chara] = base.Image(this.scripts[this.index].Chara, this.sizeList[this.scripts[this.index].SelectSize - 1], atlas);
				}
				if (this.commandVoidList.Contains(this.scripts[this.index].Command))
				{
					this.processCommand2(this.scripts[this.index].Command);
				}
				else
				{
					yield return base.StartCoroutine(this.processCommand(this.scripts[this.index].Command));
				}
				this.index++;
			}
			// This point is reached only after every row has run, including the rows a Choice
			// consumed.
			this.GoNextScene();
			yield return null;
			yield break;
		}

		/// <summary>
		/// Runs the commands that complete within one call, taking their arguments from the current
		/// row's Act, Position, Chara and Face columns.
		/// </summary>
		private void processCommand2(string menu)
		{
			float time = 0f;
			bool grayFlg = true;
			switch (menu)
			{
			case "Show":
				grayFlg = true;
				// grayFlg stays true only when Act is exactly "TRUE"; any other value, including
				// "true" or an empty Act, passes false.
				if (this.scripts[this.index].Act != "TRUE")
				{
					grayFlg = false;
				}
				// The Face image is passed only when it is cached under that name; otherwise Show
				// receives null for it.
				if (this.storyImages.ContainsKey(this.scripts[this.index].Face))
				{
					this.Show(this.scripts[this.index].Position, this.storyImages[this.scripts[this.index].Chara], this.storyImages[this.scripts[this.index].Face], grayFlg);
				}
				else
				{
					this.Show(this.scripts[this.index].Position, this.storyImages[this.scripts[this.index].Chara], null, grayFlg);
				}
				break;
			case "RemoveText":
				this.RemoveText();
				break;
			case "Scene":
				grayFlg = true;
				if (this.scripts[this.index].Act != "TRUE")
				{
					grayFlg = false;
				}
				if (this.storyImages.ContainsKey(this.scripts[this.index].Face))
				{
					this.Scene(this.scripts[this.index].Position, this.storyImages[this.scripts[this.index].Chara], this.storyImages[this.scripts[this.index].Face], grayFlg);
				}
				else
				{
					this.Scene(this.scripts[this.index].Position, this.storyImages[this.scripts[this.index].Chara], null, grayFlg);
				}
				break;
			case "HideMessageWindow":
			{
				// An Act of "-200,0.5" moves the message window to local y -200 over 0.5 seconds
				// and then calls EndMoveWindow on this object; an Act without a comma, or an empty
				// Act, uses the parameterless HideMessageWindow.
				if (!string.IsNullOrEmpty(this.scripts[this.index].Act))
				{
					string[] timeStr = this.scripts[this.index].Act.Split(new char[]
					{
						','
					});
					if (timeStr.Length > 1)
					{
						float y = float.Parse(timeStr[0]);
						time = float.Parse(timeStr[1], CultureInfo.InvariantCulture);
						this.HideMessageWindow(iTween.Hash(new object[]
						{
							"y",
							y,
							"time",
							time,
							"islocal",
							true,
							"oncomplete",
							"EndMoveWindow",
							"oncompletetarget",
							base.gameObject
						}));
					}
					else
					{
						this.HideMessageWindow();
					}
				}
				else
				{
					this.HideMessageWindow();
				}
				break;
			}
			case "BG":
				// The second pass cached this row's image under Chara before dispatching the
				// command, so the lookup finds it.
				this.Bg(this.storyImages[this.scripts[this.index].Chara]);
				break;
			case "Voice":
				SoundManager.Instance.PlayStoryVoice(this.scripts[this.index].Act);
				break;
			case "BattleTransition":
				this.BattleTransition();
				break;
			case "Jump":
			{
				// The defaults apply only when Act is empty; a non-empty Act must hold both
				// "height,speed", for example "20,0.2".
				float height = 10f;
				float speed = 0.1f;
				if (!string.IsNullOrEmpty(this.scripts[this.index].Act))
				{
					string[] option = this.scripts[this.index].Act.Split(new char[]
					{
						','
					});
					height = float.Parse(option[0]);
					speed = float.Parse(option[1], CultureInfo.InvariantCulture);
				}
				this.Jump(this.scripts[this.index].Position, height, speed);
				break;
			}
			case "Hide":
				this.Hide(this.scripts[this.index].Position);
				break;
			case "Shake":
			{
				// With an empty Act the shake uses amount 5, speed 5 and time 0.6; otherwise Act
				// must supply all three as "amount,speed,time".
				float amount = 5f;
				float speed2 = 5f;
				time = 0.6f;
				if (!string.IsNullOrEmpty(this.scripts[this.index].Act))
				{
					string[] option2 = this.scripts[this.index].Act.Split(new char[]
					{
						','
					});
					amount = float.Parse(option2[0]);
					speed2 = float.Parse(option2[1], CultureInfo.InvariantCulture);
					time = float.Parse(option2[2], CultureInfo.InvariantCulture);
				}
				this.Shake(amount, speed2, time);
				break;
			}
			case "Color":
				// An empty Act passes "ffffff" to Color.
				if (!string.IsNullOrEmpty(this.scripts[this.index].Act))
				{
					this.Color(this.scripts[this.index].Act);
				}
				else
				{
					this.Color("ffffff");
				}
				break;
			case "PlaySE":
				SoundManager.Instance.PlaySE(this.scripts[this.index].Act);
				break;
			}
		}

		/// <summary>
		/// Runs the commands that may take time, and the caller waits for this coroutine; each
		/// command ends with one extra frame from the final yield.
		/// </summary>
		private IEnumerator processCommand(string menu)
		{
			float time = 0f;
			int size = 15;
			switch (menu)
			{
			// Act may be empty (size 15, time 0.025), a single size such as "18", or "size,time"
			// such as "18,0.05".
			case "M":
				size = 15;
				time = 0.025f;
				if (!string.IsNullOrEmpty(this.scripts[this.index].Act))
				{
					if (this.scripts[this.index].Act.IndexOf(",") >= 0)
					{
						string[] actStr = this.scripts[this.index].Act.Split(new char[]
						{
							','
						});
						size = int.Parse(actStr[0]);
						time = float.Parse(actStr[1], CultureInfo.InvariantCulture);
					}
					else
					{
						size = int.Parse(this.scripts[this.index].Act);
					}
				}
				// The two characters backslash and n become "\r\n", and removing "\r" then leaves
				// "\n", so "A\nB" written in the CSV shows as two lines; any other carriage
				// returns are dropped as well.
				this.scripts[this.index].Text = this.scripts[this.index].Text.Replace("\\n", "\r\n").Replace("\r", string.Empty);
				// ViewChara 0 shows the text with no speaker; any other value is a 1-based index
				// into StoryCharacters, so 1 selects the first character defined.
				if (this.scripts[this.index].ViewChara != 0)
				{
					yield return this.M(this.StoryCharacters[this.scripts[this.index].ViewChara - 1], this.scripts[this.index].Text, size, time);
				}
				else
				{
					yield return this.M(this.scripts[this.index].Text, size, time);
				}
				break;
			// Size and time are parsed as for M, but the text is passed without the line-break
			// replacement.
			case "MNoRemoveText":
				size = 15;
				time = 0.025f;
				if (!string.IsNullOrEmpty(this.scripts[this.index].Act))
				{
					if (this.scripts[this.index].Act.IndexOf(",") >= 0)
					{
						string[] actStr2 = this.scripts[this.index].Act.Split(new char[]
						{
							','
						});
						size = int.Parse(actStr2[0]);
						time = float.Parse(actStr2[1], CultureInfo.InvariantCulture);
					}
					else
					{
						size = int.Parse(this.scripts[this.index].Act);
					}
				}
				if (this.scripts[this.index].ViewChara != 0)
				{
					yield return this.MNoRemoveText(this.StoryCharacters[this.scripts[this.index].ViewChara - 1], this.scripts[this.index].Text, size, time);
				}
				else
				{
					yield return this.MNoRemoveText(this.scripts[this.index].Text, size, time);
				}
				break;
			case "Animate":
			{
				// Act is "animation" or "animation,time"; without a time the animation runs for
				// 0.6.
				string[] actStr3 = this.scripts[this.index].Act.Split(new char[]
				{
					','
				});
				time = 0.6f;
				if (actStr3.Length > 1)
				{
					time = float.Parse(actStr3[1], CultureInfo.InvariantCulture);
				}
				yield return this.Animate(this.scripts[this.index].Position, actStr3[0], time);
				break;
			}
			case "Wait":
				time = float.Parse(this.scripts[this.index].Act, CultureInfo.InvariantCulture);
				// Act holds the wait in seconds, parsed with the invariant culture, so "1.5" waits
				// one and a half seconds.
				yield return new WaitForSeconds(time);
				break;
			case "ShowMessageWindow":
				yield return this.ShowMessageWindow();
				break;
			case "BG":
				this.Bg(this.storyImages[this.scripts[this.index].Chara]);
				break;
			case "BGM":
				// The BGM change is started but not waited for, so the next row runs at once;
				// FadeIn, FareOut and the BGM fades do the same, while Flash and Choice are waited
				// on.
				base.StartCoroutine(SoundManager.Instance.ChangeBGM(this.scripts[this.index].Act));
				break;
			case "Choice":
			{
				// Text holds the two choice labels, separated by a comma.
				string[] choiceStr = this.scripts[this.index].Text.Split(new char[]
				{
					','
				});
				yield return this.Choice(choiceStr[0], choiceStr[1]);
				// Consumes the rows that follow while ChoiceFlag is non-empty. Rows tagged "TRUE"
				// run only when ChoiceFlg is set and rows tagged "FALSE" only when it is not.
				// Images are still built for every row, so the cache stays complete. A choice on
				// the last rows stops at the end of the list.
				while (this.index + 1 < this.scripts.Count && !string.IsNullOrEmpty(this.scripts[this.index + 1].ChoiceFlag))
				{
					this.index++;
					if (this.scripts[this.index].Command == "Show" || this.scripts[this.index].Command == "Scene")
					{
						if (!this.storyImages.ContainsKey(this.scripts[this.index].Chara) || !this.storyImages.ContainsKey(this.scripts[this.index].Face))
						{
							UIAtlas atlas = this.GetAtlas(int.Parse(this.scripts[this.index].SelectAtlas));
							this.storyImages[this.scripts[this.index].Chara] = base.Image(this.scripts[this.index].Chara, this.sizeList[this.scripts[this.index].SelectSize - 1], atlas);
							if (!string.IsNullOrEmpty(this.scripts[this.index].Face))
							{
								this.storyImages[this.scripts[this.index].Face] = base.Image(this.scripts[this.index].Face, this.sizeList[this.scripts[this.index].SelectSize - 1], atlas);
							}
						}
					}
					if (this.scripts[this.index].Command == "BG" && !this.storyImages.ContainsKey(this.scripts[this.index].Chara))
					{
						UIAtlas atlas = this.GetAtlas(int.Parse(this.scripts[this.index].SelectAtlas));
						this.storyImages[this.scripts[this.index].Chara] = base.Image(this.scripts[this.index].Chara, this.sizeList[this.scripts[this.index].SelectSize - 1], atlas);
					}
					if (this.ChoiceFlg)
					{
						if (this.scripts[this.index].ChoiceFlag == "TRUE")
						{
							if (this.commandVoidList.Contains(this.scripts[this.index].Command))
							{
								this.processCommand2(this.scripts[this.index].Command);
							}
							else
							{
								yield return base.StartCoroutine(this.processCommand(this.scripts[this.index].Command));
							}
						}
					}
					else if (this.scripts[this.index].ChoiceFlag == "FALSE")
					{
						if (this.commandVoidList.Contains(this.scripts[this.index].Command))
						{
							this.processCommand2(this.scripts[this.index].Command);
						}
						else
						{
							yield return base.StartCoroutine(this.processCommand(this.scripts[this.index].Command));
						}
					}
				}
				break;
			}
			case "FadeIn":
				time = float.Parse(this.scripts[this.index].Act, CultureInfo.InvariantCulture);
				base.StartCoroutine(this.FadeIn(time));
				break;
			case "FareOut":
				time = float.Parse(this.scripts[this.index].Act, CultureInfo.InvariantCulture);
				base.StartCoroutine(this.FadeOut(time));
				break;
			case "Flash":
			{
				// Act must hold both values as "start,end", and each is parsed with the invariant
				// culture.
				string[] timeStr2 = this.scripts[this.index].Act.Split(new char[]
				{
					','
				});
				float startTime = float.Parse(timeStr2[0], CultureInfo.InvariantCulture);
				float endTime = float.Parse(timeStr2[1], CultureInfo.InvariantCulture);
				yield return this.Flash(startTime, endTime);
				break;
			}
			case "FadeOutBGM":
				base.StartCoroutine(SoundManager.Instance.FadeOutBGM());
				break;
			case "FadeInBGM":
				base.StartCoroutine(SoundManager.Instance.FadeInBGM(this.scripts[this.index].Act));
				break;
			default:
				// An unknown command name only waits a frame, so a misspelt command is skipped and
				// the script keeps going.
				yield return null;
				break;
			}
			yield return null;
			yield break;
		}
	}
}
