/*
 * Runs a story message window. Init stores the text and speaker, and StartAnimation begins a
 * typewriter effect that OnUpdate advances one character per interval. A click shows the rest at
 * once, or ends the message if it is already fully shown. When the full text first appears,
 * SetStoryIcon places a continue icon after the last character and appends the message to a back
 * log that the log button displays. Holding the window for more than two seconds after the first
 * Init switches to auto-play: text types faster and each finished message ends itself after a
 * short wait, until a press, an open log or ForseStopAutoPlay stops it.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;
using Utility;

namespace C.Story {
	public class MessageWindowObject : drataLorBehaviour {
    
		public  GameObject StoryIcon;
    public  GameObject AutoPlayButton;
    public  GameObject NoAutoPlay;
    public  GameObject MessageParts;
    public  GameObject NameParts;
    public  GameObject StoryPopupArea;
		public  bool OnMessageAnimation = false;

    /// <summary>
    /// Number of messageText characters currently shown in the label.
    /// </summary>
    private int textLength   = 0;
    /// <summary>
    /// Position in messageTextInfos of the next tag start to match.
    /// </summary>
    private int textIndex    = 0;
    private float timer      = 0.0f;
    /// <summary>
    /// Seconds spent in auto-play since the message was fully shown, compared against
    /// WAIT_NEXT_MESSAGE_TIME.
    /// </summary>
    private float waitNextMessageCount = 0.0f;
    private string messageText;
    /// <summary>
    /// Set by setUpRenderTextColorList; updateMessage runs only after it is true, so before the
    /// first Init nothing types.
    /// </summary>
    private bool shouldInit = false;
    private List<int> messageTextInfos;

    /// <summary>
    /// Stays false until the first Init; while it is false, OnUpdate calls ForseStopAutoPlay every
    /// frame.
    /// </summary>
    private bool AutoPlayOK = false;
		private bool onPressFlag = false;
		private bool onLongPressFlag = false;
    private float onPressTime = 0.0f;
		
		public const float SPEEDUP_MESSAGE_INTERVAL = 0.005f;
		public const float DEFAULT_UPDATE_MESSAGE_INTERVAL = 0.05f;
		public float UpdateMessageInterval = DEFAULT_UPDATE_MESSAGE_INTERVAL;
		/// <summary>
		/// The auto-play button appears only while the window's local y is above this value.
		/// </summary>
		const float DEFAULT_MESSAGE_WINDOW_POS_Y = -260.0f;
    private const float WAIT_NEXT_MESSAGE_TIME = 0.25f;
		private const int LOG_MAX = -1;
    
    public  GameObject BackLogParts;
    List<string> BackLogTexts = new List<string>();

    private Vector3 touchPosition;
    private Vector3 touchRemovePosition;
    
    
    public void Awake(){

      // BackLogParts is used here only when NoAutoPlay is set, but initUpdateTargetRef reads it
      // without a check, so it must be assigned.
      if((null != NoAutoPlay)){
				NoAutoPlay.SetActive(false);
      	BackLogParts.SetActive(false);
      }
			this.initUpdateTargetRef();
			BackLogTexts.Clear();
      this.AutoPlayOK = false;
			this.ForseStopAutoPlay();
      
    }
    
    /// <summary>
    /// size scales the message label evenly, and SetStoryIcon also uses it as the width of one
    /// character; interval is the number of seconds between typing steps.
    /// </summary>
    public void Init(StoryCharacter chara, string messageText, int size, float interval){
			this.gameObject.GetComponent<BoxCollider>().enabled = true;
      float sizeNumber = (float)size;
			this.UpdateMessageInterval = interval;
      MessageParts.transform.localScale = new Vector3(sizeNumber ,sizeNumber , 1);
      this.messageText = messageText;
      MessageLabel.text = string.Empty;
      
      if(chara == null){
        NameLabel.text = string.Empty;
      } else {
        NameLabel.text = chara.GetName();
      }
      
      this.setUpRenderTextColorList();

			// Before the first Init, auto-play is stopped; later calls leave a running auto-play
			// going from one message to the next.
			if(!this.AutoPlayOK){
				this.ForseStopAutoPlay();
			}
			this.AutoPlayOK = true;
    }
    
    //操作イベント設定
    public void initUpdateTargetRef() {
			this.SetButtonEvent(gameObject, "OnClick", gameObject, "onClick", false);
			this.SetButtonEvent(gameObject, "OnPress", gameObject, "onPress", false);
			this.SetButtonEvent(gameObject, "OnRelease", gameObject, "onRelease", false);

      Transform btnPart = this.BackLogParts.transform.FindChild("BackLogBtn");
      SetButtonEvent(btnPart.gameObject, "OnClick", this.gameObject, "hideLog", false);
    }

    /// <summary>
    /// Toggles the log panel and stops a running auto-play first. While the log is open the popup
    /// area is hidden and the button reads 閉じる; otherwise it reads ログ.
    /// </summary>
    public void hideLog(GameObject go){
			if(this.onLongPressFlag){
				this.ForseStopAutoPlay();
			}
      GameObject logParts = this.BackLogParts.transform.FindChild("LogParts").gameObject;
      bool newState = !logParts.activeSelf;
      logParts.SetActive(newState);
      
      if(newState){
        OpenBackLog();
      }
      
      if(this.StoryPopupArea != null){
        this.StoryPopupArea.SetActive(!newState);
      }
      string txt =  (newState == true) ? "閉じる" :"ログ";
      go.transform.FindChild("text").GetComponent<UILabel>().text = txt;
      
    }

    private void OpenBackLog(){
      string logText = string.Empty;

      // The whole log text is rebuilt from BackLogTexts on every opening, with entries separated
      // by a blank line.
      for(int i = 0; i < BackLogTexts.Count; i++){
        logText += BackLogTexts[i]+"\n\n";
      }
      //文字列でスライド位置調整
      logText += "\n\n\n\n\n\n\n\n\n\n";
      //箱アリストスライドStart位置に移動なので調整
      GameObject logParts = this.BackLogParts.transform.FindChild("LogParts").gameObject;
      Transform slidePanel = logParts.transform.FindChild("SlideArea");
      Vector3 pos = slidePanel.localPosition;
      pos.y = -200;
      slidePanel.localPosition = pos;
      UIPanel uIPanel = slidePanel.GetComponent<UIPanel>();
      Vector4 crange = uIPanel.clipRange;
      crange.y = 220f;
      uIPanel.clipRange = crange;
      
      
      this.UpdateText(slidePanel.FindChild("text").gameObject, logText);
      logParts.SetActive(true);
    }

    //メッセージウインドウを出したときに呼ばれる
		public void StartAnimation(){
			// The counters must start at zero because updateMessage compares textLength against
			// tag start positions counted from the start of the text.
			this.timer = 0;
      this.textLength = 0;
      this.textIndex = 0;
			this.OnMessageAnimation = true;
			this.StoryIcon.SetActive(false);

      if(NoAutoPlay != null){
				NoAutoPlay.SetActive(true);
      	BackLogParts.SetActive(true);
			}
		}

    //名前なしでメッセージを表示する(マイページのガイドなど)
    public void Show(string messageText){
      this.Init(null, messageText, 15, DEFAULT_UPDATE_MESSAGE_INTERVAL);
      this.StartAnimation();
    }
		
    //メッセージウインドウクリックで文字を即時表示する
    public void SkipAnimation(){
      MessageLabel.text = this.messageText;
      this.SetStoryIcon();
    }
    
    //メッセージウインドウクリックで非アクティブにする
    public void EndAnimation(){
      this.OnMessageAnimation = false;
      NameLabel.text = string.Empty;
      MessageLabel.text = string.Empty;
			
    }
		
		/// <summary>
		/// Clearing both press flags ends any long press; the auto-play button is then hidden and
		/// the typing interval returns to 0.05 s.
		/// </summary>
		public void ForseStopAutoPlay(){
			this.onPressFlag = false;
			this.onLongPressFlag = false;
			this.endMessageAutoPlay();
			this.ResetUpdateMessageInterval();
		}
		
		public void OffNoAutoPlayText(){
			if(NoAutoPlay != null){
				NoAutoPlay.SetActive(false);
			}
		}
		
    public  void UpdateMessageIntervalSpeed(float interval) {
			this.UpdateMessageInterval = interval;
		}
		
    public  void ResetUpdateMessageInterval() {
			this.UpdateMessageInterval = DEFAULT_UPDATE_MESSAGE_INTERVAL;
		}
    

    //アニメーション終了後、StoryIconを表示する。
    public void SetStoryIcon(){
      // The icon is placed only once per message; later calls do nothing while it is active.
      if(!StoryIcon.activeSelf){
        //表示されていなかったら処理
        //フォントサイズを表示箱の横幅から取得
				float fs = MessageParts.transform.localScale.x;
				// Works out the icon's x from the last line's character count times the font size,
				// plus the label x and 10. If that passes lineW, characters per line are used to
				// find where the wrapped tail ends. Example: with fs 15, lineWidth 0 (so lineW
				// 143) and the label at x -280, a 30-character single line gives 180 > 143,
				// wordCount 19, one extra line, an 11-character tail and a new x of -105.
				float aheadMsgPlus = 10f;
				UILabel msgLbl = MessageParts.GetComponent<UILabel>();
        float lineW = msgLbl.lineWidth > 0 ? msgLbl.lineWidth / 2f: 143f;
        float iconYPlus = fs > 15f ? fs - 15f : 2f;
        string tp = string.Empty;
        // 入力文章からタグなどを除去し整形する
        tp = deleteTag(this.messageText);
        //改行あてで分割
				string[] splitedTP = tp.Split ("\n" [0]);
        //最終行のインデックス
        int x = splitedTP.Length - 1;
        //行数カウント
				int logLength = x;
        //最終文最終文字数計算
				float logVal = splitedTP[x].Length * fs;
				//文章最終文字数の横位置
				float positionX = logVal + MessageLabel.transform.localPosition.x + aheadMsgPlus;
        
				if(positionX > lineW) {
          //文章はみ出し
					string sub_tp = splitedTP[x];
					// Characters per display line; with lineW 143 and fs 15 this is 19.
					int wordCount = (int)(lineW*2 / fs);
					int lineCount = sub_tp.Length/wordCount;
					logLength += lineCount;
					int sub = lineCount * wordCount;
					string logTp = sub_tp.Substring(sub);
					logVal = logTp.Length * fs;
					positionX = logVal + MessageLabel.transform.localPosition.x + aheadMsgPlus;

          if(positionX > lineW) {
            //複数行のはみ出し対応
						sub_tp = logTp;
						logLength += 1;
						logTp = sub_tp.Substring(Mathf.Min(wordCount, sub_tp.Length));
            logVal = logTp.Length * fs;
            if(positionX > lineW) {
							positionX = MessageLabel.transform.localPosition.x + aheadMsgPlus;
							logLength += 1;
							iconYPlus = 0f;
            }
          }
				}
				//長さ計算からY方向の計算を行う
				float positionY = MessageLabel.transform.localPosition.y - (logLength * fs + 5 * (logLength + 1));
				Vector3 vec = StoryIcon.transform.localPosition;
				vec.x = positionX;
				vec.y = positionY - iconYPlus;
				StoryIcon.transform.localPosition = vec;
				StoryIcon.SetActive(true);
    		// Because this runs only when the icon first appears, each message is logged once,
    		// with the tag-free speaker name inside the [ffff99] tag and the tag-free text below
    		// it.
    		BackLogTexts.Add(string.Format("[ffff99]{0}[ffffff]\n{1}", deleteTag(NameLabel.text), tp));
      }
    }
    
    //選択肢表示されたときに、前回までの表示をバックログに登録しておく
    public void selectChoice(List<string> selectTexts, int selectNo){
      string selectStr = string.Empty;
      for(int i = 0; i < selectTexts.Count; i++){
        if(selectStr.Length > 0){
          selectStr += "\n";
        }
        // The chosen line uses [ffffff] and the others [9f9f9f]; each choice is quoted and
        // indented with a full-width space.
        if(i == selectNo){
          selectStr += string.Format("　[ffffff]\"{0}\"[ffffff]", selectTexts[i]);
        } else {
          selectStr += string.Format("　[9f9f9f]\"{0}\"[ffffff]", selectTexts[i]);
        }
      }
      
      BackLogTexts.Add(selectStr);
    }

    /// <summary>
    /// Removes NGUI colour tags by dropping up to 7 characters after each "[", stopping at its "]",
    /// and then that "]". Example: "a[ff0000]b[-]" gives "ab". The loop stops after 999 tags.
    /// </summary>
    public string deleteTag(string msg){
      string ret = string.Empty;
      int i = 0;
      bool baseChk = false;
      string baseTxt = msg;
      for(int base_i = 0; !baseChk && base_i < 999; base_i++){
        i = baseTxt.IndexOf("[");
        if(i > -1){
          if(i > 0){
            ret += baseTxt.Substring(0, i);
          }
          int close = baseTxt.IndexOf("]", i);
          // Jumps to the ']' when it lies within 7 characters of '[', or else 7 characters on; a
          // '[' with no ']' drops up to 7 characters.
          baseTxt = baseTxt.Substring(Mathf.Min(i+7, close > -1 ? close : baseTxt.Length));
          i = baseTxt.IndexOf("]");
          if(i == 0){
            baseTxt = baseTxt.Substring(i+1);
          }
        } else {
          ret += baseTxt;
          baseChk = true;
        }
      }
      
      return ret;
    }

    public override void OnUpdate () {
      if(this.OnMessageAnimation && this.shouldInit) {
        this.updateMessage();
      }
			if(this.AutoPlayOK){
				// A press counts as long once more than 2 seconds have passed since onPress
				// recorded it.
				if(this.onPressFlag && Time.time - this.onPressTime > 2.0f){
					this.onLongPressFlag = true;
					if(this.AutoPlayButton != null){
						//メッセージ枠が見えているときのみ
						if(base.gameObject.transform.localPosition.y > DEFAULT_MESSAGE_WINDOW_POS_Y){
							AutoPlayButton.SetActive(true);
							if(NoAutoPlay != null){
								NoAutoPlay.SetActive(false);
							}
						}
					}
				}
			}else{
				this.ForseStopAutoPlay();
			}
			// During auto-play the interval is 0.005 s. Once the whole text is shown and
			// OnMessageAnimation is still set, frame time is summed until it exceeds 0.25 s, about
			// 16 frames at 60 fps, and then the message ends by itself.
			if(this.onLongPressFlag){
				this.UpdateMessageIntervalSpeed(SPEEDUP_MESSAGE_INTERVAL);
				//オートプレイの速度調整
				if(MessageLabel.text.Length >= this.messageText.Length && OnMessageAnimation){
					if(this.waitNextMessageCount > WAIT_NEXT_MESSAGE_TIME) {
						this.EndAnimation();
						this.waitNextMessageCount = 0;
						//バックログの場合、ここでストップ
						if(BackLogParts.transform.FindChild("LogParts").gameObject.activeSelf){ 									this.ForseStopAutoPlay();
						}
					} else {
						this.waitNextMessageCount += Time.deltaTime;
					}
				}
			}else{
				this.waitNextMessageCount = 0;
			}
			

    }
    
    public UILabel MessageLabel {
      get {
        return MessageParts.GetComponent<UILabel>();
      }
    }
    public UILabel NameLabel {
      get {
        return NameParts.GetComponent<UILabel>();
      }
    }
    
    public Color ChangeTextColor(Color color){
      return this.MessageLabel.color = color;
    }
    

    private void updateMessage() {
      
      // Once the label holds the whole text, every later frame calls SkipAnimation; SetStoryIcon
      // then does nothing again because the icon is already active.
      if(MessageLabel.text.Length < this.messageText.Length) {
        timer += Time.deltaTime;
        if(timer > this.UpdateMessageInterval) {
          int addLength = 1;
          // When the shown length reaches a recorded position just after a '[', the step is 8
          // characters instead of 1.
          if(messageTextInfos.Count > textIndex && messageTextInfos[textIndex] == textLength) {
            //テキスト開始点と合致したらタグ分の文字数を足す
            addLength = 8; //タグ情報が７文字なので
            textIndex++;
          }
          textLength += addLength;
          // The clamp keeps Substring in range when a step passes the end; with a 10-character
          // text, textLength 5 plus 8 becomes 10.
          if(textLength > this.messageText.Length) {
            textLength = this.messageText.Length;
          }
          MessageLabel.text = this.messageText.Substring(0, textLength);
          timer = 0f;
        }
      } else {
        this.SkipAnimation();
      }
    }
    
    private void setUpRenderTextColorList() {
      // [9f9f9f]aa[-] とか [#9f9f9f]dsfsf[-] とか入ってきた場合、文字列配分途中で色が変わる
      // そのためにいくつか開始地点を設ける必要がある
      List<int> langIndexies = new List<int>();
      this.messageTextInfos = new List<int>();
      // Each piece after a split on '[' is searched for again with its '[' to find where it
      // starts, and the index just after that '[' is recorded. Identical pieces map to their first
      // position and are kept once; "x[-]y[-]y" yields only 2.
      string[] splitedText = this.messageText.Split('[');
      
      foreach(string si in splitedText) {
        int ti = this.messageText.IndexOf(string.Format("[{0}", si));
        
        if(ti == -1) {
          continue;
        }
        
        int startIndex = ti + 1;
        if(langIndexies.Contains(startIndex)) {
          continue;
        }
        
        langIndexies.Add(startIndex);
      }
      
      this.shouldInit = true;
      messageTextInfos = langIndexies;
    }
    
		
		private void endMessageAutoPlay(){
			this.onPressTime = 0;
      if(this.AutoPlayButton != null){
				AutoPlayButton.SetActive(false);
      }
			if(NoAutoPlay != null){
				// The NoAutoPlay hint returns only while the window's local y is at least -94.
				if(this.gameObject.transform.localPosition.y >= -94){
					NoAutoPlay.SetActive(true);
				}
			}
		}
		
    #region Popup Controll
    // --------------------- Popup Controll -------------------------
  
    private void onClick(GameObject go) {
      // A click while typing shows the full text; a click after that ends the message and clears
      // both labels.
      if(MessageLabel.text.Length < this.messageText.Length && OnMessageAnimation) {
        this.SkipAnimation();
      } else { 
				this.EndAnimation();
      }
    }
  
  	/// <summary>
  	/// A press during auto-play stops it; otherwise the press time is recorded for OnUpdate's
  	/// 2-second long-press check.
  	/// </summary>
  	private void onPress(){
			if(this.onLongPressFlag){
				this.ForseStopAutoPlay();
			}else{
				this.onPressFlag = true;
      	this.onPressTime = Time.time;
			}
		}
		
		/// <summary>
		/// A release before a long press is reached cancels the pending press; after a long press,
		/// releasing leaves auto-play running.
		/// </summary>
		private void onRelease(){
			if(!this.onLongPressFlag){
				this.ForseStopAutoPlay();
			}
		}
    #endregion
  
  
  }
}
