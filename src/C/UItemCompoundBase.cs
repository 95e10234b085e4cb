/*
 * Runs pending compound work before leaving the compound scenes. The pending production sits in
 * shared storage under one key, so it outlives scene loads. BeforeSceneChange does nothing when
 * the next scene is one of the listed compound scenes. For any other scene it raises the scene
 * manager's before-change flag and, if the production asks to be processed, runs it and then
 * clears it from storage. The flag is lowered when that run's callback fires, or at once when
 * there is nothing to run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;

namespace C
{
	public class UItemCompoundBase : drataLorSceneBehaviour
	{

		public ExcecuteProduction updateCompoundItem
		{
			// Reads and writes go through the shared storage, so every scene deriving from this
			// class sees the same pending object.
			get { return G.Instance.Storage.Get("SceneChangeDefferedApi") as ExcecuteProduction; }
			set { G.Instance.Storage.Set("SceneChangeDefferedApi", value); }
		}

		/// <summary>
		/// シーン遷移前処理
		/// </summary>
		public IEnumerator BeforeSceneChange(string stepSceneName)
		{
			List<string> groupScenes = new List<string>(){"UItemCompound", "UItemCompoundList", "UitemCompound", "UitemCompoundList"};
			if (groupScenes.Contains(stepSceneName)) {
				yield break;
			}
			SceneChangeManager.Instance.OnBeforeSceneChange = true;

			if(updateCompoundItem != null) {
				if(updateCompoundItem.ShouldProcess()) {
					// The flag is lowered only inside the callback, after Init and removing the
					// stored object, whatever the result argument holds.
					yield return StartCoroutine(updateCompoundItem.Process((bool result) =>
					{
						updateCompoundItem.Init();
						updateCompoundItem = null;
						SceneChangeManager.Instance.OnBeforeSceneChange = false;
					}));
				} else {
					SceneChangeManager.Instance.OnBeforeSceneChange = false;
				}
			} else {
				SceneChangeManager.Instance.OnBeforeSceneChange = false;
			}

			yield return null;
		}
	}
}
