/*
 * Singleton holder for three popup GameObjects. Instance is lazily taken from
 * Overlayer.Instance.NewPopup, and an error is logged when that object has no NewPopup component.
 */
using UnityEngine;

public class NewPopup : C.drataLorBehaviour {

	public GameObject NormalPopup;
	public GameObject GorgeousPopup;
	public GameObject ImagePopup;
    public bool isRunningPopup;

	protected static NewPopup instance;

    public static NewPopup Instance {
        get {
            if(instance == null) {
                instance = Overlayer.Instance.NewPopup.GetComponent<NewPopup>();
                if(instance == null) {
                    Logger.LogError("NewPopup Instance Error");
                }
            }
            return instance;
        }
    }

}
