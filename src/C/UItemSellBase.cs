/*
 * Provides the shared base for the item-sell list scene and the item-sell detail scene. The
 * pending sale object lives in global storage under a fixed key, so both scenes see the same
 * instance across scene loads. When the scene changes to anything outside the sell group,
 * BeforeSceneChange runs that object's server processing first. While the processing runs, it
 * keeps SceneChangeManager's OnBeforeSceneChange flag true.
 */
namespace C
{
	using UnityEngine;
	using System.Collections;
    using System.Collections.Generic;
    using Models;
    using Utility;

	public class UItemSellBase : drataLorSceneBehaviour
	{
        /// <summary>
        /// Reads and writes go through global storage rather than a field, so a value set in one
        /// sell scene is still there after loading the other.
        /// </summary>
        public UpdateSellItem updateSellItem
        {
            set { Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value); }
            get {
                return Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateSellItem;
            }
        }

        public IEnumerator BeforeSceneChange(string stepSceneName)
        {
            // Both capitalisations of each scene name are listed. Moving among these scenes skips
            // processing and leaves the flag untouched.
            List<string> groupScenes =  new List<string>(){"UItemSellList", "UItemSell", "UitemSellList", "UitemSell"}; 
            // 売却シーン間で切り替え時はAPI通信を行わない
            if (groupScenes.Contains(stepSceneName)) {
                yield break;
            }
            // フラグを立てる
            SceneChangeManager.Instance.OnBeforeSceneChange = true;
            // sceneChange前にシーンチェインジした按公の処理をしてから、次のシーンに行く
            if (updateSellItem != null ) {
                // The flag is cleared on every path: directly when there is nothing to do, or from
                // the completion callback after processing.
                if (updateSellItem.ShouldProcess()) {
                    // The callback ignores result. It re-initialises and drops the pending object
                    // so the next sell visit starts fresh, and only then clears the flag that
                    // holds the scene change.
                    yield return StartCoroutine(updateSellItem.Process(delegate (bool result) {
                        updateSellItem.Init();
                        updateSellItem = null;
                        SceneChangeManager.Instance.OnBeforeSceneChange = false;
                    }));
                } else {
                    SceneChangeManager.Instance.OnBeforeSceneChange = false;
                }
            } else {
                // フラグを落とす
                SceneChangeManager.Instance.OnBeforeSceneChange = false;
            }
            yield return null;
        }
    }
}
