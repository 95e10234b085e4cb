/*
 * Marks the current page among this object's children: the child at the given index gets the
 * PagerPoint sprite and every other child gets the PagerFrame sprite. AfterInit records the
 * children and sets all of them to the frame sprite, and currentIndex then updates them for each
 * new index. Every child must carry a UISprite component, because both setters fetch it without a
 * check.
 */
using UnityEngine;
using System.Collections.Generic;


public class BaseScenePageIndicator : C.drataLorSceneBehaviour {
  
	//ページング
	private const string ON_INDICATOR_SPRITE = "PagerPoint";
	private const string OFF_INDICATOR_SPRITE = "PagerFrame";
	private List<GameObject> itemList = new List<GameObject>();

	public override void AfterInit(){
    this.initChildObjList();
    this.initIndicator();
	}

  //インディケータの初期化
	private void initIndicator () {
		for(int idx=0; idx < base.gameObject.transform.childCount; idx++) {
			setOffIndicator(idx);
		}
	}

  //子オブジェクトリストの初期化
  private void initChildObjList(){
    if(itemList.Count > 0) {
			itemList.Clear();
		}
    for(int idx=0; idx < base.gameObject.transform.childCount; idx++) {
			itemList.Add(base.gameObject.transform.GetChild(idx).gameObject);
		}
  }
  
  //インディケーター　ON
	private void setOnIndicator (int idx) {
		base.gameObject.transform.GetChild(idx).GetComponent<UISprite>().spriteName = ON_INDICATOR_SPRITE;
	}
	
  //インディケーター　OFF
	private void setOffIndicator (int idx) {
		base.gameObject.transform.GetChild(idx).GetComponent<UISprite>().spriteName = OFF_INDICATOR_SPRITE;
	}

	
	//変更後のインデックスを受け取って、インディケータも該当の箇所に更新
	public void currentIndex(int idx) {
    
		// An index outside 0 to childCount-1 matches no child and turns every indicator off; with
		// three children, 5 sets all three to PagerFrame.
		for(int i = 0; i < base.gameObject.transform.childCount; i++) {
			if(idx == i){
				setOnIndicator(idx);
			} else {
        //OFFに戻す
				setOffIndicator(i);
			}
		}
	}
}
