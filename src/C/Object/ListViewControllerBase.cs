/*
 * Keeps an ordered list of child GameObjects under this component and lays each one out at a local
 * position that a subclass computes from its index. Adding appends the object at index Count and
 * places it at once. Removal takes the object out of the list, calls Reposition so every later
 * object slides up to its new index, then destroys it. Subclasses supply GetRealPosition for
 * layout and IsViewable for clip tests, and can use the lazily cached UIPanel for those tests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ListView変換を汎用化した基底クラス
/// Objectブロックの追加、削除、ポジション調節を担う
/// 想定の範囲を超えるブロック数の場合clipしたりするのもここの責任
/// </summary>
namespace C.Object
{
    public abstract class ListViewControllerBase : drataLorBehaviour
    {
        public bool editable;
        /********************
         * 抽象メソッド
         * **********************/
        //ポジション
        public abstract Vector3 GetRealPosition(int position);

        //表示可能であるか
        public abstract bool IsViewable(int position);

        /*******************
         * メンバー変数
         * *******************/
        // ブロックリスト
        private List<GameObject> GameObjects = new List<GameObject>();

        //UIPanel
        private UIPanel _UIPanel;
        /// <summary>
        /// Looks up the UIPanel component on the first read and caches it. A later read calls
        /// GetComponent again only while the cached value is still null.
        /// </summary>
        public UIPanel UIPanel
        {
            get
            {
                if (_UIPanel == null){
                    _UIPanel = gameObject.GetComponent<UIPanel>();
                }
                return _UIPanel;
            }
        }

        /*******************
         * メソッド
         * *******************/

        public void Awake()
        {
            // Replaces the list at each Awake, so any object added before Awake runs is no longer
            // in it.
            GameObjects = new List<GameObject>();
        }


        private void OnDestroy()
        {

        }

        /// <summary>
        /// リスト内の全ゲームオブジェクトを返す
        /// </summary>
        /// <returns></returns>
        public List<GameObject> GetGameObjects()
        {
            // Returns the live list itself, so changes the caller makes alter the layout state
            // kept here.
            return GameObjects;
        }

        /// <summary>
        /// 受け取ったゲームオブジェクトをリストに追加し適切な位置にポジションを整える
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        public int AddListGameObject(GameObject go)
        {
            // The new object's index is the count before it is added: with three objects present
            // it gets index 3 and is placed at GetRealPosition(3).
            int position = this.GameObjects.Count;
            this.SetPosition(go, position);
            this.GameObjects.Add(go);
            return position;
        }

        /// <summary>
        /// ポジションが最後尾かどうかを返す
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsLastPosition(int position)
        {
            // With four objects only position 3 counts as last.
            return position == GameObjects.Count - 1;
        }

        /// <summary>
        /// ゲームオブジェクトに適切なポジションを指定する
        /// </summary>
        /// <param name="go"></param>
        /// <param name="position"></param>
        public void SetPosition(GameObject go, int position)
        {
            // Reparents the object to this controller, copies the controller's own local scale
            // onto it, then asks the subclass for the local position of that index.
            go.transform.parent = transform;
            Vector3 scale = transform.localScale;
            go.transform.localScale = scale;
            go.transform.localPosition = GetRealPosition(position);
        }

        /// <summary>
        /// 受け取ったゲームオブジェクトからIndexを返す
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        public int GetGameObjectIndex(GameObject go)
        {
            // Matches by hash code, not by reference; FindIndex returns -1 when no entry matches.
            int hashCode = go.GetHashCode();
            return GameObjects.FindIndex(x => x.GetHashCode() == hashCode);
        }

        /// <summary>
        /// リストから指定のIndexにあるゲームオブジェクトを返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public GameObject GetGameObjectByIndex(int index)
        {
            // An index at or past the end gives null instead of throwing.
            if (GameObjects.Count <= index)
            {
                return null;
            }
            return GameObjects[index];
        }

        /// <summary>
        /// リストからゲームオブジェクトを削除
        /// </summary>
        /// <param name="go"></param>
        public void RemoveListGameObject(GameObject go)
        {
            // Reposition runs after RemoveAt so each object behind the removed one moves up one
            // slot; Destroy comes last.
            int index = this.GetGameObjectIndex(go);
            this.GameObjects.RemoveAt(index);

            this.Reposition();
            Destroy(go);
        }

        /// <summary>
        /// リストからゲームオブジェクトを削除し、ポジションを適正化
        /// </summary>
        /// <param name="go"></param>
        public void RemoveListGameObjects(List<GameObject> gos)
        {
            // Each single removal already repositions, so the final Reposition lays out the same
            // indices once more.
            foreach(GameObject go in gos)
            {
                this.RemoveListGameObject(go);
            }
            this.Reposition();
        }

        /// <summary>
        /// ゲームオブジェクトを全削除
        /// </summary>
        public void ClearGameObjects()
        {
            // Destroys every object before emptying the list; Unity's Destroy takes effect at the
            // end of the frame.
            int length = GameObjects.Count;
            for (int i = 0; i < length; i++)
            {
                Destroy(GameObjects[i]); 
            }
            GameObjects.Clear();
        }


        /// <summary>
        /// ポジションの再設定
        /// </summary>
        public void Reposition()
        {
            // Assigns 0, 1, 2 and so on in list order, so after this runs each object's layout
            // slot equals its list index.
            int position = 0;
            foreach (GameObject go in GameObjects)
            {
                SetPosition(go, position);
                position += 1;
            }
        }

        /// <summary>
        /// スクロールエリアになったボタンに対応、ボタンイベントの設定
        /// </summary>
        public void SetupScrollAreaButtonEvent(GameObject go, bool applyChildren = false)
        {
        }

        public void SetClickEnable(GameObject go)
        {
        }

        public void SetClickDisable(GameObject go)
        {
        }
    }
}
