/*
 * Keeps an NGUI root in sync with the camera manager every frame, including in edit mode. It
 * copies the manager's 2D scale onto all three axes and forces fixed-size scaling at the manager's
 * height.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UtageUIRoot : UIRoot {

    public UtageCameraManager cameraManager;   

    void Update()
    {
        UpdateScale();
    }

    void UpdateScale()
    {
        if( null!=cameraManager )
        {
            float scale = cameraManager.GetRoot2DScale();
            // Only x is compared because all three axes are always written together.
            if (!Mathf.Approximately(this.transform.localScale.x, scale))
            {
                this.transform.localScale = new Vector3(scale, scale, scale);
            }

            if( manualHeight!=cameraManager.CurrentHeight )
            {
                manualHeight = cameraManager.CurrentHeight;
            }
            if (scalingStyle != UIRoot.Scaling.FixedSize)
            {
                scalingStyle = UIRoot.Scaling.FixedSize;
            }
        }
    }
}
