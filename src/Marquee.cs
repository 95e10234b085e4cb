/*
 * Scrolls the current scene's FooterText label in an endless loop driven by iTween. The first
 * OnUpdate calls tweenInit, which resets pivot and position, builds the loop parameters and starts
 * tweenStart's short move. That move's oncomplete calls tweenChain, which runs the loop move. The
 * loop move's oncomplete calls tweenInit again, so the cycle never ends. iTween calls these
 * oncomplete names on this GameObject.
 */
using Models;
using Utility;

public class Marquee : C.drataLorBehaviour {

    private UILabel label;
    private SceneInfoStructure sceneInfo;
    /// <summary>
    /// Ensures tweenInit starts the cycle only from the first OnUpdate; later cycles restart
    /// through iTween callbacks.
    /// </summary>
    private bool startTween;
    private System.Collections.Hashtable loopAnimationParam;

    public override void AfterInit () {
        this.label = GetComponent<UILabel>();
        // When no SceneInfoStructure matches the scene, the label keeps its existing text.
        this.sceneInfo = SceneInfoStructure.Get(GetCurrentSceneName());
        if(this.sceneInfo != null) {
            this.label.text = this.sceneInfo.FooterText;
        }
    }

    public override void OnUpdate() {
        if(!this.startTween) {
            tweenInit();
            this.startTween = true;
        }
    }

    /// <summary>
    /// Each cycle starts from the same left pivot and position, so every loop starts from a fixed
    /// point.
    /// </summary>
    private void tweenInit() {
        this.label.pivot = UIWidget.Pivot.Left;
        this.gameObject.transform.localPosition = new UnityEngine.Vector3(160f, -181f, -600f);

        // Built with speed rather than time, so the move's duration depends on the distance to x =
        // -170.
        this.loopAnimationParam = new System.Collections.Hashtable() {
                                                        {"x",          (-170f)},
                                                        {"speed",      40f},
                                                        {"delay",      0.4f},
                                                        {"easetype",   iTween.EaseType.linear},
                                                        {"oncomplete", "tweenInit"},
                                                        {"islocal",    true}
                                                   };
        tweenStart();
    }


    private void tweenStart () {
        // A true "marqueeDelay" in G.Instance.Storage gives a one-second delay once, then it is
        // set back to false. Otherwise the delay is 0.2 seconds.
        object marqueeDelay = G.Instance.Storage.Get("marqueeDelay");
        bool shouldDelay = false;
        if(marqueeDelay != null) {
            shouldDelay = (bool)marqueeDelay;
        }

        System.Collections.Hashtable param = new System.Collections.Hashtable();
        param.Add("x", -160f);
        param.Add("time", 0.25f);
        if(shouldDelay) {
            param.Add("delay", 1.0f);
            G.Instance.Storage.Set("marqueeDelay", false);
        } else {
            param.Add("delay", 0.2f);
        }
        param.Add("easetype", iTween.EaseType.linear);
        param.Add("islocal", true);
        param.Add("oncomplete", "tweenChain");
        iTween.MoveTo(this.gameObject, param);
    }

    private void tweenChain() {
        // The pivot switches to Right before the loop move; tweenInit sets it back to Left.
        this.label.pivot = UIWidget.Pivot.Right;
        iTween.MoveTo(this.gameObject, this.loopAnimationParam);
    }
}
