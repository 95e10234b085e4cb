/*
 * Displays the count of new greeting posts on a notification label. InfoUserController calls
 * Initialize with the user's greeting data and then UpdateView. UpdateView shows the label and
 * fills its Num child only when at least one post exists.
 */
using UnityEngine;
using Utility;
using Models;

namespace C.Info.Object {
  public class GreetingNotifyObject : drataLorBehaviour {
    public GameObject go_Label; //通知のラベルオブジェクト
    protected GreetingStructure structure; //構造体(GreetingStructure)
    
    public void Initialize(GreetingStructure structure) {
    this.structure = structure;
    }

    public void UpdateView()                  {
      // ラベルのオブジェクトが非表示状態だったら表示して、指定のオブジェクトにお便りの件数を表示
      //構造体から、NewGreetingPostsを抽出
      var GreetingPosts = structure.NewGreetingPosts;

      //前構造体に件数が入っていなかったらリターンする
      if (GreetingPosts.Count <= 0) {
        return;
      }

      //ラベルのオブジェクトが非表示状態だったら表示
      go_Label.SetActive(true);
      // オブジェクトにお便りの件数を表示
      GameObject Num = go_Label.transform.FindChild("Num").gameObject;
      UpdateText(Num, GreetingPosts.Count);
    }
  }
}
