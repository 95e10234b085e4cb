/*
 * Shares one pending deck edit among the item-organize scenes and commits it when the user leaves
 * that group. updateDeckItem lives in G.Instance.Storage under a fixed key, so every controller
 * deriving from this class reads and writes the same instance across scene changes.
 * BeforeSceneChange does nothing for moves within the group. Otherwise it raises
 * SceneChangeManager's OnBeforeSceneChange flag, runs the pending Process when ShouldProcess
 * agrees, and clears the flag and the stored edit once processing reports back.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Models;
using Utility;

namespace C
{
    public class UItemOrganizeBase : drataLorSceneBehaviour
    {
        public UpdateDeckItem updateDeckItem
        {
            get { return G.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeckItem; }
            set { G.Instance.Storage.Set("SceneChangeDefferedApi", value); }
        }

        public IEnumerator BeforeSceneChange(string stepSceneName)
        {
            // Both capitalisations of each scene name count as part of the group.
            var groupScenes = new List<string>() {"UItemOrganize", "UItemOrganizeList", "UItemOrganizeShow", "UitemOrganize", "UitemOrganizeList", "UitemOrganizeShow" };
            if (groupScenes.Contains(stepSceneName))
            {
                yield break;
            }

            SceneChangeManager.Instance.OnBeforeSceneChange = true;
            if (updateDeckItem != null)
            {
                if (updateDeckItem.ShouldProcess())
                {
                    // The flag stays raised until this callback runs; the edit is reset and
                    // removed from storage, so the next visit starts fresh.
                    yield return this.StartCoroutine(updateDeckItem.Process(delegate(bool result) {
                        updateDeckItem.Init();
                        updateDeckItem = null;
                        SceneChangeManager.Instance.OnBeforeSceneChange = false;
                    }));
                }
                else
                {
                    SceneChangeManager.Instance.OnBeforeSceneChange = false;
                }
            }
            else
            {
                SceneChangeManager.Instance.OnBeforeSceneChange = false;
            }

            yield return null;
        }
    }
}
