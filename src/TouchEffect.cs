/*
 * Spawns a copy of TouchEffectPrefab where a touch is lifted or cancelled, parented beside this
 * object. It removes the copy one second later. Frames without a main camera do nothing.
 */
using System.Collections;
using UnityEngine;

public class TouchEffect : MonoBehaviour
{
    public GameObject TouchEffectPrefab;

    private Vector3 vec;
    private Vector3 touchPosition;
    private bool isEffectLock;

    void Update()
    {
        if (Camera.main == null)
        {
            return;
        }
        if (0 < Input.touchCount)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                this.isEffectLock = false;
                if (touch.phase.Equals(TouchPhase.Began))
                {
                    // Touches that have just begun are skipped, and Moved or Stationary touches
                    // fall through without effect.
                    continue;
                }
                if (touch.phase.Equals(TouchPhase.Ended) || touch.phase.Equals(TouchPhase.Canceled))
                {
                    // The position always comes from touch index 0, whichever touch ended, so with
                    // several fingers the effect appears under the first.
                    this.vec = Input.GetTouch(0).position;
                    this.touchPosition = Camera.main.ScreenToWorldPoint(this.vec);
                    base.StartCoroutine("showEffect");
                }
                else if (touch.phase.Equals(TouchPhase.Moved))
                {
                }
            }
        }
    }

    private IEnumerator showEffect()
    {
        if (!this.isEffectLock)
        {
            this.isEffectLock = true;
            GameObject te = (GameObject)Instantiate(this.TouchEffectPrefab);
            te.transform.parent = this.transform.parent;
            te.SetActive(true);

            te.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            // Depth is fixed at -8 whatever the touch gave, and the copy is scaled to 0.8 in x and
            // y.
            te.transform.position = new Vector3(this.touchPosition.x, this.touchPosition.y, -8f);
            // The copy lives about one second before it is destroyed.
            yield return new WaitForSeconds(1);
            Destroy(te);
        }
    }
}
