/*
 * Gold pickup that keeps all of DroppedObject's behaviour; ProcessRecycle returns it to the
 * DroppedGold pool, and Reset does nothing.
 */
using UnityEngine;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.ViewModel {
    public class DroppedGold : DroppedObject {
        public DroppedGold()
        {
        }

        public override void ProcessRecycle()
        {
            this.Recycle<DroppedGold>();
        }

        public override void Reset()
        {
        }
    }
}
