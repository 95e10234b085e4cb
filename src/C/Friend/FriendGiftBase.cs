/*
 * Before leaving the friend-gift scenes, runs any pending gift update held in shared storage,
 * keeping the scene-change flag raised until that work finishes. Moves between the three gift
 * scenes skip this step. The stored update is cleared only inside its Process callback.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using Utility;
using Models;

namespace C.Friend
{
	public class FriendGiftBase : drataLorSceneBehaviour {
		public UpdateGift updateGift {
			get { return Singleton<G>.Instance.Storage.Get ("SceneChangeDefferedApi") as UpdateGift; }
			set { Singleton<G>.Instance.Storage.Set ("SceneChangeDefferedApi", value); }
		}

		public IEnumerator BeforeSceneChange(string stepSceneName) {
			List<string> groupScenes = new List<string>(){
				"FriendGift",
				"FriendGiftSelect",
				"FriendGiftGive"
			};
			if (groupScenes.Contains (stepSceneName)) {
				yield break;
			}

			// Raised before the checks so that every branch below lowers it again; the processing
			// branch does so only from its callback.
			SceneChangeManager.Instance.OnBeforeSceneChange = true;

			if (updateGift != null) {
				if (updateGift.ShouldProcess ()) {
					yield return StartCoroutine (updateGift.Process (result => {
						updateGift.Init ();
						updateGift = null;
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
