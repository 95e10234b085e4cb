/*
 * Reads and writes a member of any object by name through reflection, trying an instance field
 * first and then an instance property, whether public or not. StructureDiffUpdate uses the setter
 * side to apply keyed values to an object.
 */
using System;
using System.Reflection;

/* FieldInfo、PropertyInfoそれぞれの属性操作処理を持つクラス */
namespace Models.Util {
    class ManipulationAttribute : IGetAttr, ISetAttr {
        public ManipulationAttribute() {}

        /// <summary>
        /// When neither a field nor a property has the name, nothing is set and no error is
        /// reported.
        /// </summary>
        public void SetAttr(System.Object Target, string key, System.Object val) {
            if (this.SetAttrFieldInfo(Target, key, val)) {
                return;
            }
            this.SetAttrPropertyInfo(Target, key, val);
        }

        /// <summary>
        /// Returns null both for a missing member and for a member whose value is null, so callers
        /// cannot tell the two apart.
        /// </summary>
        public System.Object GetAttr(System.Object Target, string key) {
            FieldInfo fieldInfo = this.GetFieldInfo(Target, key);
            if (fieldInfo != null) {
                return fieldInfo.GetValue(Target);
            }
            PropertyInfo propertyInfo = this.GetPropertyInfo(Target, key);
            if (propertyInfo != null) {
                return propertyInfo.GetValue(Target, null);
            }
            return null;
        }

        private bool SetAttrPropertyInfo(System.Object Target, string key, System.Object val) {
            PropertyInfo propertyInfo = this.GetPropertyInfo(Target, key);
            if (propertyInfo == null) {
                return false;
            }
            // val must be assignable to the property type, or reflection throws ArgumentException;
            // a property without a setter also throws.
            propertyInfo.SetValue(Target, val, null);
            return true;
        }

        private bool SetAttrFieldInfo(System.Object Target, string key, System.Object val) {
            FieldInfo fieldInfo = this.GetFieldInfo(Target, key);
            if (fieldInfo == null) {
                return false;
            }
            fieldInfo.SetValue(Target, val);
            return true;
        }

        //public, private, protected, friend
        private FieldInfo GetFieldInfo(System.Object Target, string key) {
            // Only the Instance flag is given, so static members are not matched, and private
            // fields declared in base classes are not found either.
            Type type = Target.GetType();
            return type.GetField(
                key,
                BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic);
        }

        //public, private, protected, friend
        private PropertyInfo GetPropertyInfo(System.Object Target, string key) {
            Type type = Target.GetType();
            return type.GetProperty(
                key,
                BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic);
        }
    }
}
