/*
 * Lazily fetches and caches the GorgeousPopup component from NewPopup.Instance.GorgeousPopup,
 * logging an error whenever that lookup yields null.
 */
using UnityEngine;

public class GorgeousPopup : UIScripts.CommonParts.Popup.PopupBase
{
  protected static GorgeousPopup instance;
  public static GorgeousPopup Instance
  {
    get
    {
      if (instance == null)
      {
        instance = NewPopup.Instance.GorgeousPopup.GetComponent<GorgeousPopup>();
        if (instance == null)
        {
          Logger.LogError("Popup Instance Error");
        }
      }
      return instance;
    }
  }
}
