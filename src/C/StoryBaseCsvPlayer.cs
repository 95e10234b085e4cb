/*
 * Plays scripted story scenes. A derived class supplies StartAnimation, and that coroutine calls
 * the short helpers here (M, Choice, Show, Scene, Hide, Animate, Emoticon, Flash and others) to
 * type text into the message window, to place body and face sprites in the Bg, Left, Center and
 * Right slots under UIRoot, and to run iTween and alpha-tween effects. Init must run before any
 * slot helper, because it fills AvailTypes, and Show, Scene, Hide and Animate check every type
 * against that list. Assets load in two chained phases, InitAtlas and then InitVoice, and the skip
 * button stays hidden until the global asset bundle request count drops to zero. Play and Stop
 * start and stop StartAnimation by name. GoNextScene and Skip tear the view down and change scene
 * to a name stored under "StoryNextScene".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Utility.Server;
using System.Linq;
using Models;
using Utility;
using C.Story;
using UnityEngine;


namespace C
{
    /// <summary>
    /// Holds the shared scene objects and the script-facing helpers. Most public
    /// Coroutine-returning helpers start the coroutine on this behaviour, so a script can yield on
    /// the result to wait for that step to finish.
    /// </summary>
    public abstract class StoryBaseCsvPlayer : drataLorBehaviour
    {
        /// <summary>
        /// Local y of the lowered message window. HideMessageWindow() moves the window here, and
        /// _MoveMessageWindow and EndMoveWindow compare the window's y against this value exactly
        /// to decide that the window is being hidden, so all three stay consistent only while they
        /// share this constant.
        /// </summary>
        public const float DOWN_WINDOW_POSITION_Y = -260f;
        /// <summary>
        /// AddTween compares its menu argument against these two keys: the skill key picks the
        /// scale-and-slide loop, and the item key picks the vertical bob.
        /// </summary>
        public const string FINGER_MENU_SKILL = "FingerMenuSkill";
        public const string FINGER_MENU_ITEM = "FingerMenuItem";

        public Models.User User;

        /// <summary>
        /// ChoiceMessage sets this to true once the popup is open, and either popup button sets it
        /// back to false. The waiting coroutine polls it every frame to know when to resume.
        /// </summary>
        public bool OnShowChoicePopup = false;     //条件分岐開始時のチェック用
        public bool NoNoTapShield = false;

        /// <summary>
        /// Defines whether or not to draw the message window.
        /// </summary>
        public bool NoMessageWin = false;
        /// <summary>
        /// When true, SkipBtnOff, SkipBtnOn and EndMoveWindow never touch the skip button or its
        /// NoSkip sibling.
        /// </summary>
        public bool NoSkipBtn = false;

        //　一個目
        public UIAtlas Atlas;
        //　二個目
        public UIAtlas Atlas2;
        //　三個目
        public UIAtlas Atlas3;
        public UIAtlas Atlas4;
        public UIAtlas Atlas5;
        /// <summary>
        /// リネ画像用に一個増やすことにした
        /// </summary>
        public UIAtlas Texture1;
        /// <summary>
        /// texture2Atlas creates this material at run time for the card texture, and OnDestroy
        /// destroys it. Each texture2Atlas call replaces the reference with a new material.
        /// </summary>
        public Material Texture1Material;

        /// <summary>
        /// Parent of the slot objects. Each slot type name is a direct child, with "Inner/Image"
        /// and "Inner/Face" beneath it.
        /// </summary>
        public GameObject UIRoot;
        public GameObject UIParts;
        public GameObject MessageWindow;
        public GameObject MessageWindowMoveParts;
        public GameObject SkipBtn;
        public GameObject StoryPopupArea;
        public abstract IEnumerator StartAnimation();


        /// <summary>
        /// Result of the last Choice: true when the first (OK) button was pressed and false for the
        /// second. It starts true, so a script that reads it before any choice sees the first
        /// option.
        /// </summary>
        public bool ChoiceFlg = true;
        /// <summary>
        /// Init wires the takeover confirm popup only when this is false and the user has not
        /// finished the tutorial.
        /// </summary>
        public bool NoConfirmBtn = true;
        /// <summary>
        /// Backing value for DefaultOffset. Assign through the property so that the message window
        /// parts move too.
        /// </summary>
        private Vector2 _DefaultOffset = new Vector2(0, 0);

        public GameObject MiniRineMessageWindow;
        public GameObject EmoticonPrefab;
        public GameObject SpriteAnimationPrefab;
        public GameObject Overlay;
        public GameObject FlashObj;
        public GameObject Confirm;
        public GameObject ConfirmBtn;
        public GameObject InfoText;
        public GameObject EfBattleScenePrefab;

        /// <summary>
        /// Fixed local positions and scales for the face sprite over the three known base bodies.
        /// appearFaceImage passes them to changeActiveGo as the base position and size when a face
        /// is given.
        /// </summary>
        static public Vector3 RineFacePosition = new Vector3(-25f, 102f, 0);
        static public Vector3 AsmFacePosition = new Vector3(-25f, 120f, 0);
        static public Vector3 MagiFacePosition = new Vector3(15f, 140f, 0);
        static public Vector2 RineFaceSize = new Vector2(70f, 63f);
        static public Vector2 AsmFaceSize = new Vector2(60f, 50f);
        static public Vector2 MagiFaceSize = new Vector2(30f, 30f);
        static public Vector3 FINGER_DEFAULT_SCALE = new Vector3(56f, 61.5f, 1f);

        private MessageWindowObject _mwo;
        /// <summary>
        /// Looks up the MessageWindowObject on MessageWindow on first use and reuses it afterwards.
        /// MessageWindow must therefore be assigned before any message helper or ResetAnimation
        /// runs.
        /// </summary>
        private MessageWindowObject mwo
        {
            get
            {
                if (this._mwo == null)
                {
                    this._mwo = this.MessageWindow.GetComponent<MessageWindowObject>();
                }
                return this._mwo;
            }
        }

        /// <summary>
        /// Slot names accepted by Show, Scene, Hide and Animate, set by Init. Names not in the list
        /// are ignored by those helpers; before Init the list is null, so they must not be called
        /// earlier.
        /// </summary>
        public List<string> AvailTypes { get; set; }
        public List<string> FrontAvailTypes { get; set; }

        public string Nickname { get { return Singleton<Utility.G>.Instance.User.St.Nickname; } }

        /// <summary>
        /// Parses an "rrggbb" hex string into 0..1 channels and sets the message text color with
        /// alpha 1. For example, "ff8000" gives 255, 128 and 0, which become 1.0, about 0.502 and
        /// 0. A string shorter than six characters makes Substring throw, and non-hex digits make
        /// Convert throw.
        /// </summary>
        public void Color(string colorBase = "ffffff")
        {
            float r = Convert.ToInt32(colorBase.Substring(0, 2), 16);
            float g = Convert.ToInt32(colorBase.Substring(2, 2), 16);
            float b = Convert.ToInt32(colorBase.Substring(4, 2), 16);
            r = r > 0f ? r / 255 : 0f;
            g = g > 0f ? g / 255 : 0f;
            b = b > 0f ? b / 255 : 0f;

            Color colortmp = new Color(r, g, b, 1.0f);
            this.mwo.ChangeTextColor(colortmp);
        }

        /// <summary>
        /// Default form: the name and message text are cleared once the line finishes.
        /// </summary>
        public virtual IEnumerator ShowMessage(StoryCharacter chara, string text, int size, float interval)
        {
            return this.ShowMessage(chara, text, size, interval, false);
        }

        /// <summary>
        /// Runs one line of text. It initialises the window with the speaker, text, font size and
        /// per-character interval, starts the typing, then yields each frame until the window
        /// reports OnMessageAnimation false, so the coroutine ends only when the window says the
        /// line is done. Afterwards it clears both labels unless noRemoveText is set, and always
        /// hides StoryIcon.
        /// </summary>
        public virtual IEnumerator ShowMessage(StoryCharacter chara, string text, int size, float interval, bool noRemoveText)
        {
            this.mwo.Init(chara, text, size, interval);
            this.mwo.StartAnimation();
            while (this.mwo.OnMessageAnimation)
            {
                yield return null;
            }
            if (!noRemoveText) { this.RemoveText(); }
            this.mwo.StoryIcon.SetActive(false);
        }

        /// <summary>
        /// Clears only the two labels; color and window position are left as they are.
        /// </summary>
        public void RemoveText()
        {
            this.mwo.NameLabel.text = string.Empty;
            this.mwo.MessageLabel.text = string.Empty;
        }

        /// <summary>
        /// Like M, but the text stays on screen after the line ends, for example so that a choice
        /// popup can appear under it. A null character passes no speaker to the window.
        /// </summary>
        public Coroutine MNoRemoveText(string text, int size = 15, float interval = 0.025f)
        {
            return this.MNoRemoveText(null, text, size, interval);
        }

        public Coroutine MNoRemoveText(StoryCharacter chara, string text, int size = 15, float interval = 0.025f)
        {
            return StartCoroutine(this.ShowMessage(chara, text, size, interval, true));
        }

        /// <summary>
        /// Script shorthand for one line with size 15 and 0.025 s per character. Yielding the
        /// returned Coroutine inside StartAnimation waits for the whole line.
        /// </summary>
        public Coroutine M(string text, int size = 15, float interval = 0.025f)
        {
            return this.M(null, text, size, interval);
        }

        public Coroutine M(StoryCharacter chara, string text, int size = 15, float interval = 0.025f)
        {
            return StartCoroutine(ShowMessage(chara, text, size, interval));
        }

        /// <summary>
        /// Shows a two-button popup and waits until one is pressed. The first button sets ChoiceFlg
        /// true and reports index 0 to the window; the second sets it false and reports index 1.
        /// Both clear OnShowChoicePopup, which ends the wait loop.
        /// </summary>
        public IEnumerator ChoiceMessage(string OK, string NG)
        {
            List<string> ChoiceList = new List<string>();
            ChoiceList.Add(OK);
            ChoiceList.Add(NG);
            var mwo = this.MessageWindow.GetComponent<MessageWindowObject>();
            StoryPopupArea.GetComponent<StoryPopupArea>().Show2(OK, () => { ChoiceFlg = true; OnShowChoicePopup = false; mwo.selectChoice(ChoiceList, 0); }, NG, () => { ChoiceFlg = false; OnShowChoicePopup = false; mwo.selectChoice(ChoiceList, 1); });
            // Raised after Show2 so the loop below has something to wait on. The button callbacks
            // are what lower it again.
            OnShowChoicePopup = true;
            while (OnShowChoicePopup)
            {
                yield return null;
            }
        }

        public Coroutine Choice(string OK, string NG)
        {
            return StartCoroutine(ChoiceMessage(OK, NG));
        }

        /// <summary>
        /// Saved in global storage, and GoNextScene reads it back. Without a call here, the scene
        /// falls back to "NewQuestBattle".
        /// </summary>
        public void SetNextScene(string sceneName)
        {
            Singleton<Utility.G>.Instance.Storage.Set("StoryNextScene", sceneName);
        }

        /// <summary>
        /// Reads the stored scene name and uses "NewQuestBattle" when it is null or empty. It then
        /// stops story voice and sound effects, stops StartAnimation, hides the info text and the
        /// NoSkip marker, hides the three character slots and ends the message animation, and
        /// finally starts ChangeScene with "default" and returns that coroutine.
        /// </summary>
        public virtual Coroutine GoNextScene()
        {
            StopAutoPlay();
            string sceneName = (string)Singleton<Utility.G>.Instance.Storage.Get("StoryNextScene");
            if (sceneName == null || sceneName == string.Empty) { sceneName = "NewQuestBattle"; }

            Logger.Log("sceneName: " + sceneName);
            SoundManager.Instance.ForceStopStoryVoice();
            SoundManager.Instance.StopSE();
            this.Stop();
            this.ResetViewStatus();
            this.ResetAnimation();
            return StartCoroutine(ChangeScene(sceneName, "default"));
        }

        /// <summary>
        /// Same teardown as GoNextScene, but without stopping sounds or leaving the scene.
        /// </summary>
        public void SkipNoChangeSceneReset()
        {
            this.Stop();
            this.ResetViewStatus();
            this.ResetAnimation();
        }

        /// <summary>
        /// Hides only the character slots; the Bg slot keeps its image.
        /// </summary>
        public void ResetAnimation()
        {
            this.Hide("Center");
            this.Hide("Left");
            this.Hide("Right");
            this.mwo.EndAnimation();
            this.mwo.OffNoAutoPlayText();
        }

        /// <summary>
        /// NoSkip is looked up as a sibling of SkipBtn under the same parent, and its absence is
        /// tolerated.
        /// </summary>
        public void ResetViewStatus()
        {
            this.InfoText.SetActive(false);
            Transform NoSkip = this.SkipBtn.transform.parent.transform.FindChild("NoSkip");
            if (NoSkip != null)
            {
                NoSkip.gameObject.SetActive(false);
            }
        }

        public StoryCharacter Character(string name, string color = "ffffff")
        {
            return new StoryCharacter { name = name, color = color };
        }

        /// <summary>
        /// SkipBtnOff and SkipBtnOn swap the skip button with its NoSkip sibling, which shows in
        /// the button's place while skipping is unavailable.
        /// </summary>
        public void SkipBtnOff()
        {
            if (!NoSkipBtn)
            {
                SkipBtn.SetActive(false);
                Transform NoSkip = SkipBtn.transform.parent.transform.FindChild("NoSkip");
                if (NoSkip != null)
                {
                    NoSkip.gameObject.SetActive(true);
                }
            }
        }

        public void SkipBtnOn()
        {
            if (!NoSkipBtn)
            {
                SkipBtn.SetActive(true);
                Transform NoSkip = SkipBtn.transform.parent.transform.FindChild("NoSkip");
                if (NoSkip != null)
                {
                    NoSkip.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Keeps the skip button hidden until every pending asset bundle request has finished.
        /// </summary>
        public IEnumerator WaitSkipBtnDraw()
        {
            this.SkipBtnOff();
            while (Singleton<G>.Instance.AbRequestCount > 0)
            {
                yield return null;
            }
            this.SkipBtnOn();
        }

        /// <summary>
        /// Voice ids that InitVoice preloads in order; null and empty entries are skipped.
        /// </summary>
        protected List<string> VoiceIds { get; set; }

        /// <summary>
        /// 新仕様用
        /// </summary>
        protected List<string> AtlasList { get; set; }

        /// <summary>
        /// Hides the skip button, loads each named atlas one after another, waits for all bundle
        /// requests, closes the tips display, then starts InitVoice without waiting for it. The
        /// button reappears only at the end of InitVoice, so it stays hidden across both phases.
        /// </summary>
        public IEnumerator InitAtlas()
        {
            SkipBtnOff();

            if (AtlasList != null)
            {
                for (int i = 0; i < AtlasList.Count; i++)
                {
                    if (string.IsNullOrEmpty(AtlasList[i])) { continue; }
                    yield return StartCoroutine(_InitAtlas(i, AtlasList[i]));
                }
            }
            while (Singleton<G>.Instance.AbRequestCount > 0)
            {
                yield return null;
            }
            BlackOut.Instance.CloseTips();
            StartCoroutine(InitVoice());
        }

        /// <summary>
        /// For each voice id it resolves the voice record and then its asset bundle info, and skips
        /// the id if either is missing. Loads run one at a time, each awaited until EndLoading, and
        /// a null result starts Load again from the callback. It then waits for all requests, ends
        /// the loading screen and shows the skip button.
        /// </summary>
        public IEnumerator InitVoice()
        {
            if (VoiceIds != null)
            {
                for (int i = 0; i < VoiceIds.Count; i++)
                {
                    if (string.IsNullOrEmpty(VoiceIds[i])) { continue; }
                    StoryVoiceStructure st = StoryVoiceStructure.Get(VoiceIds[i]);
                    if (st == null) { continue; }

                    AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get(st.StoryVoiceInfoKey);
                    if (abInfo == null) { continue; }

                    AssetBundleRequestManager<AudioClip> abRequest = new AssetBundleRequestManager<AudioClip>(abInfo);
                    abRequest.SetCallback((result) =>
                    {
                        if (result == null)
                        {
                            StartCoroutine(abRequest.Load(null, true, false));
                        }
                    });
                    StartCoroutine(abRequest.Load(null, true, false));
                    while (!abRequest.EndLoading)
                    {
                        yield return null;
                    }
                }
            }
            while (Singleton<G>.Instance.AbRequestCount > 0)
            {
                yield return null;
            }
            BlackOut.Instance.EndNowLoading();
            this.SkipBtnOn();
        }

        /// <summary>
        /// Loads the prefab from Resources at "BundleAssets/Sprites/{name}/_{name}", so a name
        /// "abc" gives "BundleAssets/Sprites/abc/_abc". It takes the prefab's UIAtlas and stores it
        /// in Atlas, Atlas2 and so on for index 0 to 4; for other indexes nothing is stored.
        /// </summary>
        public IEnumerator _InitAtlas(int index, string spriteName)
        {
            UIAtlas[] atlas = gameObject.GetComponents<UIAtlas>();
            string path = "BundleAssets/Sprites/";
            path += (spriteName + "/_" + spriteName);

            GameObject atlasPrefab = (GameObject)Resources.Load(path, typeof(GameObject));
            if (index == 0)
            {
                atlas[index] = atlasPrefab.GetComponent<UIAtlas>();
            }

            if (index == 1)
            {
                atlas[index] = atlasPrefab.GetComponent<UIAtlas>();
            }
            if (index == 2)
            {
                atlas[index] = atlasPrefab.GetComponent<UIAtlas>();
            }
            if (index == 3)
            {
                atlas[index] = atlasPrefab.GetComponent<UIAtlas>();
            }
            if (index == 4)
            {
                atlas[index] = atlasPrefab.GetComponent<UIAtlas>();
            }
            
            if (index == 0) { this.Atlas = atlas[index]; }
            if (index == 1) { this.Atlas2 = atlas[index]; }
            if (index == 2) { this.Atlas3 = atlas[index]; }
            if (index == 3) { this.Atlas4 = atlas[index]; }
            if (index == 4) { this.Atlas5 = atlas[index]; }

            yield return null;
        }

        /// <summary>
        /// Uses a 1-based index: 1 returns Atlas, 5 returns Atlas5, and 0, 6 or anything else
        /// returns null.
        /// </summary>
        public UIAtlas GetAtlas(int index)
        {
            index--;
            if (index == 0) { return this.Atlas; }
            if (index == 1) { return this.Atlas2; }
            if (index == 2) { return this.Atlas3; }
            if (index == 3) { return this.Atlas4; }
            if (index == 4) { return this.Atlas5; }
            return null;
        }

        /// <summary>
        /// Also 1-based: it subtracts 1 before loading, so InitAtlas(2, "abc") fills Atlas2, which
        /// GetAtlas(2) then returns.
        /// </summary>
        public Coroutine InitAtlas(int index, string spriteName)
        {
            return StartCoroutine(_InitAtlas(index - 1, spriteName));
        }

        /// <summary>
        /// Loads the card's 480x480 image from its asset bundle, restarting the load whenever the
        /// callback gets null, and polls the cache every frame until the texture is there. Only
        /// index 1 turns it into Texture1; other indexes load the texture but keep no reference
        /// here.
        /// </summary>
        public IEnumerator _InitCardTexture(int index, UserCardStructure ucard)
        {
            var abInfo = ucard.Card.Image480x480AbInfo;
            AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
            abRequest.SetCallback((result) =>
            {
                if (result == null)
                {
                    StartCoroutine(abRequest.Load(null, true, false));
                }
            });
            StartCoroutine(abRequest.Load(null, true, false));

            while (abRequest.GetFromCache() == null)
            {
                yield return null;
            }

            if (index == 1) { this.Texture1 = this.texture2Atlas(abRequest.GetFromCache(), abInfo, index); }
            yield return null;
        }

        public Coroutine InitCardTexture(int index, UserCardStructure ucard)
        {
            return StartCoroutine(_InitCardTexture(index, ucard));
        }

        /// <summary>
        /// Wraps one texture into an atlas component added to this object: a new material with the
        /// global transparent shader, and a single sprite named "texture" whose outer and inner
        /// rects both cover 480x480. Image(size, atlas) asks for that same sprite name.
        /// </summary>
        private UIAtlas texture2Atlas(Texture2D texture, AssetBundleInfoStructure abInfo, int index)
        {
            this.Texture1Material = new Material(Singleton<Utility.G>.Instance.transparentShader);
            //新規のマテリアルを仮に作る
            this.Texture1Material.mainTexture = texture;
            UIAtlas Tatlas = this.gameObject.AddComponent<UIAtlas>();
            Tatlas.spriteMaterial = this.Texture1Material;
            List<UIAtlas.Sprite> SpriteList = new List<UIAtlas.Sprite>();
            UIAtlas.Sprite Tsprite = new UIAtlas.Sprite();
            Tsprite.name = "texture";
            Tsprite.outer = new Rect(0, 0, 480, 480);
            Tsprite.inner = new Rect(0, 0, 480, 480);
            SpriteList.Add(Tsprite);
            Tatlas.spriteList = SpriteList;
            return Tatlas;
        }

        public StoryImage Image(Vector2 size, UIAtlas atlas)
        {
            return Image("texture", size, atlas);
        }

        public StoryImage Image(string spriteName, Vector2 size, UIAtlas atlas)
        {
            return new StoryImage { spriteName = spriteName, size = size, atlas = atlas };
        }

        /// <summary>
        /// クリアの表示
        /// </summary>
        /// <param name="sprite"></param>
        /// <returns></returns>
        public UISprite DrawClear(UISprite sprite)
        {
            sprite.color = new Color(1, 1, 1, 1);
            return sprite;
        }
        /// <summary>
        /// グレーの表示
        /// </summary>
        /// <param name="sprite"></param>
        /// <returns></returns>
        public UISprite DrawGray(UISprite sprite)
        {
            // Multiplies the sprite's colors by 0.3 at full opacity. Show and Scene apply it to
            // both body and face when grayFlag is set.
            sprite.color = new Color(0.3f, 0.3f, 0.3f, 1);
            return sprite;
        }

        /// <summary>
        /// Finds "{type}/Inner/Image" under UIRoot; for example, "Left" gives "Left/Inner/Image".
        /// An unknown type makes the .gameObject access fail.
        /// </summary>
        public GameObject GetPositionImageGameObject(string type)
        {
            return UIRoot.transform.FindChild(type + "/Inner/Image").gameObject;
        }

        public GameObject GetPositionFaceGameObject(string type)
        {
            return UIRoot.transform.FindChild(type + "/Inner/Face").gameObject;
        }

        /// <summary>
        /// TakeFront and PutRear change only the local z, to -1 and 0 respectively, keeping x and
        /// y. Show uses TakeFront, and Scene and Hide use PutRear.
        /// </summary>
        public void TakeFront(GameObject go)
        {
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, -1f);
        }

        public void PutRear(GameObject go)
        {
            go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, 0f);
        }

        /// <summary>
        /// Setting the offset moves MessageWindowMoveParts to (x, y, 0), and the value becomes the
        /// default shift for Bg, Show, Scene and Hide. For example, setting (0, 30) raises the
        /// window parts by 30 and shifts slot images shown later by 30 as well.
        /// </summary>
        public Vector2 DefaultOffset
        {
            get
            {
                return _DefaultOffset;
            }

            set
            {
                Vector3 origin = Vector3.zero;
                MessageWindowMoveParts.transform.localPosition =
                    new Vector3(origin.x + value.x,
                    origin.y + value.y,
                    origin.z
                    );
                _DefaultOffset = value;
            }
        }

        /// <summary>
        /// A null spriteName keeps whatever sprite the widget already shows; only the atlas is
        /// replaced.
        /// </summary>
        private void setStoryImage(GameObject go, StoryImage image)
        {
            var componentSprite = go.GetComponent<UISprite>();
            componentSprite.atlas = image.atlas;
            if (image.spriteName != null) componentSprite.spriteName = image.spriteName;
        }

        /// <summary>
        /// Uses the object's current position and scale as the base, so showing or hiding shifts it
        /// relative to where it already is.
        /// </summary>
        private void changeActiveGo(GameObject go, Vector2 offset, bool active, bool toMain)
        {
            changeActiveGo(go, offset, active, toMain, go.transform.localPosition, new Vector2(go.transform.localScale.x, go.transform.localScale.y), false);
        }

        /// <summary>
        /// Returns early when the object is already in the requested state, except for faces, which
        /// are always repositioned. Showing with toMain places the object at (offset.x, offset.y,
        /// base z); other shows add the offset to the base, and hiding subtracts it. Example: a
        /// slot image at (-75, 0, 0) with offset (0, 30) shows at (-75, 30, 0), and a later hide
        /// with the same offset returns it to (-75, 0, 0). Scale is always set to size.
        /// </summary>
        private void changeActiveGo(GameObject go, Vector2 offset, bool active, bool toMain, Vector3 basePosition, Vector2 size, bool face)
        {
            if (go.activeSelf == active && !face) { return; }
            Vector3 pos;
            if (active)
            {
                //見せる時
                if (toMain)
                {
                    pos = CalcVector3(new Vector3(0f, 0f, basePosition.z), offset);
                }
                else
                {
                    pos = CalcVector3(basePosition, offset);
                }
            }
            else
            {
                //消す時
                pos = CalcMinusVector3(basePosition, offset);
            }
            go.transform.localPosition = pos;
            go.transform.localScale = new Vector3(size.x, size.y, 1f);
            go.SetActive(active);
        }


        //Vector3を足し算する関数
        public Vector3 CalcVector3(Vector3 v1, Vector2 v2)
        {
            return new Vector3(v1.x + v2.x, v1.y + v2.y, v1.z);
        }

        //Vector3を足し算する関数
        public Vector3 CalcVector3(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
        }

        //Vector3を引き算する関数
        public Vector3 CalcMinusVector3(Vector3 v1, Vector2 v2)
        {
            return new Vector3(v1.x - v2.x, v1.y - v2.y, v1.z);
        }

        //Vector3を引き算する関数
        public Vector3 CalcMinusVector3(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
        }



        /// <summary>
        /// The background goes through Scene, so it keeps its slot position and stays at rear
        /// depth, with no face.
        /// </summary>
        public void Bg(StoryImage image)
        {
            Scene("Bg", image, null, DefaultOffset, false);
        }

        /// <summary>
        /// Order matters: sprite and tint first, then scale from image.size, then activation with
        /// the offset, depth, and an alpha reset. The returned sprite name lets appearFaceImage
        /// pick a default face.
        /// </summary>
        private string appearBodyImage(string type, StoryImage image, Vector2 offset, bool grayFlag, bool setCenter, bool isFront)
        {
            var go = this.GetPositionImageGameObject(type);
            var componentSprite = go.GetComponent<UISprite>();
            this.setStoryImage(go, image);

            if (grayFlag)
            {
                DrawGray(componentSprite);
            }
            else
            {
                DrawClear(componentSprite);
            }

            go.transform.localScale = new Vector3(image.size.x, image.size.y, 1f);
            this.changeActiveGo(go, offset, true, setCenter);

            if (isFront)
            {
                TakeFront(go);
            }
            else
            {
                PutRear(go);
            }

            resetAlpha(go);

            return componentSprite.spriteName;
        }

        /// <summary>
        /// An explicit face wins. Otherwise a default face sprite is chosen from the body sprite
        /// name, for example body "rine_base" gives face "normal" from the body's atlas; body names
        /// not listed leave the face sprite unchanged.
        /// </summary>
        private void appearFaceImage(string type, StoryImage image, StoryImage face, string bodySpriteName, Vector2 offset, bool grayFlag, bool setCenter, bool isFront)
        {
            var go = GetPositionFaceGameObject(type);

            UISprite componentSprite = go.GetComponent<UISprite>();
            if (face != null)//表情が指定されている場合
            {
                componentSprite.atlas = face.atlas;
                componentSprite.spriteName = face.spriteName;
            }
            else if (bodySpriteName == "rine_base")
            {
                componentSprite.atlas = image.atlas;
                componentSprite.spriteName = "normal";
            }
            else if (bodySpriteName == "asm_base")
            {
                componentSprite.atlas = image.atlas;
                componentSprite.spriteName = "asmo_normal";
            }
            else if (bodySpriteName == "magi_base")
            {
                componentSprite.atlas = image.atlas;
                componentSprite.spriteName = "magi_normal";
            }
            else if (bodySpriteName == "riline_grayout")
            {
                componentSprite.atlas = image.atlas;
                componentSprite.spriteName = "normal_grayout";
            }
            else if (bodySpriteName == "asmo_grayout")
            {
                componentSprite.atlas = image.atlas;
                componentSprite.spriteName = "asmo_normal_grayout";
            }
            else if (bodySpriteName == "magi_grayout")
            {
                componentSprite.atlas = image.atlas;
                componentSprite.spriteName = "magi_normal_grayout";
            }

            if (grayFlag)
            {
                DrawGray(componentSprite);
            }
            else
            {
                DrawClear(componentSprite);
            }

            // Without an explicit face, the face object is hidden even if a default face sprite
            // was just assigned. With a face, the known bodies get fixed positions and sizes, and
            // any other body only activates the face if it is hidden.
            if (face == null)
            {
                this.changeActiveGo(go, offset, false, false);
            }
            else if (face != null)
            {
                if (bodySpriteName == "rine_base")
                {
                    this.changeActiveGo(go, offset, true, false, RineFacePosition, RineFaceSize, true);
                }
                else if (bodySpriteName == "asmo_base")
                {
                    this.changeActiveGo(go, offset, true, false, AsmFacePosition, AsmFaceSize, true);
                }
                else if (bodySpriteName == "magi_base")
                {
                    this.changeActiveGo(go, offset, true, false, MagiFacePosition, MagiFaceSize, true);
                }
                else if (!go.activeSelf)
                {
                    this.changeActiveGo(go, offset, true, false);
                }
            }

            if (isFront)
            {
                TakeFront(go);
            }
            else
            {
                PutRear(go);
            }

            resetAlpha(go);
        }

        /// <summary>
        /// Unknown slot types are ignored silently. The body goes first because the face step needs
        /// the body's sprite name.
        /// </summary>
        private void appearPositionGameObject(string type, StoryImage image, StoryImage face, Vector2 offset, bool grayFlag, bool setCenter, bool isFront)
        {
            if (!AvailTypes.Contains(type)) { return; }
            var bodySpriteName = this.appearBodyImage(type, image, offset, grayFlag, setCenter, isFront);
            this.appearFaceImage(type, image, face, bodySpriteName, offset, grayFlag, setCenter, isFront);
        }

        /// <summary>
        /// Show centers the slot image on the offset (toMain) and brings it to the front. Scene
        /// keeps the slot's own position and puts it at the rear.
        /// </summary>
        public void Show(string type, StoryImage image, StoryImage face = null, bool grayFlag = false)
        {
            Show(type, image, face, DefaultOffset, grayFlag);
        }

        public void Show(string type, StoryImage image, StoryImage face, Vector2 offset, bool grayFlag)
        {
            appearPositionGameObject(type, image, face, offset, grayFlag, true, true);
        }

        public void Scene(string type, StoryImage image, StoryImage face = null, bool grayFlag = false)
        {
            Scene(type, image, face, this.DefaultOffset, grayFlag);
        }

        public void Scene(string type, StoryImage image, StoryImage face, Vector2 offset, bool grayFlag)
        {
            appearPositionGameObject(type, image, face, offset, grayFlag, false, false);
        }

        /// <summary>
        /// Resets the slot root's x to its fixed column, which is -75 for Left, 0 for Center and 75
        /// for Right, and 0 for any other accepted type such as Bg. It then hides the image and
        /// face, subtracting DefaultOffset, and sets both to rear depth.
        /// </summary>
        public void Hide(string type)
        {
            if (!this.AvailTypes.Contains(type)) { return; }
            var pos = this.UIRoot.transform.FindChild(type).gameObject;
            var imgGo = this.GetPositionImageGameObject(type);
            var faceGo = this.GetPositionFaceGameObject(type);
            float xPosition = 0f;
            if (type == "Left") { xPosition = -75f; }
            if (type == "Center") { xPosition = 0f; }
            if (type == "Right") { xPosition = 75f; }
            pos.transform.localPosition = new Vector3(xPosition, pos.transform.localPosition.y, pos.transform.localPosition.z);

            var offset = this.DefaultOffset;
            this.changeActiveGo(imgGo, offset, false, false);
            this.changeActiveGo(faceGo, offset, false, false);
            PutRear(imgGo);
            PutRear(faceGo);
        }

        /// <summary>
        /// Shakes UIRoot in local space. The position captured before the shake is passed through
        /// iTween's oncomplete to shakeResetPosition, which puts UIRoot back exactly where it was.
        /// </summary>
        public virtual void Shake(float x = 5f, float y = 5f, float time = 0.6f)
        {
            GameObject TargetObject = this.UIRoot;

            Vector3 baseLocalPos = TargetObject.transform.localPosition;
            iTween.ShakePosition(this.UIRoot,
                iTween.Hash("amount", new Vector3(x, y, 0),
                "islocal", true,
                "time", time,
                "oncomplete", "shakeResetPosition",
                "oncompletetarget", this.gameObject,
                "oncompleteparams", baseLocalPos
                    ));
        }

        private void shakeResetPosition(Vector3 beforeLocalPosition)
        {
            this.UIRoot.transform.localPosition = beforeLocalPosition;
        }

        /// <summary>
        /// Moves the slot root to local y = height (an absolute target, not relative) over speed
        /// seconds, and then JumpMoveCallBack moves it to -height. With height 10, y goes to 10 and
        /// then to -10. The dictionary keys must match those read by the callback.
        /// </summary>
        public void Jump(string type, float height = 10f, float speed = 0.1f)
        {
            var go = this.UIRoot.transform.FindChild(type).gameObject;
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("GameObject", go);
            data.Add("Height", height);
            data.Add("Speed", speed);
            iTween.MoveTo(go,
                iTween.Hash(
                "y", height,
                "easeType", iTween.EaseType.linear,
                "islocal", true,
                "time", speed,
                "oncompletetarget", this.gameObject,
                "oncomplete", "JumpMoveCallBack",
                "oncompleteparams", data));
        }

        public void JumpMoveCallBack(Dictionary<string, object> data)
        {
            iTween.MoveTo((GameObject)data["GameObject"],
                iTween.Hash(
                "y", -((float)data["Height"]),
                "easeType", iTween.EaseType.linear,
                "islocal", true,
                "time", (float)data["Speed"]));
        }

        /// <summary>
        /// Activates the BlackOut cover, pushes it to z -1000 so it sits in front, fades its alpha
        /// to 1 and waits for the fade time.
        /// </summary>
        public IEnumerator FadeOut(float time)
        {
            BlackOut.Instance.gameObject.SetActive(true);
            BlackOut.Instance.gameObject.transform.localPosition = new Vector3(BlackOut.Instance.gameObject.transform.localPosition.x, BlackOut.Instance.gameObject.transform.localPosition.y, -1000f);
            iTween.FadeTo(BlackOut.Instance.gameObject, iTween.Hash("alpha", 1, "time", time));
            yield return new WaitForSeconds(time);
        }

        /// <summary>
        /// Fades the cover back to alpha 0, waits, and then moves it to z 1000.
        /// </summary>
        public IEnumerator FadeIn(float time)
        {
            if (BlackOut.Instance.gameObject.activeInHierarchy != true)
            {
                yield return null;
            }

            iTween.FadeTo(BlackOut.Instance.gameObject, iTween.Hash("alpha", 0, "time", time));
            yield return new WaitForSeconds(time);

            //白い板を明示的にオブジェクトから出す
            BlackOut.Instance.gameObject.transform.localPosition = new Vector3(BlackOut.Instance.gameObject.transform.localPosition.x, BlackOut.Instance.gameObject.transform.localPosition.y, 1000f);
        }

        /// <summary>
        /// Spawns the battle effect under UIParts at 480x480; nothing here removes it.
        /// </summary>
        public void BattleTransition()
        {
            GameObject go = GetInstantiate(this.EfBattleScenePrefab);
            go.transform.parent = this.UIParts.transform;
            go.transform.localScale = new Vector3(480f, 480f, 1f);
        }

        /// <summary>
        /// Returns null for an unknown slot type or transition name; a script yielding that null
        /// just waits one frame. Otherwise the transition runs on the slot root object.
        /// </summary>
        public Coroutine Animate(string type, string transition, float time = 0.6f)
        {
            if (!this.AvailTypes.Contains(type)) { return null; }

            var transitionObj = GetTransitionByType(transition);
            if (transitionObj == null) { return null; }

            var target = this.UIRoot.transform.FindChild(type).gameObject;

            return StartCoroutine(transitionObj.Process(target, time));
        }

        /// <summary>
        /// Case-sensitive exact names; any other string returns null, which Animate treats as a
        /// no-op.
        /// </summary>
        public StoryTransition GetTransitionByType(string transition)
        {
            if (transition == "moveinleft") { return new MoveInLeftTransition(); }
            if (transition == "moveinright") { return new MoveInRightTransition(); }
            if (transition == "fadein") { return new FadeInTransition(); }
            if (transition == "fadeout") { return new FadeOutTransition(); }
            if (transition == "moveoutleft") { return new MoveOutLeftTransition(); }
            if (transition == "moveoutright") { return new MoveOutRightTransition(); }
            if (transition == "moveleft") { return new MoveLeftTransition(); }
            if (transition == "movecenter") { return new MoveCenterTransition(); }
            if (transition == "moveright") { return new MoveRightTransition(); }
            if (transition == "shake") { return new CardShakeTransition(); }
            return null;
        }

        /// <summary>
        /// Places the info box at z -300 and writes the text into its "Label" child. Does nothing
        /// when InfoText is unassigned.
        /// </summary>
        public void ShowInfoText(string text, float x, float y)
        {
            if (InfoText == null) { return; }
            InfoText.transform.localPosition = new Vector3(x, y, -300f);
            UpdateText(InfoText.transform.FindChild("Label").gameObject, text);
            InfoText.SetActive(true);
        }

        public void OffInfoText()
        {
            if (InfoText == null) { return; }
            InfoText.SetActive(false);
        }

        /// <summary>
        /// Blinks alpha between 1 and 0.3 back and forth, each leg taking time seconds, and reuses
        /// an existing TweenAlpha rather than adding another.
        /// </summary>
        public void AddFadeInOut(GameObject obj, float time)
        {
            TweenAlpha tweenAlpha = obj.GetComponent<TweenAlpha>();
            if (tweenAlpha == null)
            {
                tweenAlpha = obj.AddComponent<TweenAlpha>();
            }
            tweenAlpha.style = UITweener.Style.PingPong;
            tweenAlpha.duration = time;
            tweenAlpha.from = 1f;
            tweenAlpha.to = 0.3f;
            tweenAlpha.enabled = true;
        }

        /// <summary>
        /// Forces alpha back to 1, overriding a blink from AddFadeInOut. Both show paths call it,
        /// so a re-shown sprite does not keep blinking.
        /// </summary>
        private void resetAlpha(GameObject obj)
        {
            TweenAlpha tweenAlpha = obj.GetComponent<TweenAlpha>();
            if (tweenAlpha == null)
            {
                TweenAlpha.Begin(obj, 0f, 1f);
            }
            else
            {
                tweenAlpha.style = UITweener.Style.Once;
                tweenAlpha.duration = 0f;
                tweenAlpha.from = 1f;
                tweenAlpha.to = 1f;
            }
        }

        /// <summary>
        /// Looks up the card by key and returns quietly when the card or its first voice is
        /// missing, even if another number is asked for. Numbers 1 to 4 pick that voice; any other
        /// number uses voice 1. The clip loads asynchronously and is not awaited; on success it
        /// stops sound effects and plays the voice.
        /// </summary>
        public void Voice(string key, int num)
        {
            CardStructure st = CardStructure.Get(key);
            if (st == null || st.Voice1AbInfo == null) { return; }

            AssetBundleInfoStructure abInfo = null;

            switch (num)
            {
                case 1:
                    abInfo = st.Voice1AbInfo; break;
                case 2:
                    abInfo = st.Voice2AbInfo; break;
                case 3:
                    abInfo = st.Voice3AbInfo; break;
                case 4:
                    abInfo = st.Voice4AbInfo; break;
                default:
                    abInfo = st.Voice1AbInfo; break;
            }
            AssetBundleRequestManager<AudioClip> abRequest = new AssetBundleRequestManager<AudioClip>(abInfo);
            abRequest.SetCallback((audio) =>
            {
                if (audio == null) { return; }
                SoundManager.Instance.StopSE();
                SoundManager.Instance.PlayVoice(audio);
            });
            StartCoroutine(abRequest.Load(null, false, true));
        }

        //画面点滅
        public Coroutine Flash(float startTime, float endTime)
        {
            return StartCoroutine(DoFlash(startTime, endTime));
        }

        /// <summary>
        /// Snaps alpha to 0, fades to 1 over startTime, waits that long, then starts a fade to 0
        /// over endTime. The coroutine ends as the fade-out begins, not when it finishes, and
        /// FlashObj stays active.
        /// </summary>
        public IEnumerator DoFlash(float startTime, float endTime)
        {
            this.FlashObj.SetActive(true);
            TweenAlpha.Begin(FlashObj, 0f, 0f);
            TweenAlpha.Begin(FlashObj, startTime, 1f);
            yield return new WaitForSeconds(startTime);
            TweenAlpha.Begin(FlashObj, endTime, 0f);
        }
        //画面点滅


        public void StopAutoPlay()
        {
            return;
        }

        /// <summary>
        /// ShowMessageWindow() raises the window to y 0, and HideMessageWindow() lowers it to
        /// DOWN_WINDOW_POSITION_Y; the float overloads move it to any y.
        /// </summary>
        public Coroutine ShowMessageWindow(float y)
        {
            this.StopAutoPlay();
            return StartCoroutine(_MoveMessageWindow(y));
        }

        public Coroutine ShowMessageWindow()
        {
            this.StopAutoPlay();
            return ShowMessageWindow(0f);
        }

        public Coroutine HideMessageWindow(float y)
        {
            this.StopAutoPlay();
            return StartCoroutine(_MoveMessageWindow(y));
        }

        public Coroutine HideMessageWindow()
        {
            this.StopAutoPlay();
            return this.HideMessageWindow(DOWN_WINDOW_POSITION_Y);
        }

        /// <summary>
        /// The caller supplies the full iTween arguments. The back log is hidden at once, whatever
        /// position is targeted.
        /// </summary>
        public void HideMessageWindow(Hashtable args)
        {
            iTween.MoveTo(MessageWindow, args);
            var mwo = MessageWindow.GetComponent<MessageWindowObject>();
            mwo.BackLogParts.SetActive(false);
        }

        /// <summary>
        /// Ends at once when the window is already at y (an exact float comparison). Otherwise it
        /// moves over 0.5 s, with EndMoveWindow as the completion message, and waits 0.6 s so the
        /// caller resumes after the move. When lowering, the back log is hidden immediately.
        /// </summary>
        private IEnumerator _MoveMessageWindow(float y)
        {
            if (MessageWindow.transform.localPosition.y == y)
            {
                yield break;
            }

            iTween.MoveTo(MessageWindow,
                    iTween.Hash("y", y,
                    "time", 0.5f,
                    "islocal", true,
                    "oncomplete", "EndMoveWindow",
                    "oncompletetarget", this.gameObject
                    ));
            if (y == DOWN_WINDOW_POSITION_Y)
            {
                MessageWindowObject mwo = MessageWindow.GetComponent<MessageWindowObject>();
                mwo.BackLogParts.SetActive(false);
            }
            yield return new WaitForSeconds(0.6f);
        }

        public void hideBackLog()
        {
            MessageWindowObject mwo = MessageWindow.GetComponent<MessageWindowObject>();
            mwo.BackLogParts.SetActive(false);
        }

        /// <summary>
        /// Called when the window move completes. At the lowered position it fades Overlay out over
        /// 0.3 s, hides the skip button and overlay, restores the overlay to 60% alpha for next
        /// time and removes its TweenAlpha. Otherwise it fades the overlay from 0 to 0.6, shows the
        /// skip button unless NoSkipBtn, and shows the back log. Without an Overlay it only waits
        /// 0.3 s before handling the skip button.
        /// </summary>
        public IEnumerator EndMoveWindow()
        {
            if (this.MessageWindow.transform.localPosition.y == DOWN_WINDOW_POSITION_Y)
            {
                if (Overlay != null)
                {
                    TweenAlpha.Begin(Overlay, 0.3f, 0f);
                    yield return new WaitForSeconds(0.3f);
                    SkipBtn.SetActive(false);
                    Overlay.SetActive(false);
                    Overlay.GetComponent<UISprite>().color = new Color(1, 1, 1, 0.6f);
                    TweenAlpha tTween = Overlay.GetComponent<TweenAlpha>();
                    Destroy(tTween);
                }
                else
                {
                    yield return new WaitForSeconds(0.3f);
                    SkipBtn.SetActive(false);
                }
            }
            else
            {
                if (Overlay != null)
                {
                    Overlay.GetComponent<UISprite>().color = new Color(1, 1, 1, 0f);
                    Overlay.SetActive(true);
                    TweenAlpha.Begin(Overlay, 0.3f, 0.6f);
                    yield return new WaitForSeconds(0.3f);
                    TweenAlpha tTween = Overlay.GetComponent<TweenAlpha>();
                    Destroy(tTween);
                    if (!this.NoSkipBtn && this.SkipBtn.activeSelf == false)
                    {
                        SkipBtn.SetActive(true);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(0.3f);
                    if (!this.NoSkipBtn && this.SkipBtn.activeSelf == false)
                    {
                        SkipBtn.SetActive(true);
                    }
                }
                MessageWindowObject mwo = MessageWindow.GetComponent<MessageWindowObject>();
                mwo.BackLogParts.SetActive(true);
            }
        }

        /// <summary>
        /// Always clears earlier tween components first, so an unknown menu key leaves the object
        /// still.
        /// </summary>
        public virtual void AddTween(GameObject obj, string menu)
        {
            this.resetTween(obj);

            if (menu == FINGER_MENU_SKILL)
            {
                this.fingerSkillScale(obj);
            }
            else if (menu == FINGER_MENU_ITEM)
            {
                this.fingerItemMove(obj);
            }
        }

        /// <summary>
        /// Removes iTween, TweenScale, TweenPosition and UIButtonScale, so an earlier loop cannot
        /// fight the new one.
        /// </summary>
        private void resetTween(GameObject obj)
        {
            if (obj.GetComponent<iTween>() != null)
            {
                Destroy(obj.GetComponent<iTween>());
            }
            if (obj.GetComponent<TweenScale>() != null)
            {
                Destroy(obj.GetComponent<TweenScale>());
            }
            if (obj.GetComponent<TweenPosition>() != null)
            {
                Destroy(obj.GetComponent<TweenPosition>());
            }
            if (obj.GetComponent<UIButtonScale>() != null)
            {
                Destroy(obj.GetComponent<UIButtonScale>());
            }
        }

        /// <summary>
        /// fingerSkillScale and fingerSkillLeft call each other through iTween's oncomplete,
        /// forming a loop with no end condition here. It snaps to 1.5 times
        /// StoryBase.FINGER_DEFAULT_SCALE and 40 to the left, shrinks back over 0.8 s, then slides
        /// 40 right over 0.8 s, and repeats.
        /// </summary>
        private void fingerSkillScale(GameObject obj)
        {
            var baseLocalPos = obj.transform.localPosition;
            TweenScale.Begin(obj, 0f, StoryBase.FINGER_DEFAULT_SCALE * 1.5f);
            TweenPosition.Begin(obj, 0f, new Vector3(baseLocalPos.x - 40f, baseLocalPos.y, baseLocalPos.z));
            iTween.ScaleTo(obj, iTween.Hash(
                "x", StoryBase.FINGER_DEFAULT_SCALE.x,
                "y", StoryBase.FINGER_DEFAULT_SCALE.y,
                "z", StoryBase.FINGER_DEFAULT_SCALE.z,
                "islocal", true,
                "time", 0.8f,
                "easetype", iTween.EaseType.easeOutQuint,
                "oncompletetarget", this.gameObject,
                "oncomplete", "fingerSkillLeft",
                "oncompleteparams", obj
                ));
        }

        private void fingerSkillLeft(GameObject obj)
        {
            var baseLocalPos = obj.transform.localPosition;
            iTween.MoveTo(obj, iTween.Hash(
                "x", baseLocalPos.x + 40f,
                "islocal", true,
                "time", 0.8f,
                "oncompletetarget", this.gameObject,
                "oncomplete", "fingerSkillScale",
                "oncompleteparams", obj
                ));
        }

        /// <summary>
        /// Stops any blink and restores alpha 1, then bobs the object 20 units up and back in a
        /// ping-pong loop of 0.4 s per leg.
        /// </summary>
        private void fingerItemMove(GameObject obj)
        {
            if (obj.GetComponent<TweenAlpha>() != null)
            {
                obj.GetComponent<TweenAlpha>().StopAllCoroutines();
                TweenAlpha.Begin(obj, 0f, 1f);
            }
            var baseLocalPos = obj.transform.localPosition;
            iTween.MoveTo(obj, iTween.Hash(
                "y", baseLocalPos.y + 20f,
                "islocal", true,
                "time", 0.4f,
                "easetype", iTween.EaseType.linear,
                "looptype", iTween.LoopType.pingPong
                ));
        }

        /// <summary>
        /// Sets the slot names and user. It wires the skip button's OnClick to Skip on this object
        /// only when no UIButtonMessage exists yet, and otherwise re-enables the existing one,
        /// which Skip disables.
        /// </summary>
        public virtual void Init()
        {
            AvailTypes = new List<string>() { "Bg", "Left", "Center", "Right" };
            FrontAvailTypes = new List<string>() { "Left", "Center", "Right" };
            User = Singleton<Utility.G>.Instance.User;

            if (SkipBtn != null)
            {
                if (SkipBtn.GetComponent<UIButtonMessage>() == null)
                {
                    SetButtonEvent(SkipBtn, "OnClick", gameObject, "Skip", false);
                }
                else
                {
                    SkipBtn.GetComponent<UIButtonMessage>().enabled = true;
                }
            }

            // Both input fields get the default keyboard. The takeover and close buttons are wired
            // only if found, and ConfirmBtn is shown and wired when assigned.
            if (!NoConfirmBtn && !Singleton<G>.Instance.User.St.EndTutorial)
            {
                UIInput inputTakeover = Confirm.transform.FindChild("Popup/Content/InputTakeoverArea").gameObject.GetComponent<UIInput>();
                UIInput inputPassword = Confirm.transform.FindChild("Popup/Content/InputPasswordArea").gameObject.GetComponent<UIInput>();
                inputTakeover.type = UIInput.KeyboardType.Default;
                inputPassword.type = UIInput.KeyboardType.Default;

                Transform takeoverBtn = this.Confirm.transform.FindChild("Popup/Content/BtnTakeover");
                Transform closeBtn = this.Confirm.transform.FindChild("Popup/Content/BtnClose");
                if (takeoverBtn != null && takeoverBtn.gameObject != null)
                {
                    SetButtonEvent(takeoverBtn.gameObject, "OnClick", this.gameObject, "TakeoverBtnClick", true);
                }
                if (closeBtn != null && closeBtn.gameObject != null)
                {
                    SetButtonEvent(closeBtn.gameObject, "OnClick", this.gameObject, "OnClickClosePopupBtn", true);
                }

                if (this.ConfirmBtn != null)
                {
                    this.ConfirmBtn.SetActive(true);
                    SetButtonEvent(this.ConfirmBtn, "OnClick", gameObject, "OnClickConfirmBtn", true);
                }
            }
        }

        /// <summary>
        /// The scene change is delayed 0.3 seconds, which lets the sound effect play. The button's
        /// message is disabled before that delay, so later taps cannot call GoNextScene again.
        /// </summary>
        public virtual void Skip(GameObject go)
        {
            SoundManager.Instance.PlaySE("SE010");
            if (SkipBtn.GetComponent<UIButtonMessage>() != null)
            {
                SkipBtn.GetComponent<UIButtonMessage>().enabled = false;
            }
            // The NoSkip placeholder is shown just before the scene change starts.
            StartCoroutine(SetTimeout(() =>
            {
                Transform NoSkip = SkipBtn.transform.parent.transform.FindChild("NoSkip");
                if (NoSkip != null)
                {
                    NoSkip.gameObject.SetActive(true);
                }
                this.GoNextScene();
            }, 0.3f));
        }

        /// <summary>
        /// Creates the mini window from its prefab on first access, activates it and parents it
        /// under UIParts, then reuses it.
        /// </summary>
        public GameObject MiniRineDiv
        {
            get
            {
                if (this._mrmw == null)
                {
                    this._mrmw = GetInstantiate(this.MiniRineMessageWindow);
                    if (!this._mrmw.activeSelf)
                    {
                        this._mrmw.SetActive(true);
                    }
                    this._mrmw.transform.parent = this.UIParts.transform;
                }
                return this._mrmw;
            }
        }

        private GameObject _mrmw;
        private MiniRineMessageWindowObject _mrmwo;
        /// <summary>
        /// Caches the window component and re-parents it under UIParts on every access.
        /// </summary>
        public MiniRineMessageWindowObject MiniRineScript
        {
            get
            {
                if (this._mrmwo == null)
                {
                    this._mrmwo = this.MiniRineDiv.GetComponent<MiniRineMessageWindowObject>();
                }
                this._mrmwo.transform.parent = this.UIParts.transform;
                return this._mrmwo;
            }
        }

        public Coroutine AppearMiniRineMessageWindow()
        {
            return this.AppearMiniRineMessageWindow(1f);
        }

        public Coroutine AppearMiniRineMessageWindow(float size)
        {
            return StartCoroutine(appearMiniRineMessageWindow(size));
        }

        /// <summary>
        /// Resets the window's scale to 1 and shrinks it only when size is below 1, then waits for
        /// MoveToCenter to finish.
        /// </summary>
        private IEnumerator appearMiniRineMessageWindow(float size)
        {
            this.MiniRineDiv.transform.parent = this.UIParts.transform;
            this.MiniRineDiv.transform.localScale = new Vector3(1f, 1f, 1f);
            if (size < 1f)
            {
                this.MiniRineScript.ChangeRineSize(size);
            }
            yield return StartCoroutine(this.MiniRineScript.MoveToCenter());
        }

        /// <summary>
        /// After Unity destroys these, their references compare equal to null, so the lazy getters
        /// create a fresh window on the next access.
        /// </summary>
        public void DestroyMiniRineMessageWindow()
        {
            Destroy(this.MiniRineDiv);
            Destroy(this.MiniRineScript);
        }

        /// <summary>
        /// Same flow as ShowMessage, but on the mini window, which has no speaker name.
        /// </summary>
        public IEnumerator ShowMessageMiniRine(string text, int size, float interval, bool noRemoveText)
        {
            this.MiniRineScript.Init(text, size, interval);
            this.MiniRineScript.StartAnimation();
            while (this.MiniRineScript.OnMessageAnimation)
            {
                yield return null;
            }
            if (!noRemoveText)
            {
                this.MiniRineScript.MessageLabel.text = string.Empty;
            }
            this.MiniRineScript.StoryIcon.SetActive(false);
        }

        public Coroutine MMiniRine(string text, int size = 15, float interval = 0.025f)
        {
            return StartCoroutine(this.ShowMessageMiniRine(text, size, interval, false));
        }

        /// <summary>
        /// One shared emoticon instance, so showing a new emoticon hides and reconfigures the
        /// previous one.
        /// </summary>
        private GameObject _emoticon;
        public Coroutine Emoticon(string type, Vector3 position)
        {
            return Emoticon(type, position, 0, "normal", 0, 1);
        }

        public Coroutine Emoticon(string type, Vector3 position, float rotate)
        {
            return Emoticon(type, position, rotate, "normal", 0, 1);
        }

        public Coroutine Emoticon(string type, Vector3 position, float rotate, string animationType, float time)
        {
            return StartCoroutine(_Emoticon(type, position, rotate, animationType, time, 1));
        }

        public Coroutine Emoticon(string type, Vector3 position, float rotate, string animationType, float time, float size)
        {
            return StartCoroutine(_Emoticon(type, position, rotate, animationType, time, size));
        }

        /// <summary>
        /// Scale comes from the sprite's outer rect times 0.75 times size; a 64x48 sprite at size 1
        /// becomes 48x36. An unknown sprite name destroys the instance and stops, and the next call
        /// creates it again. "fadein" fades from alpha 0 over time and waits for it.
        /// </summary>
        private IEnumerator _Emoticon(string type, Vector3 position, float rotate, string animationType, float time, float size)
        {
            if (_emoticon == null)
            {
                _emoticon = GetInstantiate(EmoticonPrefab);
            }

            if (_emoticon.activeSelf)
            {
                _emoticon.SetActive(false);
            }

            UISprite sprite = _emoticon.GetComponent<UISprite>();
            var image = sprite.atlas.GetSprite(type);
            if (image == null)
            {
                Destroy(_emoticon);
                yield break;
            }
            sprite.spriteName = type;
            _emoticon.transform.parent = UIParts.transform;
            _emoticon.transform.localScale = new Vector3(image.outer.width * 0.75f * size, image.outer.height * 0.75f * size, 1f);
            _emoticon.transform.localPosition = position;
            _emoticon.transform.rotation = Quaternion.Euler(0f, 0f, rotate);

            if (animationType == "fadein")
            {
                _emoticon.SetActive(true);
                iTween.FadeFrom(_emoticon, iTween.Hash("alpha", 0, "time", time));
                yield return new WaitForSeconds(time);
            }
            else
            {
                _emoticon.SetActive(true);
            }
        }

        public Coroutine CloseEmoticon()
        {
            return CloseEmoticon("normal", 0);
        }

        public Coroutine CloseEmoticon(string animationType, float time)
        {
            return StartCoroutine(_CloseEmoticon(animationType, time));
        }

        /// <summary>
        /// Whatever the animation type, the emoticon ends inactive, ready for the next Emoticon
        /// call.
        /// </summary>
        private IEnumerator _CloseEmoticon(string animationType, float time)
        {
            if (animationType == "fadeout")
            {
                iTween.FadeTo(_emoticon, iTween.Hash("alpha", 1, "time", time));
                yield return new WaitForSeconds(time);
            }
            _emoticon.SetActive(false);
        }


        /// <summary>
        /// Shared sprite-animation instance, created on first use and destroyed when its frames or
        /// animator are missing.
        /// </summary>
        private GameObject _spriteAnimation;

        public Coroutine SpriteAnimation(string spritePrefix, int framerate, bool loop)
        {
            return SpriteAnimation(spritePrefix, framerate, loop, new Vector3(0, 0, -111f));
        }

        public Coroutine SpriteAnimation(string spritePrefix, int framerate, bool loop, Vector3 position)
        {
            return StartCoroutine(_SpriteAnimation(spritePrefix, framerate, loop, position));
        }

        /// <summary>
        /// Frames are named prefix plus a number, and the prefix + "01" sprite must exist; its size
        /// times 0.75 sets the scale. The default position is z -111. A non-looping run waits while
        /// the animation plays and then hides it; a looping run keeps going until
        /// CloseSpriteAnimation is called.
        /// </summary>
        private IEnumerator _SpriteAnimation(string spritePrefix, int framerate, bool loop, Vector3 position)
        {
            if (_spriteAnimation == null)
            {
                _spriteAnimation = GetInstantiate(SpriteAnimationPrefab);
            }

            UISprite sprite = _spriteAnimation.GetComponent<UISprite>();
            var image = sprite.atlas.GetSprite(spritePrefix + "01");
            if (image == null)
            {
                Destroy(_spriteAnimation);
                yield break;
            }

            UISpriteAnimation spAnime = _spriteAnimation.GetComponent<UISpriteAnimation>();
            if (spAnime == null)
            {
                Destroy(_spriteAnimation);
                yield break;
            }

            if (_spriteAnimation.activeSelf)
            {
                _spriteAnimation.SetActive(false);
            }

            spAnime.loop = loop;
            spAnime.namePrefix = spritePrefix;
            spAnime.framesPerSecond = framerate;
            _spriteAnimation.transform.parent = UIParts.transform;
            _spriteAnimation.transform.localPosition = position;
            _spriteAnimation.transform.localScale = new Vector3(image.outer.width * 0.75f, image.outer.height * 0.75f, 1f);
            spAnime.Reset();
            _spriteAnimation.SetActive(true);

            if (loop == false)
            {
                while (loop == false && spAnime.isPlaying)
                {
                    yield return null;
                }
                CloseSpriteAnimation();
            }
        }

        public void CloseSpriteAnimation()
        {
            _spriteAnimation.SetActive(false);
        }

        /// <summary>
        /// Drops the atlas references and destroys the run-time material, because Unity does not
        /// free a material created with new Material together with this object.
        /// </summary>
        public void OnDestroy()
        {
            this.Atlas = null;
            this.Atlas2 = null;
            this.Atlas3 = null;
            this.Atlas4 = null;
            this.Atlas5 = null;
            this.Texture1 = null;
            if (this.Texture1Material != null)
            {
                Destroy(this.Texture1Material);
                this.Texture1Material = null;
            }
        }

        /// <summary>
        /// Hides the confirm popup and asks for confirmation first; only the first answer opens the
        /// takeover form.
        /// </summary>
        public void OnClickConfirmBtn()
        {
            Confirm.SetActive(false);
            PopupArea.Instance.Show2(FormatText.HIKITSUGI_PLAY_DATA, "はい", () => { this.OnClickOpenPopupBtn(); }, "いいえ", () => { return; });
        }

        /// <summary>
        /// Reads the two label texts; if either still shows its placeholder, an error is shown and
        /// nothing is sent. On success it closes the form and shows a message whose OK sets
        /// ShouldInit. A false result does nothing here.
        /// </summary>
        public void TakeoverBtnClick(GameObject go)
        {
            GameObject popup = go.transform.parent.gameObject;
            string takeoverCode = popup.transform.FindChild("InputTakeoverArea/TakeoverArea").gameObject.GetComponent<UILabel>().text;
            string password = popup.transform.FindChild("InputPasswordArea/PasswordArea").gameObject.GetComponent<UILabel>().text;

            if (takeoverCode == "引き継ぎコードを入力" || password == "パスワードを入力")
            {
                PopupArea.Instance.Show(FormatText.HIKITSUGI_ERROR, null);
                return;
            }

            Models.IDTakeOver st = new Models.IDTakeOver();
            st.St.TakeoverCode = takeoverCode;
            st.St.TakeoverPassword = password;
            StartCoroutine(st.Process((result) =>
            {
                if (result)
                {
                    this.Confirm.SetActive(false);
                    PopupArea.Instance.Show(FormatText.SUCCESS_HIKITSUGI, "OK", () => { Singleton<G>.Instance.ShouldInit = true; });
                }

            }));
        }

        /// <summary>
        /// Slides the popup to x 0 over 0.2 s, fades the background from 0 to 0.8 over 0.4 s and
        /// the popup from 0 to 0.8 over 0.1 s.
        /// </summary>
        public void OnClickOpenPopupBtn()
        {
            this.Confirm.SetActive(true);
            iTween.MoveTo(this.Confirm.transform.FindChild("Popup").gameObject, iTween.Hash("x", 0, "easeType", iTween.EaseType.linear, "islocal", true, "time", 0.2f));
            TweenAlpha.Begin(this.Confirm.transform.FindChild("Background").gameObject, 0f, 0f);
            TweenAlpha.Begin(this.Confirm.transform.FindChild("Background").gameObject, 0.4f, 0.8f);
            TweenAlpha.Begin(this.Confirm.transform.FindChild("Popup").gameObject, 0f, 0f);
            TweenAlpha.Begin(this.Confirm.transform.FindChild("Popup").gameObject, 0.1f, 0.8f);
        }

        /// <summary>
        /// Fades the background out and slides the popup to x 600; CloseConfirmPopup then
        /// deactivates the form when the slide completes.
        /// </summary>
        public void OnClickClosePopupBtn()
        {
            TweenAlpha.Begin(this.Confirm.transform.FindChild("Background").gameObject, 0.1f, 0f);
            iTween.MoveTo(this.Confirm.transform.FindChild("Popup").gameObject,
                iTween.Hash(
                "x", 600,
                "easeType", iTween.EaseType.linear,
                "islocal", true, "time", 0.2f,
                "oncompletetarget", this.gameObject,
                "oncomplete", "CloseConfirmPopup"));
        }

        public void CloseConfirmPopup()
        {
            this.Confirm.SetActive(false);
        }

        /// <summary>
        /// Both use the string name, because StopCoroutine with a string only stops coroutines
        /// started by name.
        /// </summary>
        public void Play()
        {
            StartCoroutine("StartAnimation");
        }

        public void Stop()
        {
            StopCoroutine("StartAnimation");
        }

        /// <summary>
        /// The coroutine is found by name at run time, so a derived class has to declare
        /// StartScriptAnimation taking this list.
        /// </summary>
        public void ScriptPlay(List<StoryScriptStructure> scripts)
        {
            StartCoroutine("StartScriptAnimation", scripts);
        }
    }
}
