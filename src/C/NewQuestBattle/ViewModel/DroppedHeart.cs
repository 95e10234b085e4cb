/*
 * Heart pickup that keeps all of DroppedObject's behaviour; ProcessRecycle returns it to the
 * DroppedHeart pool, and Reset does nothing.
 */
using UnityEngine;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.ViewModel {
    public class DroppedHeart : DroppedObject {
        public DroppedHeart()
        {
        }

        public override void ProcessRecycle()
        {
            this.Recycle<DroppedHeart>();
        }

        public override void Reset()
        {
        }
    }
}
