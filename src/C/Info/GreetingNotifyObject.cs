/*
 * Shows the number of new greeting posts on a notification label. Initialize must store the
 * greeting data before UpdateView reads it.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;

namespace C.Info {
  public class GreetingNotifyObject : drataLorBehaviour {
    public GameObject go_Label; //通知のラベルオブジェクト
    protected GreetingStructure structure;

    public void Initialize(GreetingStructure structure) {
      this.structure = structure;
    }

    public void UpdateView() {
      List<GreetingPostStructure> greetingPosts = structure.NewGreetingPosts;

      // 新着がなければリターンする
      if (greetingPosts.Count <= 0) {
        return;
      }

      // The label is only ever switched on here. An empty list leaves whatever state it already
      // had.
      go_Label.SetActive(true);
      // オブジェクトにお便りの件数を表示
      GameObject num = go_Label.transform.FindChild("Num").gameObject;
      UpdateText(num, greetingPosts.Count);
    }
  }
}
