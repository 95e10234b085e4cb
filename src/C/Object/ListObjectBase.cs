/*
 * Holds a list entry's slot index and the controller that placed it; SetPosition records both
 * together.
 */
using UnityEngine;

namespace C.Object
{
    public abstract class ListObjectBase : drataLorBehaviour
    {
        /*******************
         * メンバー変数
         ******************/
        public int Position;
        public ListViewControllerBase ListViewController;

        /**************
         * メソッド  
         ***********/
        public void SetPosition(int position, ListViewControllerBase listViewController)
        {
            this.Position = position;
            this.ListViewController = listViewController;
        }
    }
}
