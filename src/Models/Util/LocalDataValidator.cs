/*
 * Compares two object graphs for deep equality by reflection and logs a warning where the first
 * mismatch is found. Check dispatches on the value: primitives and strings compare with Equals,
 * dictionaries and lists recurse element by element, and any other object compares its public
 * fields and then its public properties. CheckField and CheckProperty skip members marked
 * LitJson.NoExport and call back into Check for nested objects. The walk is therefore mutually
 * recursive and stops at the first false.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections;
using LitJson;

namespace Models.Util {
    public static class LocalDataValidator {
        /// <summary>
        /// Runtime types must match exactly, so an int and a long holding the same number, or a
        /// base and a derived instance, fail.
        /// </summary>
        public static bool Check(System.Object first, System.Object second) {
            if (first == null && second == null) {
                return true;
            }
            if (first == null || second == null) {
                return false;
            }
            Type firstType = first.GetType();
            Type secondType = second.GetType();
            if (firstType != second.GetType()) {
                Logger.LogWarning(String.Format(
                    "Type Mismatch: {0}, {1}",
                    firstType,
                    secondType));
                return false;
            }
            // Values are compared directly here; enums and types such as DateTime are not in this
            // list and fall through to the reflection branch.
            if (first is System.Boolean ||
                first is System.Byte ||
                first is System.SByte ||
                first is System.Char ||
                first is System.Decimal ||
                first is System.Double ||
                first is System.Single ||
                first is System.Int32 ||
                first is System.UInt32 ||
                first is System.Int64 ||
                first is System.UInt64 ||
                first is System.Int16 ||
                first is System.UInt16 ||
                first is System.String) {
                /* 値型、振る舞いを持たない */
                if (first.Equals(second) == false) {
                    Logger.LogWarning(String.Format(
                            "Failure: {0}, {1}",
                            first,
                            second));
                    return false;
                }
                return true;
            } else if (first is IDictionary) {
                // The dictionary and list checks come before the reflection branch, so collections
                // compare by content and not by public properties such as Count.
                return CheckDictionary((IDictionary)first, (IDictionary)second);
            } else if (first is IList) {
                return CheckList((IList)first, (IList)second);
            } else {
                /* 参照型 */
                FieldInfo[] firstFields = firstType.GetFields();
                if (!CheckField(firstFields, first, second)) {
                    return false;
                }
                PropertyInfo[] firstPropertys = firstType.GetProperties();
                return CheckProperty(firstPropertys, first, second);
            }
        }

        /*
         * JsonMapper Noexportは無視する
         */
        private static bool CheckProperty(
            PropertyInfo[] propertyInfos,
            System.Object first,
            System.Object second) {
            // Each property is read on both objects; a null on the first side matches only a null
            // on the second.
            foreach (PropertyInfo propertyInfo in propertyInfos) {
                object[] noExports = propertyInfo.GetCustomAttributes(
                    typeof(LitJson.NoExport), false);
                if (noExports.Length > 0) {
                    continue;
                }
                Type propertyType = propertyInfo.PropertyType;
                // A struct member of its own type (e.g. DateTime.Date) would recurse without end.
                if (propertyType.IsValueType && propertyType == first.GetType()) {
                    continue;
                }
                // Indexed properties need arguments to be read, so they are logged and skipped
                // instead of compared.
                ParameterInfo[] parameterInfos = propertyInfo.GetIndexParameters();
                if (parameterInfos.Length > 0) {
                    Logger.LogWarning(String.Format(
                        "Indexed Property: {0}",
                        propertyInfo.Name));
                    continue;
                }
                System.Object pFirst = propertyInfo.GetValue(first, null);
                System.Object pSecond = propertyInfo.GetValue(second, null);
                if (pFirst == null) {
                    if (pSecond == null) {
                        continue;
                    } else {
                        Logger.LogWarning(String.Format(
                                "{0}: {1}, {2}",
                                propertyInfo.Name,
                                pFirst,
                                pSecond));
                        return false;
                    }
                }

                /* 参照型の場合は再帰的に実施 */
                if (pFirst is System.Boolean ||
                    pFirst is System.Byte ||
                    pFirst is System.SByte ||
                    pFirst is System.Char ||
                    pFirst is System.Decimal ||
                    pFirst is System.Double ||
                    pFirst is System.Single ||
                    pFirst is System.Int32 ||
                    pFirst is System.UInt32 ||
                    pFirst is System.Int64 ||
                    pFirst is System.UInt64 ||
                    pFirst is System.Int16 ||
                    pFirst is System.UInt16 ||
                    pFirst is System.String) {
                    /* 値型、振る舞いを持たない */
                    if (pFirst.Equals(pSecond) == false) {
                        Logger.LogWarning(String.Format(
                            "{0}: {1}, {2}",
                            propertyInfo.Name,
                            pFirst,
                            pSecond));
                        return false;
                    }
                } else if (pFirst is IDictionary) {
                    // The nested comparison logs its own detail first; this warning then names the
                    // property that held it.
                    if (!CheckDictionary(
                        (IDictionary)pFirst,
                        (IDictionary)pSecond)) {
                        Logger.LogWarning(String.Format(
                            "Dictionary: {0}",
                            propertyInfo.Name));
                        return false;
                    }
                } else if (pFirst is IList) {
                    if (!CheckList(
                        (IList)pFirst,
                        (IList)pSecond)) {
                        Logger.LogWarning(String.Format(
                            "List: {0}",
                            propertyInfo.Name));
                        return false;
                    }
                } else {
                    if (!Check(pFirst, pSecond)) {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool CheckDictionary(
            IDictionary first,
            IDictionary second) {
            // Counts must match, and then each key of first is read from both sides. For Hashtable
            // and Dictionary<TKey, TValue>, the non-generic indexer reads a key missing from
            // second as null, so it matches only a null value in first.
            if (second == null || first.Count != second.Count) {
                return false;
            }
            System.Collections.ICollection keys = first.Keys;
            foreach (System.Object key in keys) {
                System.Object fv = first[key];
                System.Object sv = second[key];
                if (!Check(fv, sv)) {
                    Logger.LogWarning(String.Format("key = {0}", key));
                    return false;
                }
            }
            return true;
        }

        private static bool CheckList(
            IList first,
            IList second) {
            // The comparison is order-sensitive: the same elements in a different order fail, and
            // the counts must match.
            if (second == null || first.Count != second.Count) {
                return false;
            }
            for (int i = 0; i < first.Count; i++) {
                System.Object fv = first[i];
                System.Object sv = second[i];
                if (!Check(fv, sv)) {
                    return false;
                }
            }
            return true;
        }

        private static bool CheckField(
            FieldInfo[] fieldInfos,
            System.Object first,
            System.Object second) {
            // Mirrors CheckProperty for fields, without indexers to skip. Type.GetFields() with no
            // flags returns only public fields, so private state is not compared.
            foreach (FieldInfo fieldInfo in fieldInfos) {
                object[] noExports = fieldInfo.GetCustomAttributes(
                    typeof(LitJson.NoExport), false);
                if (noExports.Length > 0) {
                    continue;
                }
                Type fieldType = fieldInfo.FieldType;
                // A struct member of its own type (e.g. DateTime.MinValue) would recurse without end.
                if (fieldType.IsValueType && fieldType == first.GetType()) {
                    continue;
                }
                System.Object fFirst = fieldInfo.GetValue(first);
                System.Object fSecond = fieldInfo.GetValue(second);
                if (fFirst == null) {
                    if (fSecond == null) {
                        continue;
                    } else {
                        Logger.LogWarning(String.Format(
                                "{0}: {1}, {2}",
                                fieldInfo.Name,
                                fFirst,
                                fSecond));
                        return false;
                    }
                }
                if (fFirst is System.Boolean ||
                    fFirst is System.Byte ||
                    fFirst is System.SByte ||
                    fFirst is System.Char ||
                    fFirst is System.Decimal ||
                    fFirst is System.Double ||
                    fFirst is System.Single ||
                    fFirst is System.Int32 ||
                    fFirst is System.UInt32 ||
                    fFirst is System.Int64 ||
                    fFirst is System.UInt64 ||
                    fFirst is System.Int16 ||
                    fFirst is System.UInt16 ||
                    fFirst is System.String) {
                    /* 値型、振る舞いを持たない */
                    if (fFirst.Equals(fSecond) == false) {
                        Logger.LogWarning(String.Format(
                            "{0}: {1}, {2}",
                            fieldInfo.Name,
                            fFirst,
                            fSecond));
                        return false;
                    }
                } else if (fFirst is IDictionary) {
                    if (!CheckDictionary(
                        (IDictionary)fFirst,
                        (IDictionary)fSecond)) {
                        Logger.LogWarning(String.Format(
                            "Dictionary: {0}",
                            fieldInfo.Name));
                        return false;
                    }
                } else if (fFirst is IList) {
                    if (!CheckList(
                        (IList)fFirst,
                        (IList)fSecond)) {
                        Logger.LogWarning(String.Format(
                            "List: {0}",
                            fieldInfo.Name));
                        return false;
                    }
                } else {
                    if (!Check(fFirst, fSecond)) {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
