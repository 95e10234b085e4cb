/*
 * Lazily fetches and caches the NormalPopup component from NewPopup.Instance.NormalPopup, logging
 * an error whenever that lookup yields null.
 */
using UnityEngine;

public class NormalPopup : UIScripts.CommonParts.Popup.PopupBase
{
  protected static NormalPopup instance;
  public static NormalPopup Instance
  {
    get
    {
      if (instance == null)
      {
        instance = NewPopup.Instance.NormalPopup.GetComponent<NormalPopup>();
        if (instance == null)
        {
          Logger.LogError("Popup Instance Error");
        }
      }
      return instance;
    }
  }
}
