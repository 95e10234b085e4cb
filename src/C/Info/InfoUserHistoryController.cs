/*
 * Builds the user's history screen, with rows grouped under total, Ucard, quest and raid sections.
 * AfterInit plays the entry slide, then runs a UserLog request coroutine and renders only when
 * that request reports success. Rendering sorts the records by their Sort value and creates one
 * prefab row per record under its section parent. Each row gets a trophy cup and a formatted
 * value. The four section parents are then shifted so that each section sits below the previous
 * one. The back button slides both panels out and changes to InfoIndex once the Contents tween
 * ends.
 */
using System;
using System.Collections.Generic;
using Models;
using UnityEngine;

namespace C.Info {
  public class InfoUserHistoryController : drataLorSceneBehaviour {
    /// <summary>
    /// Vertical step of one row in local units. Rows sit at this value times their Sort, and
    /// section offsets are whole multiples of it.
    /// </summary>
    private const float ORIGIN_Y = -20f;
    
    public GameObject HeadlineBack;
    public GameObject Contents;
    public GameObject BtnBack;
    public GameObject QuestHistory;
    public GameObject TotalHistory;
    public GameObject UcardHistory;
    public GameObject RaidHistory;
    public GameObject ScrollHistoryPrefab;

    
    private UserLog userLog;
    
    private void initUpdateTargetRef() {
      SetButtonEvent(BtnBack, "OnClick", gameObject, "onClickBtn", true );
    }
    
    public void Awake() {
		  initUpdateTargetRef();
    }
    
    public override void AfterInit() {
      sceneStartAnimation();
      userLog = new UserLog();
      userLog.Init();
      StartCoroutine(userLog.Process(delegate(bool result) {
        if (result) {
          UpdateView();
        }
      }));
    }
    
    private void sceneStartAnimation() {
      string backToSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
      // The entry slide is skipped when coming back from BaseScene or when the previous scene is
      // this same screen.
      if (backToSceneName != "BaseScene" && backToSceneName != "InfoUserHistory") {
        MoveFromLeft(HeadlineBack, string.Empty, string.Empty, 0 , 0 , 0f, 0.4f);
        MoveFromRight(Contents, string.Empty, string.Empty, 0 , 0 , 0f, 0.4f);
      }
    }

    
    private void onClickBtn(GameObject button) {
      MoveToLeft(HeadlineBack, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
      // Only the Contents tween carries the changeSceneCall callback with InfoIndex, so the scene
      // changes once, after the right-hand panel has moved out.
      MoveToRight(Contents, "changeSceneCall", "InfoIndex", 330, 0, 0f, 0.4f);
    }
    
    private void changeSceneCall(string sceneName) {
      StartCoroutine(ChangeScene(sceneName, string.Empty));
    }

    public void UpdateView() {
      // Reads element 0 of UserLogTypes, so that list must be non-empty once the request succeeds.
      // The rows themselves come from the full UserLogs list.
      renderHistoryValues(userLog.St.UserLogTypes[0], userLog.St.UserLogs);
    }
    
    // 項目ごとに一番いい成績の盃の出現処理
    private void setTrophyImage(GameObject history, UserLogStructure userLog) {
      // Tiers are tested from highest down, so at most one cup is shown. For example, Gold 100,
      // Silver 50, Bronze 10 and Value 60 shows only CapSilver. A value under Bronze activates
      // none.
      if (userLog.Gold <= userLog.Value) {
        history.transform.FindChild("CapGold").gameObject.SetActive(true); 
      } else if (userLog.Silver <= userLog.Value) {
        history.transform.FindChild("CapSilver").gameObject.SetActive(true);
      } else if (userLog.Bronze <= userLog.Value) {
        history.transform.FindChild("CapBronze").gameObject.SetActive(true);
      }
    }
    
    // 表示するテキストをフォーマットします。
    private string getRenderHistoryValue(UserLogStructure userLog) {
      // For the card and item counters listed below, the value is shown as owned over total. For
      // example, Value 12 with 80 entries in CardStructure.All() gives "12/80". Any other id shows
      // the bare value.
      string format = "{0}/{1}";
      string val = userLog.Value.ToString();
      int cnt = 0;
      // 総カード数、属性ごとのカード数、総アイテム数は全体数と合わせて表示する
      
      switch(userLog.Id) {
        case "total_card_count":
          cnt = CardStructure.All().Count;
          val = string.Format(format, val, cnt);
          break;
        case "total_card_count_fire":
          cnt = CardStructure.GetAllCardCountByType("fire");
          val = string.Format(format, val, cnt);
          break;
        case "total_card_count_water":
          cnt = CardStructure.GetAllCardCountByType("water");
          val = string.Format(format, val, cnt);
          break;
        case "total_card_count_earth":
          cnt = CardStructure.GetAllCardCountByType("earth");
          val = string.Format(format, val, cnt);
          break;
        case "total_card_count_thunder":
          cnt = CardStructure.GetAllCardCountByType("thunder");
          val = string.Format(format, val, cnt);
          break;
        case "total_card_count_ha":
          cnt = CardStructure.GetAllCardCountByType("ha");
          val = string.Format(format, val, cnt);
          break;
        case "total_card_count_ja":
          cnt = CardStructure.GetAllCardCountByType("ja");
          val = string.Format(format, val, cnt);
          break;
        case "total_item_count":
          cnt = ItemStructure.All().Count;
          val = string.Format(format, val, cnt);
          break;
        default:
          val = userLog.Value.ToString();
          break;
      }

      return val;
    }
    
    // 渡されたユーザーの値を表示する位置を調整します。
    // 各項目の値の調整：項目行はORIGIN_Y、項目見出しは1行分の高さ
    private void fixedHistoryPosition(List<UserLogStructure> userLogs) {
      // Each section's height in rows is its record count plus one for its heading line.
      int value = 0;
      // 総合の値の調整
      int total = userLogs.FindAll(delegate(UserLogStructure log) {return log.Type == "total"; }).Count + 1;
      // Ucard情報の値の調整
      int ucard = userLogs.FindAll(delegate(UserLogStructure log) {return log.Type == "ucard"; }).Count + 1;
      // クエスト情報の値の調整
      int quest = userLogs.FindAll(delegate(UserLogStructure log) {return log.Type == "quest"; }).Count + 1;
      
      // 総合の見出し位置
      value = 20;
      // The total heading is pinned at y = 20 whatever the data holds.
      TotalHistory.transform.parent.transform.localPosition = new Vector3(0, value, 0);
      
      // Worked example: 3 total records give total = 4, so the Ucard parent goes to -20*4 = -80.
      // With 2 ucard records (ucard = 3), quest goes to -20*(4+3+1) = -160. With 4 quest records
      // (quest = 5), raid goes to -20*(4+3+5+2) = -280. The added 1 and 2 leave a row of gap per
      // section already passed.
      value = (int)ORIGIN_Y * (total);
      UcardHistory.transform.parent.transform.localPosition = new Vector3(0, value, 0);
      
      value = (int)ORIGIN_Y * (total + ucard + 1);
      QuestHistory.transform.parent.transform.localPosition = new Vector3(0, value, 0);
      
      value = (int)ORIGIN_Y * (total + ucard + quest + 2);
      RaidHistory.transform.parent.transform.localPosition = new Vector3(0, value, 0);
    }
    
    // 各項目別にユーザー情報を表示する
    private void renderHistoryValues(UserLogTypeStructure userLogType, List<UserLogStructure> userLogs) {
      // ユーザーログを並び順昇順に並び変え
      userLogs.Sort(delegate(UserLogStructure a, UserLogStructure b) { return a.Sort - b.Sort; });
      
      // Rows are visited in ascending Sort order from the in-place sort above. That sort also
      // reorders the list held in userLog.St.
      int index = 0 ;
      foreach (UserLogStructure userLog in userLogs) {
        // ScrollHistoryPrefabをインスタンス化する
        GameObject newInstantiate = GetInstantiate(ScrollHistoryPrefab);
        // The prefab's scale is read before reparenting and written back afterwards, so the row
        // keeps its prefab scale under its new parent.
        Vector3 localScale = newInstantiate.transform.localScale;
        // 獲得情報から、クリアトロフィーが出ていたらトロフィーを表示する
        setTrophyImage(newInstantiate, userLog);
        
        Transform parentTransform = null;
        // Any type other than ucard, quest or raid, including "total", goes into the total
        // section.
        switch(userLog.Type) {
          case "total":
          default:
            parentTransform = TotalHistory.transform;
            break;
          case "ucard":
            parentTransform = UcardHistory.transform;
            break;
          case "quest":
            parentTransform = QuestHistory.transform;
            break;
          case "raid":
            parentTransform = RaidHistory.transform;
            break;
        }

        // Y is local to the section parent, so Sort acts as a row number. For example, Sort 3
        // gives -60.
        float y = ORIGIN_Y * userLog.Sort;
        newInstantiate.transform.parent = parentTransform;
        newInstantiate.transform.localScale = localScale;
        newInstantiate.transform.localPosition = new Vector3(0 , y , 0);
       
        // 項目名を見える表⽰にする
        GameObject detail = newInstantiate.transform.FindChild ("Detail").gameObject; // 項⽬名
        // The bracketed hex prefix is an NGUI colour tag that tints the item name.
        UpdateText(detail, "[ffff99]" + userLog.Name);
        
        // 項目値を調節した見える状態の表⽰にする
        GameObject value = newInstantiate.transform.FindChild ("Value").gameObject; // 項⽬値
        string val = getRenderHistoryValue(userLog);
        UpdateText(value, val);
        
        index++;
      }
      
      // 各項目の値の調整と見出しの位置調整
      fixedHistoryPosition(userLogs);
    }
  }
}
