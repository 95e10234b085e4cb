/*
 * Plays a story described as a list of StoryScriptStructure rows, each naming a command with its
 * arguments in Act, Text, Position and other columns. StartScriptAnimation first scans every row
 * to collect atlas names, speakers, sizes and voice ids, then waits for InitAtlas. It then walks
 * the rows by the shared index field, building and caching images just before the row that needs
 * them. Commands in commandVoidList run at once through processCommand2, and the rest are awaited
 * through the processCommand coroutine. Both read the current row through index, Choice advances
 * index itself over its branch rows, and GoNextScene follows the last row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Models;

namespace C
{
  public class StoryScript : StoryBase
  {
    #region 変数

    /// <summary>
    /// Rows being played; replaced on each StartScriptAnimation call.
    /// </summary>
    List<StoryScriptStructure> scripts = new List<StoryScriptStructure>();		// スクリプトリスト

    /// <summary>
    /// Speakers in the order their rows name a Character; a row's ViewChara is a 1-based index into
    /// this list, and 0 means no speaker.
    /// </summary>
    private List<StoryCharacter> StoryCharacters = new List<StoryCharacter>();
    /// <summary>
    /// Image cache keyed by the Chara or Face name, so a name repeated in later rows reuses the
    /// image built for it.
    /// </summary>
    Dictionary<string, StoryImage> storyImages = new Dictionary<string, StoryImage>();	// ストーリー画像管理用

    /// <summary>
    /// Row being played; both command methods read scripts[index] rather than taking the row as an
    /// argument.
    /// </summary>
    private int index = 0;		// 現在の行番号

    /// <summary>
    /// Commands that finish without waiting; StartScriptAnimation and Choice send these to
    /// processCommand2 instead of yielding on processCommand.
    /// </summary>
    private List<string> commandVoidList = new List<string>(){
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
    /// Sizes from rows that fill the Size column, in row order; a row's SelectSize picks one by
    /// 1-based position, e.g. sizes "320,265" then "250,230" with SelectSize 2 gives (250, 230).
    /// </summary>
    private List<Vector2> sizeList = new List<Vector2>();

    #endregion

    #region メソッド

    /// <summary> アニメーション再生 </summary>
    override public IEnumerator StartAnimation()
    {
      // 現状特にアニメーション再生がないため……。
      yield return null;
    }

    /// <summary>ストーリーを表示させる</summary>
    public IEnumerator StartScriptAnimation(List<StoryScriptStructure> scripts)
    {
      // The per-run lists are rebuilt so atlases, sizes and voices from an earlier story don't
      // carry over.
      this.sizeList = new List<Vector2>();
      this.AtlasList = new List<string>();
      this.VoiceIds = new List<string>();
      this.scripts = scripts;
      index = 0;
      for (int i = 0; i < this.scripts.Count; i++)
      {
        // Only the first five rows supply atlas names, so AtlasList never holds more than five
        // entries; GetAtlas later takes the number in a row's SelectAtlas.
        if (i < 5)
        {
          this.AtlasList.Add(this.scripts[i].Atlas);
        }
        if (!string.IsNullOrEmpty(this.scripts[i].Character))
        {
          // Each speaker gets the colour "ffffff"; the same name on two rows adds two entries, and
          // ViewChara counts both.
          StoryCharacters.Add(Character(this.scripts[i].Character, "ffffff"));
        }
        if (!string.IsNullOrEmpty(this.scripts[i].Size))
        {
          // Size is "x,y"; both parts are parsed with the current culture, unlike the invariant
          // parsing of times elsewhere.
          string[] sizeStr = this.scripts[i].Size.Split(',');
          float x = float.Parse(sizeStr[0]);
          float y = float.Parse(sizeStr[1]);
          this.sizeList.Add(new Vector2(x, y));
        }
        // Each voice id is kept once, in first-seen order.
        if (scripts[i].Command == "Voice" && !this.VoiceIds.Contains(this.scripts[i].Act))
        {
          this.VoiceIds.Add(this.scripts[i].Act);
        }
      }
      // Atlases must be ready before the loop below calls GetAtlas.
      yield return StartCoroutine(InitAtlas());
      // 画像を読み込む
      index = 0;
      while (index < scripts.Count)
      {
        // Images are sized from sizeList and taken from the atlas the row selects.
        if (this.scripts[index].Command == "Show" || this.scripts[index].Command == "Scene")
        {
          // Body and face images are both rebuilt when either name is not cached yet; the face is
          // skipped when the row has none.
          if (!storyImages.ContainsKey(this.scripts[index].Chara) || !storyImages.ContainsKey(this.scripts[index].Face))
          {
            UIAtlas atlas = GetAtlas(int.Parse(this.scripts[index].SelectAtlas));
            storyImages[scripts[index].Chara] = Image(this.scripts[index].Chara, sizeList[this.scripts[index].SelectSize - 1], atlas);
            if (!String.IsNullOrEmpty(scripts[index].Face))
            {
              storyImages[scripts[index].Face] = Image(this.scripts[index].Face, sizeList[this.scripts[index].SelectSize - 1], atlas);
            }
          }
        }
        else if (this.scripts[index].Command == "BG" && !storyImages.ContainsKey(this.scripts[index].Chara))
        {
          UIAtlas atlas = GetAtlas(int.Parse(this.scripts[index].SelectAtlas));
          storyImages[this.scripts[index].Chara] = Image(this.scripts[index].Chara, sizeList[this.scripts[index].SelectSize - 1], atlas);
        }

        // Non-waiting commands run and the loop moves on in the same frame; the others hold the
        // loop until their coroutine ends.
        if (this.commandVoidList.Contains(this.scripts[index].Command))
        {
          this.processCommand2(this.scripts[index].Command);
        }
        else
        {
          yield return StartCoroutine(this.processCommand(this.scripts[index].Command));
        }


        // After a Choice, index already sits on the last branch row, so this step moves past the
        // whole branch.
        index++;
      }

      // Called once every row is done.
      GoNextScene();
      yield return null;
    }

    /// <summary>
    /// Runs the commands that return at once, reading arguments from scripts[index]; each case
    /// parses its own Act format and uses defaults when Act is empty.
    /// </summary>
    private void processCommand2(string menu)
    {
      float time = 0;
      bool grayFlg = true;
      int size = 15;
      switch (menu)
      {
        case "Show":
          grayFlg = true;
          // Only the exact text "TRUE" sets the flag; "true" or an empty Act leaves it false.
          if (scripts[index].Act != "TRUE")
          {
            grayFlg = false;
          }
          // The face overlay is passed only when it is cached; otherwise the body image is shown
          // alone.
          if (this.storyImages.ContainsKey(scripts[index].Face))
          {
            Show(scripts[index].Position, storyImages[scripts[index].Chara], storyImages[scripts[index].Face], grayFlg);
          }
          else
          {
            Show(scripts[index].Position, storyImages[scripts[index].Chara], null, grayFlg);
          }
          break;

        case "RemoveText":
          RemoveText();
          break;

        // Same arguments and flag rule as Show, but passed to Scene.
        case "Scene":
          grayFlg = true;
          if (scripts[index].Act != "TRUE")
          {
            grayFlg = false;
          }
          if (this.storyImages.ContainsKey(scripts[index].Face))
          {
            Scene(scripts[index].Position, storyImages[scripts[index].Chara], storyImages[scripts[index].Face], grayFlg);
          }
          else
          {
            Scene(scripts[index].Position, storyImages[scripts[index].Chara], null, grayFlg);
          }
          break;

        case "HideMessageWindow":
          time = 0;
          float y = 0;
          // Act "y,time" moves the window to local y over time seconds, e.g. "-200,0.5" gives y
          // -200 over 0.5 s, with EndMoveWindow called on this object when done; a single value or
          // an empty Act uses the plain overload.
          if (!String.IsNullOrEmpty(scripts[index].Act))
          {
            string[] actStr = scripts[index].Act.Split(',');
            if (actStr.Length > 1)
            {
              y = float.Parse(actStr[0]);
              time = float.Parse(actStr[1], CultureInfo.InvariantCulture);
              HideMessageWindow(iTween.Hash("y", y, "time", time, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", this.gameObject));
            }
            else
            {
              HideMessageWindow();
            }
          }
          else
          {
            HideMessageWindow();
          }
          break;

        case "BG":
          // The image was cached under Chara by the preload step before this row ran.
          Bg(storyImages[scripts[index].Chara]);
          break;

        case "Voice":
          // Act holds the voice id, one of those gathered into VoiceIds.
          SoundManager.Instance.PlayStoryVoice(scripts[index].Act);
          break;

        case "BattleTransition":
          BattleTransition();
          break;

        case "Jump":
          // Height 10 and speed 0.1 apply only when Act is empty; a non-empty Act must hold both
          // as "height,speed".
          float height = 10;
          float speed = 0.1f;
          if (!String.IsNullOrEmpty(scripts[index].Act))
          {
            string[] actStr = scripts[index].Act.Split(',');
            height = float.Parse(actStr[0]);
            speed = float.Parse(actStr[1], CultureInfo.InvariantCulture);
          }
          Jump(scripts[index].Position, height, speed);
          break;

        case "Hide":
          Hide(scripts[index].Position);
          break;
        case "Shake":
          // A non-empty Act must hold "x,y,time"; otherwise 5, 5 and 0.6 are used.
          float posX = 5;
          float posY = 5;
          time = 0.6f;
          if (!String.IsNullOrEmpty(scripts[index].Act))
          {
            string[] actStr = scripts[index].Act.Split(',');
            posX = float.Parse(actStr[0]);
            posY = float.Parse(actStr[1]);
            time = float.Parse(actStr[2], CultureInfo.InvariantCulture);
          }
          Shake(posX, posY, time);
          break;
        case "Color":
          // Act is a colour string such as "ffffff", which is also the fallback.
          if (!String.IsNullOrEmpty(scripts[index].Act))
          {
            Color(scripts[index].Act);
          }
          else
          {
            Color("ffffff");
          }
          break;
        case "PlaySE":
          // Act names the sound effect.
          SoundManager.Instance.PlaySE(scripts[index].Act);
          break;
      }
    }

    /// <summary>
    /// Runs the commands the caller waits on; each case yields until its effect ends, and the
    /// method yields one more frame at the end.
    /// </summary>
    private IEnumerator processCommand(string menu)
    {
      float time = 0;
      bool grayFlg = true;
      int size = 15;

      switch (menu)
      {
        // テキストを表示させる
        case "M":
          {
            // Act may be "size,time" or just "size"; e.g. "20,0.05" gives size 20 and time 0.05,
            // while "18" keeps the 0.025 default time.
            size = 15;
            time = 0.025f;
            if (!String.IsNullOrEmpty(scripts[index].Act))
            {
              if (scripts[index].Act.IndexOf(",") >= 0)
              {
                string[] actStr = scripts[index].Act.Split(',');
                size = int.Parse(actStr[0]);
                time = float.Parse(actStr[1], CultureInfo.InvariantCulture);
              }
              else
              {
                size = int.Parse(scripts[index].Act);
              }
            }

            // ViewChara is 1-based into StoryCharacters; 0 shows the text without a speaker.
            if (scripts[index].ViewChara != 0)
            {
              yield return M(StoryCharacters[scripts[index].ViewChara - 1], scripts[index].Text, size, time);
            }
            else
            {
              yield return M(scripts[index].Text, size, time);
            }
            break;
          }

        // テキストを消さずに表示させる
        case "MNoRemoveText":
          {
            // Same Act format and defaults as M.
            size = 15;
            time = 0.025f;
            if (!String.IsNullOrEmpty(scripts[index].Act))
            {
              if (scripts[index].Act.IndexOf(",") >= 0)
              {
                string[] actStr = scripts[index].Act.Split(',');
                size = int.Parse(actStr[0]);
                time = float.Parse(actStr[1], CultureInfo.InvariantCulture);
              }
              else
              {
                size = int.Parse(scripts[index].Act);
              }
            }
            if (scripts[index].ViewChara != 0)
            {
              yield return MNoRemoveText(StoryCharacters[scripts[index].ViewChara - 1], scripts[index].Text, size, time);
            }
            else
            {
              yield return MNoRemoveText(scripts[index].Text, size, time);
            }
            break;
          }

        case "Animate":
          {
            // Act is "animation[,time]", e.g. "fadein,0.3"; without a time the animation gets 0.6.
            string[] actStr = scripts[index].Act.Split(',');
            time = 0.6f;
            if (actStr.Length > 1)
            {
              time = float.Parse(actStr[1], CultureInfo.InvariantCulture);
            }
            yield return Animate(scripts[index].Position, actStr[0], time);
            break;
          }

        case "Wait":
          // Act is the wait in seconds, parsed with the invariant culture so "0.5" reads the same
          // in every locale.
          time = float.Parse(scripts[index].Act, CultureInfo.InvariantCulture);
          yield return new WaitForSeconds(time);
          break;

        case "ShowMessageWindow":
          yield return ShowMessageWindow();
          break;

        case "BG":
          Bg(storyImages[scripts[index].Chara]);
          break;

        case "BGM":
          // Started but not awaited, so the next row runs while the music changes.
          StartCoroutine(SoundManager.Instance.ChangeBGM(scripts[index].Act));
          break;

        case "Choice":
          // Text holds the two option labels as "first,second"; Choice sets ChoiceFlg from the
          // player's pick.
          string[] choiceStr = scripts[index].Text.Split(',');
          yield return Choice(choiceStr[0], choiceStr[1]);

          // Consumes every following row with a non-empty ChoiceFlag; the first row without one
          // ends the branch and is left for the main loop.
          while (index + 1 < scripts.Count && String.IsNullOrEmpty(scripts[index + 1].ChoiceFlag) == false)
          {
            index++;
            // Images are preloaded here too, because these rows never reach the main loop's
            // preload step.
            if (this.scripts[index].Command == "Show" || this.scripts[index].Command == "Scene")
            {
              if (!storyImages.ContainsKey(this.scripts[index].Chara) || !storyImages.ContainsKey(this.scripts[index].Face))
              {
                UIAtlas atlas = GetAtlas(int.Parse(this.scripts[index].SelectAtlas));
                storyImages[scripts[index].Chara] = Image(this.scripts[index].Chara, sizeList[this.scripts[index].SelectSize - 1], atlas);
                if (!String.IsNullOrEmpty(scripts[index].Face))
                {
                  storyImages[scripts[index].Face] = Image(this.scripts[index].Face, sizeList[this.scripts[index].SelectSize - 1], atlas);
                }
              }
            }
            else if (this.scripts[index].Command == "BG" && !storyImages.ContainsKey(this.scripts[index].Chara))
            {
              UIAtlas atlas = GetAtlas(int.Parse(this.scripts[index].SelectAtlas));
              storyImages[this.scripts[index].Chara] = Image(this.scripts[index].Chara, sizeList[this.scripts[index].SelectSize - 1], atlas);
            }

            // Rows flagged "TRUE" run when ChoiceFlg is true and rows flagged "FALSE" when it is
            // false; rows with any other flag are consumed without running.
            if (ChoiceFlg == true)
            {
              if (scripts[index].ChoiceFlag == "TRUE")
              {
                if (this.commandVoidList.Contains(this.scripts[index].Command))
                {
                  this.processCommand2(this.scripts[index].Command);
                }
                else
                {
                  // The nested call sees the same index, so a Choice inside a branch moves index
                  // on for this loop as well.
                  yield return StartCoroutine(this.processCommand(this.scripts[index].Command));
                }


              }
            }
            else
            {
              if (scripts[index].ChoiceFlag == "FALSE")
              {
                if (this.commandVoidList.Contains(this.scripts[index].Command))
                {
                  this.processCommand2(this.scripts[index].Command);
                }
                else
                {
                  yield return StartCoroutine(this.processCommand(this.scripts[index].Command));
                }
              }
            }
          }
          break;

        case "FadeIn":
          time = float.Parse(scripts[index].Act, CultureInfo.InvariantCulture);
          // This case and the FareOut case below start the fade without waiting, so the next row
          // begins during it.
          StartCoroutine(FadeIn(time));
          break;

        case "FareOut":
          time = float.Parse(scripts[index].Act, CultureInfo.InvariantCulture);
          StartCoroutine(FadeOut(time));
          break;

        case "Flash":
          // Act is "start,end", both parsed with the invariant culture; the flash is awaited.
          string[] timeStr = scripts[index].Act.Split(',');
          float startTime = float.Parse(timeStr[0], CultureInfo.InvariantCulture);
          float endTime = float.Parse(timeStr[1], CultureInfo.InvariantCulture);
          yield return Flash(startTime, endTime);
          break;

        // フェードアウト BGM
        case "FadeOutBGM":
          StartCoroutine(SoundManager.Instance.FadeOutBGM());
          break;

        // フェードイン BGM
        case "FadeInBGM":
          {
            // Act names the BGM to fade in.
            StartCoroutine(SoundManager.Instance.FadeInBGM(scripts[index].Act));
            break;
          }

        default:
          // Unknown commands only wait a frame.
          yield return null;
          break;
      }
      // Every command ends with one extra frame before the next row.
      yield return null;
    }
    #endregion
  }
}
