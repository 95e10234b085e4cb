/*
 * Keeps a single persistent copy of the always-shown base objects across scene loads and lets
 * callers switch the default background image on or off.
 */
using UnityEngine;
using UIScripts.CommonParts;

namespace UIScripts.CommonParts{
	/*
	全てのシーンで常時表示が必要なオブジェクトを管理するクラス
	*/
	public class BaseObjectsManager :  C.drataLorBehaviour{
        protected static BaseObjectsManager instance;

        /// <summary>
        /// Looks up the first BaseObjectsManager in the scene on first use; if none is found it
        /// logs an error, returns null and retries on the next access.
        /// </summary>
        public static BaseObjectsManager Instance 
		{
			get
			{
				if(instance == null)
				{
                    instance = (BaseObjectsManager)FindObjectOfType(typeof(BaseObjectsManager));
                    if (instance == null)
                    {
						Logger.LogError("BaseObjectsManager Instance Error");
					}
				}
				return instance;
			}
		}

		public void Awake(){
			GameObject[] gameObjects = GameObject.FindGameObjectsWithTag("BaseObject");
			// The check counts every object tagged BaseObject, not managers; when more than one
			// exists, the newly loaded copy destroys itself, so the first one survives scene
			// changes.
			if(gameObjects.Length > 1){
				Destroy(gameObject);
			}else{
				DontDestroyOnLoad(gameObject);
			}
		}

		public void ToggleDefaultBackgroundImage(bool flag)
		{
			//背景おくろー
			this.gameObject.transform.FindChild("BackgroundDefault/Image").gameObject.SetActive(flag);
		}
	}
}
