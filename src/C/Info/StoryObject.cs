/*
 * List entry for one story, showing its name, a caption line and a completed or not-completed
 * marker. Initialize stores the story data, main flag and quest id. SetCardStoryStatus optionally
 * adds a card and a clear state. UpdateView renders from these fields. Both flags stay true until
 * set, so a story with no status call shows as completed.
 */
using UnityEngine;
using Utility;
using Models;
using Object = UnityEngine.Object;

namespace C.Info {
  public class StoryObject: C.Object.ListObjectBase {
    public GameObject StoryName; //ストーリー名
    public GameObject AreaName; //エリア名
    public GameObject Title; // 完了・未完了⽂字非表⽰⽤のデータが⼊ったオブジェクト
    
    private CardStructure card; //特定カードの思い出で使うカード
    private string questId; //クエスト名についている番号
    private bool isMain = true;
    private bool isCleard = true;
    
    protected StoryStructure Structure { get; set; }

    public CardStructure GetCardStrusture {
      get { return card; }
    }

    public bool GetIsCleard {
      get { return isCleard; }
    }

    public string GetQuestId {
      get { return questId; }
    }


    public void Initialize(StoryStructure st, bool isMain, string questId) {
      Structure = st;
      this.isMain = isMain;
      this.questId = questId;
    }

    public void SetCardStoryStatus(CardStructure card, bool isCleard) {
      this.card = card;
      this.isCleard = isCleard;
    }

    public void UpdateView(bool isEvent) {
      StoryName.GetComponent<UILabel>().text = Structure.GetStoryName();
      if (isEvent) {
        AreaName.GetComponent<UILabel>().text = string.Empty;
      } else {
        // Non-event stories get an episode caption built from SortKey. For example, SortKey 3
        // gives 第3話.
        AreaName.GetComponent<UILabel>().text = "第" + Structure.SortKey + "話";
      }
      
      // 特定カードの世界
      if (!isMain && card != null) {
        AreaName.GetComponent<UILabel>().text = card.Name;
      }
      
      // ストーリーが完了していたら
      if (isCleard) {
        //　完了の表示を有効にする
        Title.transform.FindChild("Completed").gameObject.SetActive(true);
        // 未完了の表示を無効にする
        Title.transform.FindChild("NotCompleted").gameObject.SetActive(false);
      } else {
        Title.transform.FindChild("Completed").gameObject.SetActive(false);
        Title.transform.FindChild("NotCompleted").gameObject.SetActive(true);
        // The not-completed marker repeats the story name in its Text child.
        Title.transform.FindChild("NotCompleted/Text").gameObject.GetComponent<UILabel>().text = Structure.GetStoryName();
      }
    }
    
    public StoryStructure GetStructure() {
      return Structure;
    }
  }
}
