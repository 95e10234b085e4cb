/*
 * Applies a dictionary of member names and values to one target object, writing each pair through
 * ManipulationAttribute; names that match no field or property are skipped silently.
 */
using System;
using System.Collections.Generic;

namespace Models.Util {
    using U = Models.Util;

    public class StructureDiffUpdate : IUpdate {
        private System.Object Target;
        private U.ISetAttr SetAttrDelegate;
        public StructureDiffUpdate(System.Object Target) {
            this.Target = Target;
            this.SetAttrDelegate = new U.ManipulationAttribute();
        }

        public void Update(Dictionary<string, System.Object> dict) {
            foreach (KeyValuePair<string, System.Object> pair in dict) {
                this.SetAttrDelegate.SetAttr(
                        this.Target,
                        pair.Key,
                        pair.Value);
            }
        }
    }
}
