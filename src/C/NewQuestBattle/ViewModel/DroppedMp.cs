/*
 * MP pickup that keeps all of DroppedObject's behaviour; ProcessRecycle returns it to the
 * DroppedMp pool, and Reset does nothing.
 */
using UnityEngine;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;

namespace C.NewQuestBattle.ViewModel {
    public class DroppedMp : DroppedObject {
        public DroppedMp()
        {
        }

        public override void ProcessRecycle()
        {
            this.Recycle<DroppedMp>();
        }

        public override void Reset()
        {
        }
    }
}
