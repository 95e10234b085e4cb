/*
 * Starts loading BaseScene in the background 0.6 seconds after Awake and holds its activation for
 * a further 3 seconds. Running OnTapScreen once the load has begun lets the scene activate sooner;
 * before that it does nothing.
 */
using UnityEngine;
using System.Collections;

namespace C {
  public class AppStartController : MonoBehaviour {
    
    AsyncOperation async;
    
    public void Awake(){
	
      StartCoroutine(LoadingBaseScene());
      
    }
    
    public IEnumerator LoadingBaseScene (){
      yield return new WaitForSeconds(0.6f);
      async = Application.LoadLevelAsync("BaseScene");
      async.allowSceneActivation = false;
      yield return new WaitForSeconds(3f);
      async.allowSceneActivation = true;
      yield return null;
    }
    
    
    public IEnumerator OnTapScreen () {
      if(async != null){
	async.allowSceneActivation = true;
      }
      yield return null;
    }
    
  }

}
