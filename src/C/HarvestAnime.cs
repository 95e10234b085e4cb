/*
 * Plays a harvest animation: it builds hidden copies of each harvested item, bursts them out over
 * a fixed number of frames, sweeps them away, then reports back through SendMessage. init()
 * captures the screen behind the scene as a background and starts a coroutine that loads sprite
 * images and builds per-item queues of inactive copies. Popping starts only once loading has
 * finished and the punch animation has reached its hit frame; those two events are joined through
 * the showStartCount bit mask. Timed steps run through iTween.ValueTo timers built from
 * DefaultValueTable, whose oncomplete method names are called back on this object.
 * BarragePrevention blocks a second run until endAction clears it.
 */
namespace C {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Utility;
    using Utility.Server;
    using Models;

    public class HarvestAnime : drataLorSceneBehaviour {
        public UnityEngine.GameObject LoadWaitEffect;
        /// <summary>
        /// Clone of LoadWaitEffect; deleteLoadWaitEffect only starts its alpha fade and keeps the
        /// reference.
        /// </summary>
        private UnityEngine.GameObject copyLoadWaitEffect;
        public UnityEngine.GameObject PopEffect;
        private UnityEngine.GameObject copyPopEffect;
        public UnityEngine.GameObject PopRareEffect;
        private UnityEngine.GameObject copyPopRareEffect;
        public UnityEngine.GameObject WaitRareEffect;
        private UnityEngine.GameObject copyWaitEffect;
        /// <summary>
        /// Count of normal drops, summed from HarvestItems.Num during loading and reset to zero by
        /// init.
        /// </summary>
        public int makeItemNum_N;
        public int makeItemNum_R;
        /// <summary>
        /// Drops still to emit in the current phase; makeDrop uses it, minus one, as the index into
        /// the shuffled id list.
        /// </summary>
        private int resItemNum;
        /// <summary>
        /// Normal drops per frame, which can be fractional; pop() adds it to countMax and emits
        /// whole units.
        /// </summary>
        private float oneLoopNum;
        private float countMax;
        private float Adjusted;
        public UnityEngine.GameObject OriginalDupItem;
        /// <summary>
        /// Hidden template copies, one per HarvestItems entry, destroyed by endAction.
        /// </summary>
        private List<UnityEngine.GameObject> harvestItemObjects;
        /// <summary>
        /// One entry per normal drop holding the index of its HarvestItems entry, shuffled before
        /// popping.
        /// </summary>
        private List<int> popIdList;
        private List<int> popRareIdList;
        /// <summary>
        /// Queues of prebuilt inactive copies indexed by HarvestItems position, rare items
        /// included; each drop dequeues one copy.
        /// </summary>
        private List<Queue<UnityEngine.GameObject>> DropLists;
        private List<Queue<UnityEngine.GameObject>> RareDropLists;
        public UnityEngine.GameObject DestinationObj;
        public UnityEngine.GameObject SweeperObject;
        private UnityEngine.GameObject ParentObject;
        public UnityEngine.GameObject PunchingRiline;
        public UnityEngine.GameObject RunningChatsura;
        public UnityEngine.GameObject JumpingChiroro;
        /// <summary>
        /// Ground line and side walls in this object's local units, derived in init from fixed
        /// world coordinates divided by RootScale.
        /// </summary>
        public float GroundLine;
        public float WallL;
        public float WallR;
        private int chiroroId;
        public bool RunUpdate;
        /// <summary>
        /// True while onUpdateFrame walks eventList, so that addEventTarget sends new targets to
        /// nextPushEventList instead.
        /// </summary>
        private bool isUpdate;
        private bool allPopFlag;
        /// <summary>
        /// Frames of popping left; Update calls pop() once per frame while it is positive.
        /// </summary>
        public int popRunFrame;
        private float grvFrame;
        /// <summary>
        /// Set while a run is in progress; init returns false and SetProcessor refuses changes
        /// while it is set.
        /// </summary>
        private bool BarragePrevention;
        private float startTime;
        public UnityEngine.GameObject CallbackObject;
        /// <summary>
        /// Remaining pushes per chiroro clone, keyed by the clone's GameObject name.
        /// </summary>
        private Dictionary<string, int> chiroroHp;
        private System.Action processor;
        private bool checkRilinePanch;
        /// <summary>
        /// Bit mask: bit 0x01 is set when drops are ready and bit 0x10 when the punch hits; popping
        /// starts at 0x11.
        /// </summary>
        private int showStartCount;
        public bool panchSE;
        private List<UnityEngine.GameObject> eventList;
        private List<UnityEngine.GameObject> nextPushEventList;
        private List<UnityEngine.GameObject> rmEventList;
        /// <summary>
        /// World-to-local scale used to convert the fixed boundary coordinates in init.
        /// </summary>
        public float RootScale;
        private float rate;
        private float EmissionTime;
        /// <summary>
        /// Degrees-to-radians factor (pi / 180), passed to each drop through setMathData.
        /// </summary>
        private double toRadian;
        /// <summary>
        /// Base iTween ValueTo arguments that each timer copies before adding its own oncomplete
        /// and time; the onupdate target is the empty stopCountFunc.
        /// </summary>
        public Hashtable DefaultValueTable;
        public string CallbackFuncName;
        /// <summary>
        /// Either "normal" or "special"; picks voices, effects, the sweeper style and which end
        /// callback hides the background.
        /// </summary>
        private string panchAnimeType;
        private int chiroroMax;

        public HarvestAnime() {
            this.eventList = new List<UnityEngine.GameObject>();
            this.nextPushEventList = new List<UnityEngine.GameObject>();
            this.rmEventList = new List<UnityEngine.GameObject>();
            // 0.003521127 is roughly 1 / 284, so 284 local units make one world unit.
            this.RootScale = 0.003521127f;
            this.rate = 60f;
            // Emission window in milliseconds; PopStart turns it into frames at the 60-frame rate.
            this.EmissionTime = 800f;
            this.toRadian = 0.017453292519943295;
            this.DefaultValueTable = new Hashtable();
            this.CallbackFuncName = string.Empty;
            this.panchAnimeType = "normal";
            this.chiroroMax = 1;
        }

        /// <summary>
        /// Stores an action that makeDropItemObject calls once all copies are built and before the
        /// id lists are shuffled; it is ignored while a run is active.
        /// </summary>
        public void SetProcessor(System.Action action) {
            if (this.BarragePrevention) {
                Logger.LogWarning("Do not set processor during play");
                return;
            }
            this.processor = action;
        }

        public override void AfterInit() {
        }

        public bool init(List<HarvestItems> hlist, UnityEngine.GameObject cbObj, string cbFnc) {
            return this.init(hlist, cbObj, cbFnc, this.SweeperObject);
        }

        /// <summary>
        /// Starts a run and returns false if one is already running. The z offset and the
        /// ParentObject assignment happen before that check, so they also happen on a rejected
        /// call.
        /// </summary>
        public bool init(List<HarvestItems> hlist, UnityEngine.GameObject cbObj, string cbFnc, UnityEngine.GameObject destinationObj) {
            Vector3 localPosition = base.transform.localPosition;
            localPosition.z = -20f;
            base.transform.localPosition = localPosition;
            this.ParentObject = base.gameObject.transform.parent.gameObject;
            if (this.BarragePrevention) {
                return false;
            }
            this.BarragePrevention = true;
            // Gravity per frame: 98.1 / 60 = 1.635, handed to each drop in makeDrop.
            this.grvFrame = 98.1f * (1f / this.rate);
            if (cbObj != null) {
                this.CallbackObject = cbObj;
                this.CallbackFuncName = cbFnc;
            } else {
                this.CallbackObject = null;
                this.CallbackFuncName = string.Empty;
            }
            // The table is filled only on the first run, since adding the same keys again to a
            // Hashtable would throw.
            if (this.DefaultValueTable.Count < 1) {
                this.DefaultValueTable.Add("from", 0f);
                this.DefaultValueTable.Add("to", 1f);
                this.DefaultValueTable.Add("onupdate", "stopCountFunc");
                this.DefaultValueTable.Add("onupdatetarget", base.gameObject);
                this.DefaultValueTable.Add("oncompletetarget", base.gameObject);
            }
            this.copyPopEffect = null;
            this.copyPopRareEffect = null;
            this.copyWaitEffect = null;
            this.copyLoadWaitEffect = null;
            this.eventList = new List<UnityEngine.GameObject>();
            this.nextPushEventList = new List<UnityEngine.GameObject>();
            this.rmEventList = new List<UnityEngine.GameObject>();
            this.isUpdate = false;
            this.DestinationObj = destinationObj;
            // With this object at world (0, 0), GroundLine = -0.33 / 0.003521127 ≈ -93.7, WallL ≈
            // -147.7 and WallR ≈ 147.7.
            this.GroundLine = (-0.33f - base.transform.position.y) / this.RootScale;
            this.WallL = (-0.52f - base.transform.position.x) / this.RootScale;
            this.WallR = (0.52f - base.transform.position.x) / this.RootScale;
            this.makeItemNum_N = 0;
            this.makeItemNum_R = 0;
            this.showStartCount = 0;
            this.popRunFrame = 0;
            this.allPopFlag = false;
            this.startTime = 0f;
            base.gameObject.SetActive(true);
            // Places the sweeper just past the right wall and hides it; this needs WallR and
            // GroundLine, which are set above.
            this.setSwUnit();
            this.cloneLoadWaitEffect();
            // Both coroutines run side by side: one builds drops and the other grabs the
            // background.
            base.StartCoroutine(this.makeDropItemObject(hlist));
            base.StartCoroutine(this.chapu());
            return true;
        }

        /// <summary>
        /// Captures a screen-width strip centred on the parent's screen height and uses it as the
        /// background texture before the background tweens start. The strip height follows the
        /// aspect ratio of Bg's TweenScale target; for example, a 1080 px wide screen and a target
        /// of (2, 1) give a 540 px strip starting 270 px below the parent's screen y. It waits for
        /// the end of the frame because ReadPixels copies from the rendered frame.
        /// </summary>
        private IEnumerator chapu() {
            yield return new WaitForEndOfFrame();
            GameObject backs = base.gameObject.transform.FindChild("Bgs").gameObject;
            GameObject backImage = base.gameObject.transform.FindChild("Bgs/Bg").gameObject;
            GameObject backLine = base.gameObject.transform.FindChild("Bgs/BgLine").gameObject;
            Vector3 backImageFinalScale = backImage.GetComponent<TweenScale>().to;
            float aspectRatio = backImageFinalScale.y / backImageFinalScale.x;
            Vector3 posScreen = Camera.main.WorldToScreenPoint(this.ParentObject.transform.position);
            float py = posScreen.y;
            int cutWidth = Screen.width;
            int cutHeight = (int) (cutWidth * aspectRatio);
            Texture2D tex = new Texture2D(cutWidth, cutHeight, TextureFormat.RGB24, false);
            Rect rect = new Rect(0f, py - cutHeight * 0.5f, (float) cutWidth, (float) cutHeight);
            tex.ReadPixels(rect, 0, 0);
            tex.Apply();
            UITexture uiTexture = backImage.GetComponent<UITexture>();
            if (uiTexture == null) {
                uiTexture = backImage.AddComponent<UITexture>();
            }
            uiTexture.mainTexture = tex;
            backs.transform.localPosition = new Vector3(0f, 0f, 0f);
            Vector3 pos = backs.transform.position;
            pos.y = 0f;
            backs.transform.position = pos;
            base.gameObject.transform.FindChild("OverLay").localPosition = new Vector3(0f, 0f, 2f);
            pos = base.gameObject.transform.FindChild("OverLay").position;
            pos.y = 0f;
            base.gameObject.transform.FindChild("OverLay").position = pos;
            base.gameObject.transform.FindChild("OverLay").gameObject.SetActive(true);
            backImage.GetComponent<TweenScale>().enabled = true;
            backLine.GetComponent<TweenScale>().enabled = true;
            backLine.GetComponent<TweenAlpha>().enabled = true;
        }

        /// <summary>
        /// Loads the sprite images, then makes one hidden template per item and item.Num inactive
        /// copies of it. It yields one frame per item and per copy so the instantiation is spread
        /// over many frames. At the end it shuffles the id lists, fades the load effect and sets
        /// bit 0x01 through showStart.
        /// </summary>
        private IEnumerator makeDropItemObject(List<HarvestItems> hlist) {
            yield return null;
            yield return base.StartCoroutine(this.LoadDotImages());
            this.PunchingRiline.SetActive(true);
            this.harvestItemObjects = new List<GameObject>();
            this.popIdList = new List<int>();
            this.popRareIdList = new List<int>();
            this.DropLists = new List<Queue<GameObject>>();
            for (int i = 0; i < hlist.Count; i++) {
                yield return null;
                HarvestItems item = hlist[i];
                GameObject dup = base.GetInstantiate(this.OriginalDupItem);
                dup.name = "DupItem" + i;
                dup.transform.parent = base.transform;
                dup.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                // x = 10000 puts the template far off screen; only its copies are ever shown.
                dup.transform.localPosition = new Vector3(10000f, 0f, 0f);
                HarvestDupItem dupItem = dup.GetComponent<HarvestDupItem>();
                dupItem.loadImage(item.imgData, item.spName);
                this.harvestItemObjects.Add(dup);
                // An item with Num 3 at index 2 adds three entries of 2 to one id list, so its
                // share of the shuffled order matches its count.
                if (item.isRare) {
                    for (int num = 0; num < item.Num; num++) {
                        this.popRareIdList.Add(i);
                    }
                    this.makeItemNum_R += item.Num;
                } else {
                    for (int num = 0; num < item.Num; num++) {
                        this.popIdList.Add(i);
                    }
                    this.makeItemNum_N += item.Num;
                }
                Queue<GameObject> queue = new Queue<GameObject>();
                for (int num = 0; num < item.Num; num++) {
                    yield return null;
                    GameObject copy = base.GetInstantiate(dup);
                    copy.transform.parent = base.transform;
                    copy.SetActive(false);
                    queue.Enqueue(copy);
                }
                this.DropLists.Add(queue);
            }
            if (this.processor != null) {
                this.processor();
            }
            this.ShuffleList<int>(this.popIdList);
            this.ShuffleList<int>(this.popRareIdList);
            this.deleteLoadWaitEffect();
            this.showStart(1);
        }

        /// <summary>
        /// In-place Fisher–Yates shuffle: from the end, it swaps each slot with a slot picked by
        /// Next(num + 1). Lists with zero or one element are left as they are.
        /// </summary>
        private void ShuffleList<T>(List<T> list) {
            int num = list.Count;
            while (num > 1) {
                num--;
                int swapIndex = Singleton<G>.Instance.RND.Next(num + 1);
                T temp = list[swapIndex];
                list[swapIndex] = list[num];
                list[num] = temp;
            }
        }

        /// <summary>
        /// Destroys the templates, sends CallbackFuncName to CallbackObject when one was given, and
        /// clears BarragePrevention so init can run again.
        /// </summary>
        private void endAction() {
            int count = this.harvestItemObjects.Count;
            for (int i = 0; i < count; i++) {
                GameObject obj = this.harvestItemObjects[i];
                UnityEngine.Object.Destroy(obj);
            }
            this.harvestItemObjects = new List<GameObject>();
            if (this.CallbackObject != null) {
                this.CallbackObject.SendMessage(this.CallbackFuncName);
            }
            this.BarragePrevention = false;
        }

        /// <summary>
        /// Switches the punch sprite to the non-looping "attack" frames and sets checkRilinePanch,
        /// which Update polls for the hit frame. The animation type is picked here, before the
        /// voice and before any drop effect.
        /// </summary>
        public void moveFinish() {
            UISpriteAnimation component = this.PunchingRiline.transform.FindChild("dot/sprite").GetComponent<UISpriteAnimation>();
            component.namePrefix = "attack";
            component.loop = false;
            component.Reset();
            this.setPanchAnimeType();
            this.playPanchVoice();
            this.checkRilinePanch = true;
        }

        public void PanchFinish() {
            this.SweeperStart();
        }

        /// <summary>
        /// Starts the fade, move and rotate tweens on the punch sprite's "dot" child and hides its
        /// "ase" child; it runs after the last drops are out.
        /// </summary>
        public void runRilineEscapec() {
            Transform dot = this.PunchingRiline.transform.FindChild("dot");
            dot.GetComponent<TweenAlpha>().enabled = true;
            dot.GetComponent<TweenPosition>().enabled = true;
            dot.GetComponent<TweenRotation>().enabled = true;
            this.PunchingRiline.transform.FindChild("dot/ase").gameObject.SetActive(false);
            this.returnRilineVoice();
        }

        public void RilineEscapec() {
            UISpriteAnimation component = this.PunchingRiline.transform.FindChild("dot/sprite").GetComponent<UISpriteAnimation>();
            component.namePrefix = "move";
            component.Reset();
            SoundManager.Instance.PlaySE("SE070");
        }

        /// <summary>
        /// ORs the bit in and returns true whenever both bits are set. PopStart runs only on the
        /// call that first completes 0x11, so repeated 0x10 calls from Update do not restart
        /// popping.
        /// </summary>
        public bool showStart(int type) {
            int before = this.showStartCount;
            this.showStartCount |= type;
            if (this.showStartCount == 0x11) {
                if (before != 0x11) {
                    this.PopStart();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up the pop phase: 800 ms × 0.001 × 60 = 48 frames, so 12 normal drops give 0.25 per
        /// frame (one drop every fourth frame) and 100 give about 2.08 per frame.
        /// </summary>
        public void PopStart() {
            float frames = (this.EmissionTime * 0.001f) * this.rate;
            this.popRunFrame = (int) (frames + 0.5f);
            this.oneLoopNum = ((float) this.makeItemNum_N) / ((float) this.popRunFrame);
            this.Adjusted = 0f;
            this.countMax = 0f;
            this.resItemNum = this.makeItemNum_N;
            this.SweeperObject.SetActive(false);
        }

        /// <summary>
        /// Emits this frame's whole share of normal drops and carries the fractional remainder in
        /// countMax. The first call creates the pop effect, and later calls find it already there.
        /// The sound plays at most once per frame and only when at least one drop is emitted.
        /// </summary>
        private void pop() {
            this.clonePopEffect();
            this.RunUpdate = true;
            this.countMax += this.oneLoopNum + this.Adjusted;
            int num = (int) this.countMax;
            bool flag = false;
            if (num > 0) {
                for (int i = 0; i < num; i++) {
                    // Stops once every normal drop is out, even if countMax still holds a whole
                    // unit.
                    if (this.resItemNum <= 0) {
                        break;
                    }
                    this.makeDrop(false);
                    if (!flag) {
                        flag = true;
                        SoundManager.Instance.PlaySE("SE074");
                    }
                    this.resItemNum -= 1;
                }
                // Subtracts the whole part only; for example, 2.083 leaves 0.083 for the next
                // frame.
                this.countMax -= num;
            }
        }

        /// <summary>
        /// Emits every rare drop in one frame, counting resItemNum down from makeItemNum_R so
        /// makeDrop walks popRareIdList from the end. It then starts the sweeper's position tween
        /// and marks all drops as out.
        /// </summary>
        private void rarePop() {
            this.cloneRarePopEffect();
            this.resItemNum = this.makeItemNum_R;
            for (int i = 0; i < this.makeItemNum_R; i++) {
                this.makeDrop(true);
                this.resItemNum -= 1;
            }
            this.RunUpdate = true;
            this.SweeperObject.GetComponent<TweenPosition>().enabled = true;
            SoundManager.Instance.PlaySE("SE069");
            this.allPopFlag = true;
            this.runRilineEscapec();
        }

        /// <summary>
        /// Picks the HarvestItems index at resItemNum - 1 in the shuffled list, dequeues one
        /// prebuilt copy for it and starts that copy moving from this object's position down to
        /// GroundLine. Because callers count resItemNum down, each list slot is used once; an index
        /// outside the list falls back to slot 0.
        /// </summary>
        private void makeDrop(bool isRareItem) {
            int num = this.resItemNum - 1;
            GameObject obj;
            if (isRareItem) {
                if (num < 0 || num >= this.popRareIdList.Count) {
                    num = 0;
                }
                obj = this.DropLists[this.popRareIdList[num]].Dequeue();
            } else {
                if (num < 0 || num >= this.popIdList.Count) {
                    num = 0;
                }
                obj = this.DropLists[this.popIdList[num]].Dequeue();
            }
            obj.name = "drop" + this.eventList.Count;
            HarvestDupItem item = obj.GetComponent<HarvestDupItem>();
            item.setMathData(this.grvFrame, this.toRadian);
            item.init(base.gameObject, this.SweeperObject, this.DestinationObj, isRareItem);
            item.addEvent(base.transform.position, this.GroundLine);
        }

        /// <summary>
        /// Returns true at most once every 0.08 s of real time and records the time of each true
        /// result. The first call returns true once more than 0.08 s has passed since startup.
        /// </summary>
        public bool sePlaychecker() {
            float now = Time.realtimeSinceStartup;
            if (((this.startTime + 0.08f) - now) < 0f) {
                this.startTime = now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs each frame in a fixed order: polling of the punch animation, stepping of active
        /// drops, one pop() while frames remain, then the hand-off when the last pop frame has just
        /// run.
        /// </summary>
        public virtual void Update() {
            if (this.checkRilinePanch) {
                Transform sprite = this.PunchingRiline.transform.FindChild("dot/sprite");
                UISpriteAnimation component = sprite.GetComponent<UISpriteAnimation>();
                // The hit frame: it plays the hit sound once per animation pass and sets bit 0x10.
                // Since showStart keeps returning true, the colour and "ase" steps repeat on every
                // frame the sprite stays on this frame.
                if (sprite.GetComponent<UISprite>().spriteName == "attack11") {
                    if (!this.panchSE) {
                        SoundManager.Instance.PlaySE("SE018");
                        this.panchSE = true;
                    }
                    if (this.showStart(0x10)) {
                        this.changeRilineColor();
                        this.PunchingRiline.transform.FindChild("dot/ase").gameObject.SetActive(true);
                    }
                }
                // If the animation ends before drops are ready, the punch replays with its voice
                // until both bits are set.
                if (!component.isPlaying) {
                    if (this.showStartCount == 0x11) {
                        this.checkRilinePanch = false;
                    } else {
                        this.panchSE = false;
                        component.Reset();
                        this.playPanchVoice();
                    }
                }
            }
            if (this.RunUpdate && this.eventList.Count > 0) {
                this.onUpdateFrame();
            }
            bool flag = false;
            if (this.popRunFrame > 0) {
                this.pop();
                this.popRunFrame -= 1;
                flag = true;
            }
            // The flag makes this run only on the frame that brought popRunFrame to zero, not on
            // later idle frames.
            if (flag && this.popRunFrame == 0) {
                this.hidePopEffect();
                // With rare drops, rarePop runs later through the timers; without them the pop
                // phase ends here.
                if (this.makeItemNum_R > 0) {
                    this.waitRarePopShow();
                } else {
                    this.allPopFlag = true;
                    this.runRilineEscapec();
                }
            }
        }

        /// <summary>
        /// Empty onupdate target that the iTween timers need, since they are used only for their
        /// oncomplete calls.
        /// </summary>
        private void stopCountFunc(float val) {
        }

        /// <summary>
        /// A target added while eventList is being walked waits in nextPushEventList until the walk
        /// ends, so the list is not changed mid-loop.
        /// </summary>
        public void addEventTarget(UnityEngine.GameObject tgt) {
            if (this.isUpdate) {
                this.nextPushEventList.Add(tgt);
            } else {
                this.eventList.Add(tgt);
            }
        }

        /// <summary>
        /// Marks a target for removal on the next onUpdateFrame pass. Each removal also restarts
        /// the scale tween on the sweeper's "riline" child from scale one.
        /// </summary>
        public void removeEventTarget(UnityEngine.GameObject tgt) {
            this.rmEventList.Add(tgt);
            Transform riline = this.SweeperObject.transform.FindChild("riline");
            TweenScale scale = riline.GetComponent<TweenScale>();
            scale.enabled = false;
            riline.localScale = Vector3.one;
            scale.Reset();
            scale.enabled = true;
        }

        /// <summary>
        /// Steps every active target once. A target marked for removal gets endEvent instead of
        /// UpdateFrame and is left out of the rebuilt list. Targets added during the walk are
        /// appended afterwards, so they first update on the next frame.
        /// </summary>
        public void onUpdateFrame() {
            int num = this.eventList.Count;
            this.isUpdate = true;
            if (num > 0) {
                List<UnityEngine.GameObject> list = new List<UnityEngine.GameObject>();
                bool hasRemove = this.rmEventList.Count > 0;
                for (int i = 0; i < num; i++) {
                    GameObject obj = this.eventList[i];
                    int index = -1;
                    if (hasRemove) {
                        index = this.rmEventList.IndexOf(obj);
                    }
                    HarvestDupItem item = obj.GetComponent<HarvestDupItem>();
                    if (index < 0) {
                        item.UpdateFrame();
                        list.Add(obj);
                    } else {
                        item.endEvent();
                    }
                }
                // eventList is replaced only when there were removals; otherwise the same list is
                // kept.
                if (hasRemove) {
                    this.eventList = new List<UnityEngine.GameObject>();
                    this.rmEventList = new List<UnityEngine.GameObject>();
                    this.eventList = list;
                }
            }
            this.isUpdate = false;
            num = this.nextPushEventList.Count;
            if (num > 0) {
                this.eventList.AddRange(this.nextPushEventList);
                this.nextPushEventList = new List<UnityEngine.GameObject>();
            }
        }

        /// <summary>
        /// Places the sweeper 96 units past the right wall on the ground line and hides it until
        /// SweeperStart.
        /// </summary>
        private void setSwUnit() {
            Vector3 vector = this.SweeperObject.transform.localPosition;
            vector.x = this.WallR + 96f;
            vector.y = this.GroundLine;
            this.SweeperObject.transform.localPosition = vector;
            this.SweeperObject.SetActive(false);
        }

        /// <summary>
        /// Sends the sweeper from 96 units right of the right wall to 128 units left of the left
        /// wall, with endSweeper as the finish callback. It sets the start position again after
        /// setupSweepers because tween re-enabling could already have moved it.
        /// </summary>
        private void SweeperStart() {
            this.AdvancedSweeperVoice();
            Vector3 vector = this.SweeperObject.transform.localPosition;
            TweenPosition position = this.SweeperObject.GetComponent<TweenPosition>();
            vector.x = this.WallR + 96f;
            position.enabled = false;
            position.eventReceiver = base.gameObject;
            position.callWhenFinished = "endSweeper";
            position.Reset();
            position.from = vector;
            position.to = new Vector3(this.WallL - 128f, vector.y, 0f);
            position.enabled = true;
            this.SweeperObject.SetActive(true);
            this.setupSweepers();
            this.SweeperObject.transform.localPosition = vector;
        }

        /// <summary>
        /// Stops the repeating vacuum sound timer and, for the normal type only, starts the
        /// background's closing scale tween.
        /// </summary>
        private void endSweeper() {
            iTween tween = base.gameObject.GetComponent<iTween>();
            if (tween != null) {
                iTween.StopByName(base.gameObject, "twVacuumSe");
            }
            this.HideBackGrounds(this.isNormalPanchAnime);
        }

        /// <summary>
        /// For the special type only, it clones a random number of chiroro sprites to run behind
        /// the sweeper and starts a timer that calls endSweepers. Random.Range(3, 10) gives 3 to 9
        /// with rare drops and Range(1, 5) gives 1 to 4 without them. With 4 clones the timer is 4
        /// × 0.32 + 5.5 = 6.78 s.
        /// </summary>
        private void setupSweepers() {
            if (this.isNormalPanchAnime) {
                return;
            }
            this.chiroroId = 0;
            this.chiroroHp = new Dictionary<string, int>();
            Transform sweepers = base.transform.FindChild("Sweepers");
            TweenPosition position = this.SweeperObject.GetComponent<TweenPosition>();
            if (this.makeItemNum_R > 0) {
                this.chiroroMax = UnityEngine.Random.Range(3, 10);
            } else {
                this.chiroroMax = UnityEngine.Random.Range(1, 5);
            }
            float time = (this.chiroroMax * 0.32f) + 5.5f;
            bool hasChatsura = false;
            // Roughly one run in three, judged by the current millisecond, also sends the chatsura
            // sprite, timed to appear after all chiroros: max × 0.32 + 1 s.
            if ((DateTime.Now.Millisecond % 3) == 0) {
                Transform chatsura = sweepers.FindChild("chatsura");
                float wait = ((this.chiroroMax * 0x20) * 0.01f) + 1f;
                this.SweepersInit(chatsura, position, wait, false);
                hasChatsura = true;
            }
            GameObject original = sweepers.FindChild("chiroro").gameObject;
            for (int i = 0; i < this.chiroroMax; i++) {
                GameObject chiroro = base.GetInstantiate(original);
                chiroro.name = "chiroro" + i;
                chiroro.transform.parent = original.transform.parent;
                chiroro.transform.localScale = original.transform.localScale;
                chiroro.transform.localPosition = original.transform.localPosition;
                this.chiroroHp.Add(chiroro.name, 5);
                // Clones appear 0.32 s apart from 0.5 s; clone 3 appears at 1.46 s.
                float wait = ((i * 0x20) * 0.01f) + 0.5f;
                bool clunker = false;
                // With no chatsura and 8 or 9 clones, the second-to-last clone becomes the faster
                // late one. With 9 clones that is clone 7, shown at 2.74 + 2.2 = 4.94 s.
                if (!hasChatsura && this.chiroroMax > 7 && i == (this.chiroroMax - 2)) {
                    clunker = true;
                    chiroro.transform.FindChild("dot/Sprite").GetComponent<UISpriteAnimation>().framesPerSecond = 20;
                }
                this.SweepersInit(chiroro.transform, position, wait, clunker);
            }
            Hashtable hashtable = new Hashtable(this.DefaultValueTable);
            hashtable.Add("oncomplete", "endSweepers");
            hashtable.Add("time", time);
            this.setValueTo(hashtable);
        }

        /// <summary>
        /// Gives a sprite the sweeper tween's delay, path and duration, 2.5 s shorter for chatsura
        /// or the late clone so it catches up. It parks the sprite at the sweeper start 14 units
        /// higher, shows it after wTime through showChiroros, and routes its pushes to playPushSe.
        /// </summary>
        private void SweepersInit(Transform child, TweenPosition swtp, float wTime, bool clunker) {
            if (clunker) {
                wTime += 2.2f;
            }
            bool fast = child.name == "chatsura" || clunker;
            Vector3 vector = this.SweeperObject.transform.localPosition;
            TweenPosition position = child.GetComponent<TweenPosition>();
            vector.x = this.WallR + 96f;
            vector.y += 14f;
            position.enabled = false;
            position.delay = swtp.delay;
            position.duration = fast ? (swtp.duration - 2.5f) : swtp.duration;
            position.Reset();
            position.from = swtp.from;
            position.to = swtp.to;
            position.enabled = true;
            Hashtable hashtable = new Hashtable(this.DefaultValueTable);
            hashtable.Add("oncomplete", "showChiroros");
            hashtable.Add("oncompleteparams", child.gameObject);
            hashtable.Add("time", wTime);
            this.setValueTo(hashtable);
            child.localPosition = vector;
            this.SetButtonEvent(child.gameObject, "OnPush", base.gameObject, "playPushSe", false);
        }

        /// <summary>
        /// Each push on a tracked clone costs 1 of its 5 points; at zero its collider and movement
        /// stop and it fades out. Sprites missing from chiroroHp, such as chatsura, return without
        /// any effect.
        /// </summary>
        private void playPushSe(GameObject go) {
            int hp;
            if (!this.chiroroHp.TryGetValue(go.name, out hp)) {
                return;
            }
            hp -= 1;
            this.chiroroHp[go.name] = hp;
            if (hp > 0) {
                SoundManager.Instance.PlaySE("SE018");
            } else {
                SoundManager.Instance.PlaySE("SE130");
                go.GetComponent<BoxCollider>().enabled = false;
                go.GetComponent<TweenPosition>().enabled = false;
                go.GetComponent<TweenAlpha>().enabled = true;
            }
        }

        private void showChiroros(GameObject chiroro) {
            chiroro.SetActive(true);
        }

        /// <summary>
        /// Hides the clones by their generated names "chiroro0" onward, then closes the background
        /// for the special type only.
        /// </summary>
        private void endSweepers() {
            Transform sweepers = base.transform.FindChild("Sweepers");
            for (int i = 0; i < this.chiroroMax; i++) {
                Transform chiroro = sweepers.FindChild("chiroro" + i);
                chiroro.gameObject.SetActive(false);
            }
            this.HideBackGrounds(this.isSpecialPanchAnime);
        }

        private void showDoDoDo() {
            base.transform.FindChild("Sweepers/Sweeper/effect/TextA01_do").gameObject.SetActive(true);
            this.setNextTwVacuumSe();
        }

        /// <summary>
        /// Makes a 0.3 s timer named "twVacuumSe" that plays the vacuum sound on start and
        /// schedules itself on completion, so it repeats until endSweeper stops it by name.
        /// </summary>
        private void setNextTwVacuumSe() {
            iTween.ValueTo(base.gameObject, iTween.Hash(new object[] { "name", "twVacuumSe", "from", 0f, "to", 10, "time", 0.3f, "onstart", "playVacuumSe", "onstarttarget", base.gameObject, "onupdate", "stopCountFunc", "onupdatetarget", base.gameObject, "oncomplete", "setNextTwVacuumSe", "oncompletetarget", base.gameObject }));
        }

        private void playVacuumSe() {
            SoundManager.Instance.PlaySE("SE030");
        }

        /// <summary>
        /// Hides the sweeper, background and overlay, then deactivates this object. endAction runs
        /// only if every drop has been popped and none is still active in eventList.
        /// </summary>
        private void finish() {
            this.SweeperObject.SetActive(false);
            base.gameObject.transform.FindChild("Bgs/Bg").gameObject.SetActive(false);
            base.gameObject.transform.FindChild("Bgs/BgLine").gameObject.SetActive(false);
            base.gameObject.transform.FindChild("OverLay").gameObject.SetActive(false);
            if (this.allPopFlag && this.eventList.Count == 0) {
                this.endAction();
            }
            base.gameObject.SetActive(false);
        }

        public void setValueTo(Hashtable tbl) {
            iTween.ValueTo(base.gameObject, tbl);
        }

        /// <summary>
        /// Three timers from the same moment: the wait effect appears at 1 s, is destroyed at 1 +
        /// 1.5 = 2.5 s, and rarePop also fires at 2.5 s.
        /// </summary>
        public void waitRarePopShow() {
            float num = 1f;
            float effectTime = 1.5f;
            Hashtable hashtable = new Hashtable(this.DefaultValueTable);
            hashtable.Add("oncomplete", "cloneWaitEffect");
            hashtable.Add("time", num);
            this.setValueTo(hashtable);
            Hashtable hashtable2 = new Hashtable(this.DefaultValueTable);
            hashtable2.Add("oncomplete", "deleteWaitEffect");
            hashtable2.Add("delay", num);
            hashtable2.Add("time", effectTime);
            this.setValueTo(hashtable2);
            Hashtable hashtable3 = new Hashtable(this.DefaultValueTable);
            hashtable3.Add("oncomplete", "rarePop");
            hashtable3.Add("time", num + effectTime);
            this.setValueTo(hashtable3);
        }

        public void cloneWaitEffect() {
            this.copyWaitEffect = base.GetInstantiate(this.WaitRareEffect);
            this.copyWaitEffect.transform.parent = base.transform;
            this.copyWaitEffect.transform.localScale = Vector3.one;
            this.copyWaitEffect.transform.localPosition = new Vector3(0f, 50f, -100f);
            this.copyWaitEffect.SetActive(true);
            SoundManager.Instance.PlaySE("SE017");
        }

        public void deleteWaitEffect() {
            if (this.copyWaitEffect != null) {
                UnityEngine.Object.Destroy(this.copyWaitEffect);
                this.copyWaitEffect = null;
            }
        }

        public void cloneLoadWaitEffect() {
            this.copyLoadWaitEffect = base.GetInstantiate(this.LoadWaitEffect);
            this.copyLoadWaitEffect.transform.parent = base.transform;
            this.copyLoadWaitEffect.transform.localScale = new Vector3(200f, 200f, 200f);
            this.copyLoadWaitEffect.transform.localPosition = new Vector3(0f, 50f, -100f);
            this.copyLoadWaitEffect.SetActive(true);
            SoundManager.Instance.PlaySE("SE109");
        }

        /// <summary>
        /// Only enables the NcChangeAlpha fade; the clone stays under this object until it is
        /// destroyed from outside.
        /// </summary>
        public void deleteLoadWaitEffect() {
            if (this.copyLoadWaitEffect != null) {
                this.copyLoadWaitEffect.GetComponent<NcChangeAlpha>().enabled = true;
            }
        }

        /// <summary>
        /// Creates the pop effect once per run; the reference is cleared by deletePopEffect or by
        /// init. The child effect and sound depend on the animation type.
        /// </summary>
        public void clonePopEffect() {
            if (this.copyPopEffect == null) {
                this.copyPopEffect = base.GetInstantiate(this.PopEffect);
                this.copyPopEffect.transform.parent = base.transform;
                this.copyPopEffect.transform.localScale = new Vector3(200f, 200f, 200f);
                this.copyPopEffect.transform.localPosition = new Vector3(0f, 50f, -50f);
                this.copyPopEffect.SetActive(true);
                if (this.isNormalPanchAnime) {
                    this.copyPopEffect.transform.FindChild("SkillEffect_Thunder01").gameObject.SetActive(true);
                    SoundManager.Instance.PlaySE("SE036");
                } else {
                    this.copyPopEffect.transform.FindChild("SkillEffect_Fire02").gameObject.SetActive(true);
                    SoundManager.Instance.PlaySE("SE092");
                }
            }
        }

        /// <summary>
        /// Stops the alpha component on the pop effect and destroys the effect 0.35 s later through
        /// deletePopEffect.
        /// </summary>
        public void hidePopEffect() {
            if (this.copyPopEffect != null) {
                this.copyPopEffect.GetComponent<NcChangeAlpha>().enabled = false;
                Hashtable hashtable = new Hashtable(this.DefaultValueTable);
                hashtable.Add("oncomplete", "deletePopEffect");
                hashtable.Add("time", 0.35f);
                this.setValueTo(hashtable);
            }
        }

        public void deletePopEffect() {
            if (this.copyPopEffect != null) {
                UnityEngine.Object.Destroy(this.copyPopEffect);
                this.copyPopEffect = null;
            }
        }

        /// <summary>
        /// Each call makes a new clone and destroys it after 0.35 s; rarePop is its only caller
        /// here.
        /// </summary>
        public void cloneRarePopEffect() {
            this.copyPopRareEffect = base.GetInstantiate(this.PopRareEffect);
            this.copyPopRareEffect.transform.parent = base.transform;
            this.copyPopRareEffect.transform.localScale = new Vector3(200f, 200f, 200f);
            this.copyPopRareEffect.transform.localPosition = new Vector3(0f, 0f, -200f);
            this.copyPopRareEffect.SetActive(true);
            Hashtable hashtable = new Hashtable(this.DefaultValueTable);
            hashtable.Add("oncomplete", "deleteRarePopEffect");
            hashtable.Add("time", 0.35f);
            this.setValueTo(hashtable);
        }

        public void deleteRarePopEffect() {
            if (this.copyPopRareEffect != null) {
                UnityEngine.Object.Destroy(this.copyPopRareEffect);
                this.copyPopRareEffect = null;
            }
        }

        /// <summary>
        /// The type is "special" whenever there are rare drops, and otherwise about one time in
        /// three, judged by the current millisecond.
        /// </summary>
        private void setPanchAnimeType() {
            if (this.makeItemNum_R > 0 || (DateTime.Now.Millisecond % 3) == 0) {
                this.panchAnimeType = "special";
            } else {
                this.panchAnimeType = "normal";
            }
        }

        private bool isNormalPanchAnime {
            get {
                return this.panchAnimeType == "normal";
            }
        }

        private bool isSpecialPanchAnime {
            get {
                return this.panchAnimeType == "special";
            }
        }

        private void playPanchVoice() {
            if (this.isNormalPanchAnime) {
                SoundManager.Instance.PlayStoryVoice("83");
            } else {
                SoundManager.Instance.PlayStoryVoice("102");
            }
        }

        private void returnRilineVoice() {
            if (this.isNormalPanchAnime) {
                SoundManager.Instance.PlayStoryVoice("88");
            }
        }

        private void AdvancedSweeperVoice() {
            if (this.isSpecialPanchAnime) {
                SoundManager.Instance.PlayStoryVoice("239");
            }
        }

        private void changeRilineColor() {
            if (this.isSpecialPanchAnime) {
                Transform sprite = this.PunchingRiline.transform.FindChild("dot/sprite");
                sprite.GetComponent<TweenColor>().enabled = true;
            }
        }

        private void HideBackGrounds(bool flg) {
            if (flg) {
                base.gameObject.transform.FindChild("Bgs").GetComponent<TweenScale>().enabled = true;
                SoundManager.Instance.PlaySE("SE011");
            }
        }

        /// <summary>
        /// Loads the three sprite sheets one after another, since each step waits for the previous
        /// one. The punch sprite then runs at 10 frames per second and the chatsura sprite switches
        /// to its "move" frames when it has an animation component.
        /// </summary>
        private IEnumerator LoadDotImages() {
            GameObject rilineSpriteObject = this.PunchingRiline.transform.FindChild("dot").FindChild("sprite").gameObject;
            yield return base.StartCoroutine(this.RenderDotImage(rilineSpriteObject, CardStructure.Get("0099")));
            rilineSpriteObject.GetComponent<UISpriteAnimation>().framesPerSecond = 10;
            GameObject chatsuraSpriteObject = this.RunningChatsura.transform.FindChild("dot").FindChild("Sprite").gameObject;
            yield return base.StartCoroutine(this.RenderDotImage(chatsuraSpriteObject, CardStructure.Get("5039")));
            UISpriteAnimation spriteAnimation = chatsuraSpriteObject.GetComponent<UISpriteAnimation>();
            if (spriteAnimation != null) {
                spriteAnimation.namePrefix = "move";
            }
            GameObject chiroroSpriteObject = this.JumpingChiroro.transform.FindChild("dot").FindChild("Sprite").gameObject;
            yield return base.StartCoroutine(this.RenderDotImage(chiroroSpriteObject, CardStructure.Get("5021")));
        }

        /// <summary>
        /// Loads the material for a card's sprite sheet from its asset bundle. The callback applies
        /// the "wait" animation and moves and scales the sprite's parent by the card's MoveSetting.
        /// A missing card, bundle info or material leaves the sprite unchanged.
        /// </summary>
        private IEnumerator RenderDotImage(GameObject cardImage, CardStructure card) {
            if (card == null) {
                yield break;
            }
            AssetBundleInfoStructure abInfo = card.DotImagesAssetBundleInfo;
            if (abInfo == null) {
                yield break;
            }
            AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abInfo);
            abRequest.SetCallback(new Action<Material>((Material material) => {
                if (material == null) {
                    return;
                }
                this.SetUISpriteAnimation(cardImage, material, abInfo, card.MoveSetting.AttackWaitFrame, "wait");
                Vector3 localPosition = cardImage.transform.parent.localPosition;
                localPosition.x = (float) card.MoveSetting.CenterPositionX;
                localPosition.y = (float) card.MoveSetting.CenterPositionY;
                cardImage.transform.parent.localPosition = localPosition;
                cardImage.transform.parent.localScale = new Vector3((float) card.MoveSetting.UnitMagnification, (float) card.MoveSetting.UnitMagnification, 1f);
            }));
            yield return base.StartCoroutine(abRequest.Load(null, false, true));
        }

        /// <summary>
        /// One harvested entry: Num is how many drops it makes, and isRare puts them in the rare
        /// burst instead of the timed normal burst.
        /// </summary>
        public struct HarvestItems {
            public AssetBundleInfoStructure imgData;
            public string spName;
            public int Num;
            public bool isRare;
            public HarvestItems(AssetBundleInfoStructure img, string spname, int num, bool RareFlg) {
                this.imgData = img;
                this.spName = spname;
                this.Num = num;
                this.isRare = RareFlg;
            }
        }
    }
}
