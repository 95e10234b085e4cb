/*
 * Runs the user profile screen. It reads the shared user record from the G singleton and shows
 * profile fields and the leader card with its Magiabreak, skills and abilities. It also badges the
 * greeting button with the new-post count. AfterInit must run first: it sets the user, the
 * previous scene name, the life-button unlock state and the UpdateUserInfo request that later
 * edits reuse. Comment and nickname edits both go through submitUserInfoData, which sends them to
 * the server and writes them to the local user record only on success. Tween completion callbacks
 * then hide the panels. Exits go back to the previous scene, to player title selection, or to
 * ExpandIndex once it is unlocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;
using Models;

namespace C {

  public class InfoUserController : drataLorSceneBehaviour {
    // ファイルスコープ⇒クラススコープに変更(グローバルスコープで定義できないため)
    public const int MAX_ACTIVE_SKILL_COUNT = 2; // スキル発⾒時に表⽰する
    /// <summary>
    /// Applied only after a successful server update: the local nickname is cut to this many
    /// characters before being stored.
    /// </summary>
    private const int MAX_NAME_LENGTH = 6;
    /// <summary>
    /// The same post-success cut, applied to the comment label text.
    /// </summary>
    private const int MAX_COMMENT_LENGTH = 40;
    
    
    public GameObject commentBox; //ユーザーのコメント(どこかの町の温泉街)
    public GameObject commentOverlay; //コメント入力用のオーバーレイ(⿊背景)
    public GameObject ChangeNicknameEnterBtn;
    public GameObject ChangeNicknameCancelBtn;
    public GameObject ChangeNickname; //ユーザー名
    public GameObject UserId; // ユーザーID(IDxxxxxxxxx)
    public GameObject UserNickname; //ユーザー名
    public GameObject UserLevel; //レベル(Lv.xx)
    public GameObject UserDate; //ログイン⽇時(日時更新（今日）)
    public GameObject UserTitle;//プレイヤー称号(フリー 男性)
    public GameObject Comment; // ⼊⼒されたコメント(カメの⾹り漂う温泉の町)
    public GameObject BtnComment; //⾃分のコメントを編集するボタン
    public GameObject BtnRename;//ユーザー名編集用のボタン
    public GameObject BtnIdCopy;
    public GameObject BtnGreeting;
    public GameObject SlideArea; // ポップアップを表示するエリア
    public GameObject BtnLife; // 生活ボタン
    public GameObject LeaderUcardImage; // リーダーカードの⾒た⽬を表⽰するテクスチャ
    public GameObject LeaderUcardTypeIcon;// リーダーカードのタイプアイコン
    public GameObject LeaderUcardName; // リーダーカードの名前(ネコマタ)
    public GameObject LeaderUcardLevel; // リーダーカードのレベル
    public GameObject LeaderUcardHp; // リーダーカードのHP
    public GameObject LeaderUcardPower; // リーダーカードの⼒
    public GameObject LeaderUcardDefence; // リーダーカードの防御⼒
    public GameObject LeaderUcardHeal; // リーダーカードの回復⼒
    public GameObject ImageLoading; //ローディング表示
    public GameObject MagiabreakName; // マギアブレイク名
    public GameObject MagiabreakMP; // マギアブレイク消費MP
    public GameObject MagiabreakDesc; // マギアブレイク概要
    public GameObject BtnBack; //前のシーンに戻るボタン
    public GameObject HeadlineBack; // ヘッドライン⾒た⽬(背景)
    public GameObject ShowSkilBtn; // スキルを表示するボタン
    public GameObject NoShowSkilBtn; // スキルを表示しないボタン
    public GameObject SkillPopupArea; // スキルを表示するポップアップのエリア
    public GameObject BodyParts; // ポップアップに表示するBGとライン
    public GameObject ModifyPlayerTitleButton; // プレイヤー称号を変更するボタン

    /// <summary>
    /// Shared user record. The view methods read from it, and successful edits write back into it.
    /// </summary>
    private User user;
    /// <summary>
    /// One request object reused for every comment and nickname submission. Its St fields are
    /// overwritten before each Process.
    /// </summary>
    private UpdateUserInfo updateUserInfo;
    /// <summary>
    /// Scene the back button returns to. It is captured in AfterInit and may be replaced in
    /// onClickBtnBack.
    /// </summary>
    private string beforeSceneName;
    /// <summary>
    /// Stays false when no restriction entry is found, so the life feature is then treated as
    /// locked.
    /// </summary>
    private bool isExpandCastleReleased;
    private ExpandRestrictionStructure expandRestriction;
    /// <summary>
    /// Null when no restriction entry exists. changeLifeScene then shows only the base locked
    /// message.
    /// </summary>
    private RestrictionHandler expandRestrictionHandler;
    
    public override void AfterInit() {
      user = Utility.Singleton<G>.Instance.User;
      beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();

      // The restriction entry is looked up by the key in G's DataThird data. A null result skips
      // both the unlock check and the handler.
      expandRestriction = ExpandRestrictionStructure.Get(Utility.Singleton<G>.Instance.DataThird.St.ExpandOpenRestrictionKey);
      if (expandRestriction != null) {
        isExpandCastleReleased = expandRestriction.AllRestrictionIsCleared(user.St);
        expandRestrictionHandler = new RestrictionHandler(expandRestriction.Restrictions);
      }
      // Must come after the unlock check above, because InitButtonLife reads
      // isExpandCastleReleased.
      InitButtonLife();

      updateUserInfo = new UpdateUserInfo();
      updateUserInfo.Init();

      UIInput input = commentBox.GetComponent<UIInput>();
      // The input box is preloaded with the current comment, so submitUserInfoData can tell
      // whether it was edited.
      input.text = user.St.Comment;

      //ユーザー ID は画面上で⾮表⽰とし、フリーワードのみ編集できるようにする。
      BtnIdCopy.SetActive(false);

      setButtonEvents();
      UpdateView();
    }

    private void InitButtonLife() {
      // 中のボタンオブジェクトのTweenを解放状態に合わせて有効・無効にする
      UITweener[] texts = BtnLife.GetComponentsInChildren<UITweener>();
      // Child tweens animate only when the feature is unlocked.
      foreach (UITweener text in texts) {
        text.enabled = isExpandCastleReleased;
      }
      
      // ボタンの見た目を変更(Spriteの色)
      Color color = isExpandCastleReleased ? Color.white : Color.gray;
      UISprite[] sprites = BtnLife.GetComponentsInChildren<UISprite>();
      foreach (UISprite sprite in sprites) {
        sprite.color = color;
      }
    }
    
    public void UpdateView() {
      SetUserInfoData();
      SetUserLeaderCardData();
      NotifyGreetingCount();
    }
    
    private void setButtonEvents() {
      SetButtonEvent(ChangeNicknameEnterBtn, "OnClick", gameObject, "setNickname", true);
      SetButtonEvent(ChangeNicknameCancelBtn, "OnClick", gameObject, "cancelNickname", true);
      SetButtonEvent(BtnBack, "OnClick", gameObject, "onClickBtnBack", true );
      SetButtonEvent(BtnComment, "OnClick", gameObject, "StartInput", true);
      SetButtonEvent(BtnRename, "OnClick", gameObject, "ChangeNameTapButton", true);
      SetButtonEvent(BtnGreeting, "OnClick", gameObject, "ShowGreetingPage", true);
      SetButtonEvent(BtnLife, "OnClick", gameObject, "changeLifeScene", true );
      // This binding uses the Trigger enum form rather than a trigger name string, and passes
      // false as the last argument.
      SetButtonEvent(ModifyPlayerTitleButton, UIButtonMessage.Trigger.OnClick, gameObject, "ChangeSceneSelectPlayerTitle", false);
    }

    // プレイヤー称号選択画面へ遷移する
    public void ChangeSceneSelectPlayerTitle() {
      StartCoroutine(ChangeScene("SelectPlayerTitle", "default"));
    }
    
    /**
    * おまけチラシの表示状態通知
    */
    public void NotifyGreetingCount() {
      // 新着件数の表示を更新する。
      Info.Object.GreetingNotifyObject greet = BtnGreeting.GetComponent<Info.Object.GreetingNotifyObject>();
      // Re-initialised on every UpdateView, so the badge reflects the current greeting data.
      greet.Initialize(user.St.GreetingData);
      greet.UpdateView();
    }
    
    public void SetUserInfoData() {
      // 名前
      UpdateText(ChangeNickname, user.St.Nickname);
      UpdateText(UserNickname, user.St.Nickname);
      UpdateText(UserId, user.St.Id);
      UpdateText(UserLevel, user.St.Level);
      UpdateText(Comment, user.St.Comment);
      UpdateText(UserDate, user.St.LastActionDt.ToString());
      UpdateText(UserTitle, user.St.RankName());
    }
    
    public void SetUserLeaderCardData() {
      UserCardStructure card = user.St.LeaderUcard;
      // magia may be null. The else branch below then shows a dash and a "none owned" notice.
      LeaderCardSkillStructure magia = card.Card.LeaderSkill;
      
      UpdateText(LeaderUcardName, card.Name);
      UpdateText(LeaderUcardLevel, card.Level);
      UpdateText(LeaderUcardHp, card.Hp);
      UpdateText(LeaderUcardPower, card.Power);
      UpdateText(LeaderUcardDefence, card.Defence);
      UpdateText(LeaderUcardHeal, card.Heal);
      // カードタイプアイコンを表示する
      LeaderUcardTypeIcon.GetComponent<UISprite>().spriteName = user.St.LeaderUcard.Card.Type.IconSpriteName;

      // マギアブレイク情報
      if (magia != null) {
        UpdateText(MagiabreakName, magia.Name);

        string desc = magia.Desc;
        // Splitting on newline and joining the pieces removes the line breaks. For example, "A\nB"
        // becomes "AB".
        string[] strSplit = desc.Split('\n');// 改行文字を取り除く
        desc = string.Empty;
        for (int i = 0; i < strSplit.Length; i++) {
          desc += strSplit[i];
        }
        UpdateText(MagiabreakDesc, desc);
      } else {
        UpdateText(MagiabreakName, "ー");
        UpdateText(MagiabreakDesc, "マギアブレイクを\n所持していません");
      }
      
      // カードスキルの表示
      setSkillData(card);
      
      // The image loads last and asynchronously. ImageLoading stays visible until a texture
      // arrives.
      loadLeaderCardImage();
    }
    
    private void loadLeaderCardImage() {
      CardStructure card = user.St.LeaderUcard.Card;
      AssetBundleInfoStructure st = card.Image480x480AbInfo;
      // With no asset bundle info, no request is made and the loading indicator is left on.
      if (st == null) {
        return;
      }
      AssetBundleRequestManager<Texture2D> loader = new AssetBundleRequestManager<Texture2D>(st);
      loader.SetCallback(delegate(Texture2D texture) {
        // A null texture also leaves the loading indicator shown.
        if (texture == null) {
          return;
        }
        SetUITexture(LeaderUcardImage, texture);
        ImageLoading.SetActive(false);
      });
     
      StartCoroutine(loader.Load(null, false, true));
    }
    
    public void ShowGreetingPage() {
      // The user id is passed as a user_key header to the Greeting web view.
      Dictionary<string, string> header = new Dictionary<string, string>() {
      {"user_key", Singleton<G>.Instance.User.St.Id}
      };
      Overlayer.Instance.ShowWebView("Greeting", header);
    }
    
    // コメント⼊⼒パネル表⽰
    public void StartInput() {
      // Enables the collider and selects the box so it accepts typing. The overlay then fades in
      // and the box rises to local y = 80 over 0.5 s. OnSubmit reverses this.
      commentOverlay.SetActive(true);
      commentBox.GetComponent<BoxCollider>().enabled = true;
      commentBox.GetComponent<UIInput>().selected = true;

      TweenAlpha.Begin(commentOverlay, 0.5f, 1f);
      iTween.MoveTo(commentBox, iTween.Hash("y", 80, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeOutQuad));
    }
    
    //ユーザ名変更ポップアップ表示するボタン
    public void ChangeNameTapButton() {
      SlideArea.SetActive(true);
      iTween.MoveTo(SlideArea.transform.FindChild("Popup").gameObject,
        iTween.Hash(
          "x", 0,
          "easeType", iTween.EaseType.linear,
          "islocal", true,
          "time", 0.3f)
      );
      // Alpha is snapped to 0 and then faded to 1 over 0.1 s, so the background always fades in
      // from transparent.
      TweenAlpha.Begin(SlideArea.transform.FindChild("Bg").gameObject, 0, 0);
      TweenAlpha.Begin(SlideArea.transform.FindChild("Bg").gameObject, 0.1f, 1);
    }
    
    /// <summary>
    /// テキスト入力の終了
    /// </summary>
    public void OnSubmit() {
      // The slide-back tween runs whatever the result and calls endSubmit when it completes. The
      // confirmation popup appears only when the callback reports true.
      StartCoroutine(submitUserInfoData(delegate(bool result) {
        TweenAlpha.Begin(commentOverlay, 0.5f, 0f);
        iTween.MoveTo(commentBox, iTween.Hash("y", -75, 
          "time", 0.5f, 
          "islocal", true, 
          "easetype", iTween.EaseType.easeOutQuad,
          "oncomplete", "endSubmit",
          "oncompletetarget", gameObject));
        // サーバー送信に成功したのちにポップアップを表示する
        if (result) {
          string format = string.Format(FormatText.CHANGE_COMMENT_OR_NICKNAME, user.St.Comment);
          PopupArea.Instance.Show(format, null);
        }
        UpdateView();
      })); // ⾃分のコメントを編集
    }

      // サーバー送信が終わったら通知する
    private System.Collections.IEnumerator submitUserInfoData(System.Action<bool> callback) {
      // Both flags start true and are cleared when their field turns out to be unchanged.
      bool commentChangeFlg = true;
      bool nickNameChangeFlg = true;

      // 入力ボックスのコメントを取得
      UIInput input = commentBox.GetComponent<UIInput>();
      // Carriage returns and line feeds are removed, so the comment is compared and sent as one
      // line.
      string inputCommentText = input.label.text.Replace("\r", string.Empty).Replace("\n", string.Empty);

      // コメントに書き込みがないまたは現在のコメントと変更がなかったチェック変数を変える
      if (input.label.text == string.Empty || input.label.text == null || user.St.Comment == inputCommentText) {
        commentChangeFlg = false;
      }
      
      UILabel label = ChangeNickname.GetComponent<UILabel>();
      // 現在のニックネームと変更がなかったらチェック変数を変える
      if (label.text == user.St.Nickname) {
        nickNameChangeFlg = false;
      }
      
      //　両方とも変更がなかった場合はリターンする
      if (!commentChangeFlg && !nickNameChangeFlg) {
        // With nothing to send, no request is made but the callback still gets true. Callers then
        // show their success popup with the current values.
        callback(true);
        yield break;
      }
      
      // Both fields are sent together even when only one of them changed.
      updateUserInfo.St.Comment = inputCommentText;
      updateUserInfo.St.Nickname = label.text;
      // ユーザー情報をサーバーに送信する
      
      StartCoroutine(updateUserInfo.Process(delegate(bool result) {
        // The overlay and input collider are closed whatever the outcome.
        commentOverlay.SetActive(false);
        commentBox.GetComponent<BoxCollider>().enabled = false;
        // サーバー送信に成功したら、クライアント内の情報を更新する
        if (result) {
          // Truncation runs only on success. For example, a 9-character nickname keeps its first 6
          // characters before being stored.
          if (label.text.Length > MAX_NAME_LENGTH) {
            label.text = label.text.Substring(0, MAX_NAME_LENGTH);
          }
          if (input.label.text.Length > MAX_COMMENT_LENGTH) {
            input.label.text = input.label.text.Substring(0, MAX_COMMENT_LENGTH);
          }
          user.St.Nickname = label.text;
          // The stored comment is the label text, possibly truncated, not the stripped string that
          // was sent.
          user.St.Comment = input.label.text;
        }
        callback(result);
      })); // ⾃分のコメントを編集
      yield return null;
    }
    
    // テキスト入力終了時の処理
    private void endSubmit() {
      // Runs as the iTween oncomplete of the slide-back started in OnSubmit.
      commentOverlay.SetActive(false);
      commentBox.GetComponent<BoxCollider>().enabled = false;
      
      UpdateView();
    }
    
    // NicknameのPopupにてOKボタンを押した時の処理
    private void setNickname(GameObject go) {
      // On failure nothing happens here and the nickname popup stays open.
      StartCoroutine(submitUserInfoData(delegate(bool result) {
        if (result) {
          string format = string.Format(FormatText.CHANGE_COMMENT_OR_NICKNAME, user.St.Nickname);
          // Closing the message popup hides SlideArea. moveNickNamePopup also slides the popup
          // away and deactivates the area when its tween ends.
          PopupArea.Instance.Show(format, delegate(){
            SlideArea.SetActive(false);
          });
          moveNickNamePopup();
          UpdateView();
        }
      }));
    }
    
    // NicknameのPopupにてCANCELボタンを押した時の処理
    private void cancelNickname(GameObject go) {
      moveNickNamePopup();
      UILabel label = ChangeNickname.GetComponent<UILabel>();
      // Resets the label to the stored nickname. Without this, a later comment submit would see
      // the discarded edit as a changed nickname and send it.
      label.text = user.St.Nickname;
    }
    
    /// <summary>
    /// Fades the background out and slides the popup to x = 600 over 0.1 s.
    /// completeNickNamePopClose then deactivates the area.
    /// </summary>
    private void moveNickNamePopup() {
      // UIをフェードアウトする
      TweenAlpha.Begin(SlideArea.transform.FindChild("Bg").gameObject, 0.1f, 0);
      // ポップアップを右側へ移動する
      iTween.MoveTo(SlideArea.transform.FindChild("Popup").gameObject, 
        iTween.Hash("x", 600,
          "easeType", iTween.EaseType.linear,
          "islocal", true,
          "time", 0.1f,
          "oncompletetarget", gameObject,
          "oncomplete", "completeNickNamePopClose")
      );
    }
    
    private void completeNickNamePopClose() {
      SlideArea.SetActive(false);
    }
    
    // スキルボタンの表示処理
    private void setSkillData(UserCardStructure leaderUcard) {
      List<UserCardSkillStructure> skills = leaderUcard.Uskills;
      
      // スキル０個
      if (skills.Count == 0) {
        // With no skills, no popup layout is done and the show button is swapped for the no-skill
        // button.
        NoShowSkilBtn.SetActive(true);
        ShowSkilBtn.SetActive(false);
        return;
      }
      
      // スキル1個は単体スキルのサイズに変更する
      if (skills.Count == 1) {
        // The single-skill layout centres Skill1 and hides Skill2 and both ability slots. An
        // ability found below can switch its slot back on.
        setSingleSkillPopSize();
      }
      
      List<GameObject> activeObjs = new List<GameObject>();
      
      // スキル情報を表示する
      for (int i = 0; i < skills.Count; ++i) {
        // For example, with 3 skills only indexes 0 and 1 fill Skill1 and Skill2.
        if (i >= MAX_ACTIVE_SKILL_COUNT) {
          //３つめのスキルは表示しない
          continue;
        }
        
        string index = "Popup/Skill" + (i + 1);
        GameObject popSkill = SkillPopupArea.transform.FindChild(index).gameObject;
        
        CardSkillStructure skill = skills[i].Skill;
        popSkill.transform.FindChild("Data/Desc").GetComponent<UILabel>().text = skills[i].Desc;
        popSkill.transform.FindChild("Data/Mp").GetComponent<UILabel>().text = skill.UseMp.ToString();
        popSkill.transform.FindChild("Data/Name").GetComponent<UILabel>().text = skill.Name;
        popSkill.transform.FindChild("Data/Lv").GetComponent<UILabel>().text = skills[i].Level.ToString();
        popSkill.transform.FindChild("skillslot/icon").GetComponent<UISprite>().spriteName = skill.SkillIcon;
        popSkill.SetActive(true);
        activeObjs.Add(popSkill);
      }
      
      // 特技状態の表示を行う
      List<CardAbilityStructure>abilities = leaderUcard.GetCardAbilities(user.St, true);
      if (abilities != null && abilities.Count > 0) {
        for (int i = 0; i < abilities.Count; ++i) {
          if (abilities[i] == null) {
            continue;
          }
          string index = "Popup/Ability" + (i + 1);
          GameObject popAbility = SkillPopupArea.transform.FindChild(index).gameObject;
          popAbility.transform.FindChild("Data/Desc").GetComponent<UILabel>().text = abilities[i].Desc;
          popAbility.transform.FindChild("Data/Name").GetComponent<UILabel>().text = abilities[i].Name;
          popAbility.SetActive(true);
          activeObjs.Add(popAbility);
        }
      }
      
      // 表示するスキル数に合わせたポップアップサイズに調整する
      float elementHeight = 38; //スキル帯のサイズ
      // Extra height beyond one entry. For example, 3 visible entries give 38*3-38 = 76, and 1
      // entry gives 0.
      float relativeSize = elementHeight * activeObjs.Count - elementHeight; //基準サイズ(スキル１つの高さ)の差分
      GameObject newBack = BodyParts.transform.FindChild("line/top").gameObject; // 楕円の上
      GameObject animeBack = BodyParts.transform.FindChild("line/bottom").gameObject; // 楕円の下
      GameObject baceBack = BodyParts.transform.FindChild("line/center").gameObject;// 楕円の上と下の間
      GameObject allBack = BodyParts.transform.FindChild("Background").gameObject; // ポップアップの背景
      GameObject btn = SkillPopupArea.transform.FindChild("Popup/Buttons").gameObject;

      // 背景のサイズを調整
      Vector3 localScale = allBack.transform.localScale;
      // With relativeSize 76, the background and centre line scale to 230+152 = 382. The top line
      // moves to 115+76 = 191, the bottom line to -191, and the buttons to 82-76 = 6.
      localScale.y = 230f + relativeSize * 2;
      allBack.transform.localScale = localScale;
      localScale = baceBack.transform.localScale;
      localScale.y = 230f + relativeSize * 2;
      baceBack.transform.localScale = localScale;
      // 上下の線の表示位置
      Vector3 localPosition = newBack.transform.localPosition;
      localPosition.y = 115f + relativeSize;
      newBack.transform.localPosition = localPosition;
      localPosition = animeBack.transform.localPosition;
      localPosition.y = -115f - relativeSize;
      animeBack.transform.localPosition = localPosition;
      // 閉じるボタンの表⽰位置
      localPosition = btn.transform.localPosition;
      localPosition.y = 82f - relativeSize;
      btn.transform.localPosition = localPosition;
      // スキル・特技の表示位置
      for (int i = 0; i < activeObjs.Count; ++i) {
        GameObject go = activeObjs[i];
        localPosition = go.transform.localPosition;
        // Entries stack downward from relativeSize in steps of (38+10)*2 = 96. With 76, the
        // entries sit at y = 76, -20 and -116.
        localPosition.y = relativeSize - (elementHeight + 10f) * 2 * i;
        go.transform.localPosition = localPosition;
      }
    }
    

    
    #region Change Scene
    private void onClickBtnBack() {
      // FriendShowから戻ってきたときは前のシーン名を取り直す
      if (beforeSceneName == "FriendShow") {
        // When the stored name is FriendShow, it is replaced by the scene manager's current
        // previous-scene name before leaving.
        beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
      }
      // 前のシーンがなければInfoIndexに飛ぶ
      if (beforeSceneName == null) {
        // A null name falls back to InfoIndex.
        beforeSceneName = "InfoIndex";
      }
      
      //引数は前のシーンの名前
      StartCoroutine(ChangeScene(beforeSceneName, "default"));
    }
    
    // 生活が解放済みならExpandIndexに飛ばし、未解放なら解放条件を表示する
    private void changeLifeScene() {
      if (isExpandCastleReleased) {
        StartCoroutine(ChangeScene("ExpandIndex", "default"));
      } else {
        string formatted = FormatText.EXPAND_HAS_NOT_BEEN_OPEND_YET;
        if (expandRestrictionHandler != null) {
          // The restriction summary is appended with entries separated by newlines.
          formatted += expandRestrictionHandler.GetSummaryText("\n");
        }
        formatted.Trim('\n');
        PopupArea.Instance.Show(formatted, null);
      }
    }
    #endregion
    
    /// <summary>
    /// Opens the skill popup: it slides to x = 0 over 0.3 s while both the background and the popup
    /// fade from 0 to 0.8 alpha.
    /// </summary>
    private void onClickShowSkilBtn() {
      SkillPopupArea.SetActive(true);
      iTween.MoveTo(SkillPopupArea.transform.FindChild("Popup").gameObject,
        iTween.Hash(
          "x", 0,
          "easeType", iTween.EaseType.linear,
          "islocal", true,
          "time", 0.3f)
      );
      TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0, 0);
      TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0.1f, 0.8f);
      TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Popup").gameObject, 0, 0);
      TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Popup").gameObject, 0.1f, 0.8f);
    }
    
    // スキルボタンのポップアップを閉じる
    public void CloseSkillPop() {
      SoundManager.Instance.PlaySE("SE011");// ポップアップのOKとか戻るボタンとかに付ける音
      TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0.1f, 0);
      // Slides the popup off to x = 600. completeSkillPopClose deactivates the whole area when the
      // move finishes.
      iTween.MoveTo(SkillPopupArea.transform.FindChild("Popup").gameObject, 
        iTween.Hash("x", 600,
          "easeType", iTween.EaseType.linear,
          "islocal", true,
          "time", 0.1f,
          "oncompletetarget", gameObject,
          "oncomplete", "completeSkillPopClose")
      );
    }
    
    // スキルポップアップを閉じた後の処理
    private void completeSkillPopClose() {
      SkillPopupArea.SetActive(false);
    }
    
    //シングルスキル用のポップアップの配置に合わせる 
    private void setSingleSkillPopSize() {
      //ユーザーカードのスキルが１つだったら位置を中央にする
      SkillPopupArea.transform.FindChild("Popup/Skill1").transform.localPosition = new Vector3(0, 0, 0);
      //２つ目と特技を非表示
      SkillPopupArea.transform.FindChild("Popup/Skill2").gameObject.SetActive(false);
      // Both ability slots are hidden here. setSkillData reactivates any slot that has a non-null
      // ability.
      SkillPopupArea.transform.FindChild("Popup/Ability1").gameObject.SetActive(false);
      SkillPopupArea.transform.FindChild("Popup/Ability2").gameObject.SetActive(false);
    }
    
    private void idClipBoardTapButton() {
      // Copies the user id to the native clipboard and confirms it with a popup. The copy button
      // itself is hidden in AfterInit.
      NativeClipBoard.SaveToClickBoard(user.St.Id);
      PopupArea.Instance.Show(FormatText.COPY_USER_ID, null);
    }


  }
}
