/*
 * Item pickup that keeps DroppedObject's behaviour; ProcessRecycle logs a message and then returns
 * it to the DroppedItem pool.
 */
using UnityEngine;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.ViewModel {
    public class DroppedItem : DroppedObject {
        public DroppedItem()
        {
        }

        public override void ProcessRecycle()
        {
            Logger.Log("Recycle!! Item");
            this.Recycle<DroppedItem>();
        }

        public override void Reset()
        {
        }
    }
}
