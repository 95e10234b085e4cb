/*
 * Stores and reads string values by key through Unity's PlayerPrefs, passing each IStorage call
 * straight through.
 */
using System;
using UnityEngine;

namespace Models.Util {
    using U = Models.Util;

    public class UnityLocalStorage : U.IStorage {
        private String TAG;
        public UnityLocalStorage() {}

        public string Get(string key) {
            return PlayerPrefs.GetString(key);
        }

        public void Put(string key, string val) {
            PlayerPrefs.SetString(key, val);
        }
    }
}
