// The start: plays Unity's part for the game on plain .NET. It points the game at the server
// stand-in, builds each scene the game loads (there are no scene files), opens the first scene,
// runs frames on the stand-in clock, taps objects by name and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using C.Footer;
using C.Header;
using C.TutorialV2;
using UIScripts.CommonParts;
using UnityEngine;
using SharpUnit;
using Utility;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Program
    {
        const string Usage = "usage: Host [scene] [--tap Name]... [--frames N] [--server URL] [--data DIR] [--unit-tests] [--integration-tests]";

        /// <summary>Build index 0: the scene of C.AppStartController, which loads BaseScene.</summary>
        public const string FirstScene = "AppStart";

        /// <summary>Frames with nothing loading after which the screen counts as settled.</summary>
        public const int QuietFrames = 150;

        public static string Server = "http://127.0.0.1:34000/";

        /// <summary>Most frames one settle may run (the start, and after each tap).</summary>
        public static int FrameLimit = 3000;

        /// <summary>Persistent data folder (PlayerPrefs, local data); null keeps the engine's default.</summary>
        public static string DataPath;

        /// <summary>
        /// Scenes whose classes are not named after them (any other scene X gets XController), in
        /// the order they are added to the scene's controller object.
        /// </summary>
        static readonly Dictionary<string, string> SceneClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            // SceneLoadController's Awake reads its BGM, start SE and a third sound (its nonVoiceNum)
            // from AudioSources on its own object.
            { "BaseScene", "AudioSource AudioSource AudioSource SceneLoadController BaseSceneTopController" },
            // Mypage also holds the sub-tutorial controller that plays its first-visit lesson,
            // and the bonus roulette's entry (its own part: it hides itself when no spins remain).
            { "Mypage", "MypageBannerManager GuideMessageManager SubTutorialController Roulette/RouletteBonusController" },
            { "NewQuestBattle", "NewQuestBattleMain" },
            // The raid list also tells of bosses others crushed that the player had joined.
            { "RaidBossList", "RaidBossListController RaidRewardNotification" },
            // The story scripts load their atlases into the UIAtlas components of their own object.
            { "Story", "UIAtlas UIAtlas UIAtlas UIAtlas UIAtlas StoryManager" },
            { "TutorialStart", "TutorialStartAnimation" },
            { "Newcomer", "NewCommerController" },
            { "TutorialGachaNewcomer", "TutorialNewComerController" },
            { "SelectPlayerTitle", "TitleSelectSceneController" },
            { "GachaIndex", "GachaIndex2Controller" },
            { "UcardUnion", "UcardUnionBaseController" },
            { "UcardUnion2", "UcardUnionBaseController2" },
            { "UcardUnionEvo", "UcardUnionEvoBaseController" },
            { "UItemCompoundList", "UItemCompoundIndexController" },
            { "ShopBuy", "ShopBuy" },
            // The input fields' labels sit right under the scene object, whose UIInput the code reads.
            { "InfoDataPublish", "InfoDataPublishController UIInput" },
            { "InfoDataTakeover", "InfoDataTakeoverController UIInput" },
            { "InfoSerialNumber", "InfoSerialNumberController UIInput" },
            { "InfoUnitLibrary", "InfoUnitLibrary" },
            { "InfoUnitLibraryShow", "InfoUnitLibraryShow" },
            { "AdminDodList", "AdminDotListController" },
            // The debug story player reads its CSV through a CSVParser on its own object.
            { "AdminCsvStoryPlayer", "CSVParser AdminCsvStoryPlayerController" },
        };

        // The battles' main buttons, one a deck position of the deck type in master data and one
        // for the helper, whom QuestBattle.SetInitialOwn places after them, and the two
        // leader-skill panels (indexes 0 and 1). Set before SceneParts, whose entries hold it.
        // The damage text prefab's two fades, GetComponents<TweenAlpha>()[0] for damage and [1] for healing.
        static readonly (string, Func<int>)[] BattleParts = {
            ("go_MainButtons", () => Models.UserBattleDeckStructure.GetDeckType().DeckPosKeys.Count + 1), ("go_LeaderSkillInfos", () => 2),
            ("Prefab/NewQuestBattle/Object/DamageText:TweenAlpha", () => 2) };

        /// <summary>
        /// Parts of a scene file that the code reads by position, where the code or the master data
        /// states how many: a field of the scene's classes that is a list (that many blank
        /// placeholder objects) or an object (that many blank children, named by position as the
        /// code finds them), or "field/path:Class" (that many blank components of Class on the
        /// object at that path, or on the prefab the code loads by that Resources path). Nothing
        /// else of a scene is written.
        /// </summary>
        static readonly Dictionary<string, (string Part, Func<int> Count)[]> SceneParts = new Dictionary<string, (string, Func<int>)[]>(StringComparer.OrdinalIgnoreCase) {
            // QuestConfirmController's MAX_LIST_ITEMS party pages (6 in a raid) and the pager's
            // dots, of which a raid hides the 7th and 8th.
            { "QuestConfirm", new (string, Func<int>)[] { ("UiGrid", () => Singleton<G>.Instance.Storage.Get<bool>("IsSceneOfRaid", false) ? 6 : 8), ("UIPager", () => 8) } },
            // ExpeditionConfirmController's MAX_LIST_ITEMS party pages and pager dots.
            { "ExpeditionConfirm", new (string, Func<int>)[] { ("UiGrid", () => 8), ("UIPager", () => 8) } },
            { "NewQuestBattle", BattleParts },
            { "TutorialBattle", BattleParts },
            // The trade popup's open and close tweens (GetComponents<TweenAlpha>()[0] and [1]).
            { "UItemCubeCompoundList", new (string, Func<int>)[] { ("Popup/Over:TweenAlpha", () => 2) } },
        };

        /// <summary>Component classes of the game and the engine, for scene classes found by name.</summary>
        static readonly Type[] Components = typeof(G).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes())
            .Concat(typeof(UIInput).Assembly.GetTypes()).Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract).ToArray();

        public static int Main(string[] args) { return Run(args); }

        public static int Run(string[] args)
        {
            string scene = null;
            bool unitTests = false, integrationTests = false;
            var taps = new List<string>();
            try {
                for (int i = 0; i < args.Length; i++) {
                    switch (args[i]) {
                        case "--tap": taps.Add(args[++i]); break;
                        case "--frames": FrameLimit = int.Parse(args[++i]); break;
                        case "--server": Server = args[++i]; break;
                        case "--data": DataPath = args[++i]; break;
                        case "--unit-tests": unitTests = true; break;
                        case "--integration-tests": integrationTests = true; break;
                        default:
                            if (args[i].StartsWith("--") || scene != null) throw new FormatException(args[i]);
                            scene = args[i];
                            break;
                    }
                }
            } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Boot(scene);
            foreach (string name in taps) Tap(name);
            int failed = 0;
            if (unitTests) failed += RunUnitTests();
            if (integrationTests) failed += RunIntegrationTests();
            PlayerPrefs.Save();
            Console.WriteLine("== screen ==");
            Console.Write(ScreenText());
            return failed == 0 ? 0 : 1;
        }

        /// <summary>Runs the game's SharpUnit cases in the started game; returns how many failed.</summary>
        public static int RunUnitTests()
        {
            TestCase[] cases = typeof(G).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(TestCase)) && !t.IsAbstract)
                .OrderBy(t => t.Name).Select(t => (TestCase)Activator.CreateInstance(t)).ToArray();
            return TestRunner.Run(cases).Failed;
        }

        /// <summary>
        /// Runs each integration test behaviour in a scene of its own, as its test scene holds it (the
        /// game initialises in place, then the test starts), and prints its result. As Unity Test Tools'
        /// runner has it, a test fails when it logs an exception before passing or does not pass within
        /// FrameLimit frames. Returns how many failed.
        /// </summary>
        public static int RunIntegrationTests()
        {
            int passed = 0, failed = 0;
            foreach (Type type in Components.Where(t => t.IsSubclassOf(typeof(drataLorTestBaseBehaviour))).OrderBy(t => t.Name)) {
                int before = IntegrationTest.Results.Count;
                string error = null;
                Application.LogCallback onLog = (text, trace, kind) => {
                    if (kind == LogType.Exception && error == null && IntegrationTest.Results.Count == before) error = text;
                };
                Application.logMessageReceived += onLog;
                SceneClasses[type.Name] = type.Name;
                Boot(type.Name);
                EngineHost.RunUntil(() => error != null || IntegrationTest.Results.Count > before, FrameLimit);
                Application.logMessageReceived -= onLog;
                if (IntegrationTest.Results.Count == before)
                    IntegrationTest.Fail(((Component)Object.FindObjectOfType(type)).gameObject, error ?? "no result in " + FrameLimit + " frames");
                UnityTest.TestResult result = IntegrationTest.Results.Last();
                if (result.IsSuccess) passed++; else failed++;
                Console.WriteLine(type.Name + ": " + (result.IsSuccess ? "passed" : "FAILED " + result.Message));
            }
            Console.WriteLine("IntegrationTest: " + passed + " passed, " + failed + " failed");
            return failed;
        }

        /// <summary>Starts the game afresh on the given scene (default: the first) and lets it settle.</summary>
        public static int Boot(string scene = null)
        {
            EngineHost.Reset();
            if (DataPath != null) EngineHost.PersistentDataPath = DataPath;
            Urls.URL_BASE = Server;
            EngineHost.SceneList.Clear();
            EngineHost.SceneList.Add(FirstScene);
            EngineHost.SceneBuilder = BuildScene;
            Application.LoadLevel(scene ?? FirstScene);
            return Settle();
        }

        /// <summary>
        /// Taps the first active object whose name or path is <paramref name="name"/> (with "#n" at
        /// the end: the n-th such object, from 1, for list cells of one name) the way a touch
        /// reaches NGUI (press, release, click; a flick moves the pointer between press and release
        /// and makes no click), then lets the game settle. False when none is found (the game still runs on).
        /// </summary>
        public static bool Tap(string name)
        {
            // "Name>>" or "Name<<": a flick, the finger lifted a quarter of the screen to the right or left.
            int flick = name.EndsWith(">>") ? 1 : name.EndsWith("<<") ? -1 : 0;
            string tap = flick != 0 ? name.Remove(name.Length - 2) : name;
            // "Method()" or "Button:Method()": a button that the scene or prefab wires to a method of
            // its scripts by name; it is sent to the first active object whose script has it, with the
            // button as its argument, as NGUI's UIButtonMessage sends it.
            string method = null;
            if (tap.EndsWith("()")) {
                int colon = tap.LastIndexOf(':');
                method = tap.Substring(colon + 1, tap.Length - colon - 3);
                tap = colon < 0 ? null : tap.Remove(colon);
            }
            GameObject go = tap == null ? null : Find(tap);
            GameObject target = method == null || (tap != null && go == null) ? null : ActiveObjects().Select(o => o.Key)
                .FirstOrDefault(o => o.GetComponents<MonoBehaviour>().Any(c => c.GetType().GetMethod(method,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null));
            if (method != null ? target == null : go == null) {
                // Nothing there to touch yet (a button still switched off): the game runs on meanwhile.
                Debug.Log("[host] tap " + name + ": no such active object");
                Settle();
                return false;
            }
            if (method != null) {
                Debug.Log("[host] tap " + name);
                target.SendMessage(method, go);
                Settle();
                return true;
            }
            Debug.Log("[host] " + (flick == 0 ? "tap " : "flick ") + name);
            EngineHost.Pointer = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            if (flick != 0) {
                EngineHost.RunFrame();
                EngineHost.Pointer.x += flick * Screen.width / 4;
            }
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            if (flick == 0) go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            Settle();
            return true;
        }

        /// <summary>
        /// The first active object whose name or path is path (with "#n" at the end: the n-th such
        /// object, from 1), leaving out one whose collider is switched off (a touch can't reach it),
        /// and one with a collider before one with none (a touch reaches colliders).
        /// </summary>
        static GameObject Find(string path)
        {
            int mark = path.LastIndexOf('#'), nth = 1;
            if (mark > 0 && int.TryParse(path.Substring(mark + 1), out nth)) path = path.Remove(mark);
            else nth = 1;
            return ActiveObjects().Where(o => o.Value == path || o.Value.EndsWith("/" + path)).Select(o => o.Key)
                .Where(o => o.GetComponents<Component>().OfType<Collider>().All(c => c.enabled))
                .OrderBy(o => o.GetComponents<Component>().OfType<Collider>().Any() ? 0 : 1).Skip(nth - 1).FirstOrDefault();
        }

        /// <summary>
        /// Each active label's text and sprite's name, one a line, by object path (read from the
        /// components an object holds: a placeholder asked for a kind would make one).
        /// </summary>
        public static string ScreenText()
        {
            var text = new StringBuilder();
            foreach (var o in ActiveObjects()) {
                foreach (UILabel label in o.Key.GetComponents<Component>().OfType<UILabel>())
                    if (label.enabled && !string.IsNullOrEmpty(label.text))
                        text.Append(o.Value).Append(": ").AppendLine(label.text.Replace("\n", "\\n"));
                foreach (UISprite sprite in o.Key.GetComponents<Component>().OfType<UISprite>())
                    if (sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName))
                        text.Append(o.Value).Append(": [sprite] ").AppendLine(sprite.spriteName);
            }
            return text.ToString();
        }

        /// <summary>
        /// Runs frames until nothing has been loading for QuietFrames frames, or FrameLimit frames;
        /// returns the frames run.
        /// </summary>
        public static int Settle()
        {
            int quiet = 0;
            int frames = EngineHost.RunUntil(() => (quiet = Loading() ? 0 : quiet + 1) >= QuietFrames, FrameLimit);
            Debug.Log("[host] " + frames + " frames, t=" + Time.time.ToString("0.00") + "s");
            return frames;
        }

        // The first scene moves on by itself; later, a request on its way or the game's own flags
        // tell of a scene change or the start-up download (G.Init) under way.
        static bool Loading()
        {
            var sceneChange = (SceneChangeManager)Object.FindObjectOfType(typeof(SceneChangeManager));
            var g = (G)Object.FindObjectOfType(typeof(G));
            return Application.loadedLevelName == FirstScene || EngineHost.WwwInFlight
                || (sceneChange != null && sceneChange.OnSceneChange) || (g != null && g.StartInit);
        }

        /// <summary>Active objects in hierarchy order, each with its path.</summary>
        static IEnumerable<KeyValuePair<GameObject, string>> ActiveObjects()
        {
            var stack = new Stack<KeyValuePair<Transform, string>>();
            foreach (GameObject root in Enumerable.Reverse(EngineHost.Roots.ToList()))
                stack.Push(new KeyValuePair<Transform, string>(root.transform, root.name));
            while (stack.Count > 0) {
                var t = stack.Pop();
                if (!t.Key.gameObject.activeSelf) continue;
                yield return new KeyValuePair<GameObject, string>(t.Key.gameObject, t.Value);
                for (int i = t.Key.childCount - 1; i >= 0; i--) {
                    Transform child = t.Key.GetChild(i);
                    stack.Push(new KeyValuePair<Transform, string>(child, t.Value + "/" + child.name));
                }
            }
        }

        /// <summary>
        /// The scene builder: a root tagged UIRoot (the game destroys it when it changes scene) holding
        /// the object tagged SceneController with the scene's controller classes. Every scene after
        /// the first carries the BaseScene managers; they are made once, as the game keeps them.
        /// </summary>
        static void BuildScene(string scene)
        {
            bool first = scene == FirstScene;
            if (!first && Object.FindObjectOfType(typeof(BaseObjectsManager)) == null) BuildManagers();
            // The root stands for the scene file: an object the code looks up under it by path (a
            // template beside the scene object, a result window) is made on demand, as on a prefab.
            GameObject root = (GameObject)Object.Instantiate(Resources.Load<GameObject>("UIRoot"));
            root.name = root.tag = "UIRoot";
            GameObject controller = Make(root, "SceneController", "SceneController");
            // The scene's objects wake together once it is whole, its counted parts in place.
            controller.SetActive(false);
            // The game's common SceneController sets up header, footer and background for each scene.
            if (!first) controller.AddComponent<SceneController>();
            string classes;
            if (!SceneClasses.TryGetValue(scene, out classes)) classes = scene + "Controller";
            foreach (string entry in classes.Split(' ')) {
                // "Part/Class": the class sits on a part of the scene (a prefab instance under the
                // scene object, its content made on demand), not on the scene object itself.
                string name = entry.Substring(entry.IndexOf('/') + 1);
                Type type = Components.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                if (type == null) { Debug.Log("[host] scene " + scene + ": no class " + name); continue; }
                GameObject holder = controller;
                if (entry.Contains('/')) {
                    holder = (GameObject)Object.Instantiate(Resources.Load<GameObject>(entry.Remove(entry.IndexOf('/'))));
                    holder.name = entry.Remove(entry.IndexOf('/'));
                    holder.transform.parent = controller.transform;
                }
                holder.AddComponent(type);
            }
            (string Part, Func<int> Count)[] parts;
            if (SceneParts.TryGetValue(scene, out parts))
                foreach (var part in parts) AddParts(controller, part.Part, part.Count());
            controller.SetActive(true);
        }

        /// <summary>Puts count blank parts in place of the scene's part (see SceneParts).</summary>
        static void AddParts(GameObject controller, string part, int count)
        {
            string[] path = part.Split(':')[0].Split(new[] { '/' }, 2);
            var owner = controller.GetComponents<MonoBehaviour>().Select(c => new { c, f = c.GetType().GetField(path[0]) }).FirstOrDefault(o => o.f != null);
            // Not a field of the scene's classes: a prefab that the scene's code loads by that path.
            object value = owner != null ? owner.f.GetValue(owner.c) : Resources.Load<GameObject>(part.Split(':')[0]);
            if (value is System.Collections.IList list) {
                for (int i = 0; i < count; i++) {
                    GameObject item = (GameObject)Object.Instantiate(Resources.Load<GameObject>(path[0] + i));
                    item.name = path[0] + i;
                    item.transform.parent = controller.transform;
                    list.Add(item);
                }
                return;
            }
            Transform at = value is Component ? ((Component)value).transform : ((GameObject)value).transform;
            if (owner != null && path.Length > 1) at = at.Find(path[1]);
            if (part.Contains(':')) {
                Type type = Components.First(t => t.Name == part.Split(':')[1]);
                for (int i = at.GetComponents(type).Length; i < count; i++) at.gameObject.AddComponent(type);
                return;
            }
            for (int i = 0; i < count; i++) at.Find(i.ToString());
        }

        /// <summary>
        /// BaseScene's lasting objects: the managers the code finds by type, by tag, or by path from
        /// one of them (G reads DebugOptions from the BaseObject; SceneChangeManager looks beside
        /// itself for ConnectingAssetBundle and OverLayer/MiniConnect; code reaches HeaderInner,
        /// FooterInner and the backgrounds' Image through their tags). G makes itself (Singleton);
        /// inspector fields are left to the engine stand-in.
        /// </summary>
        static void BuildManagers()
        {
            GameObject root = Make(null, "BaseObject", "BaseObject", typeof(BaseObjectsManager), typeof(DebugOptions));
            Make(root, "SceneChangeManager", null, typeof(SceneChangeManager));
            Make(root, "ConnectingAssetBundle", null).SetActive(false);
            Make(Make(root, "OverLayer", null, typeof(Overlayer)), "MiniConnect", null).SetActive(false);
            GameObject headerInner = Make(Make(root, "Header", "Header"), "HeaderInner", null, typeof(HeaderController));
            Make(headerInner, "HeadlineBg", null);
            Make(Make(headerInner, "Headline", "Headline"), "Label", null, typeof(UILabel));
            Make(Make(root, "Footer", "Footer"), "FooterInner", null, typeof(FooterController));
            Make(Make(root, "BackgroundDefault", "BgDefault"), "Image", null, typeof(UISprite));
            Make(Make(root, "MarqueeBg", "MarqueeBg"), "Image", null);
            // The 2D UI's camera, as NGUI sets one up (orthographic, size 1): the code turns touches
            // into world points through it.
            Camera camera = Make(root, "Camera", "MainCamera", typeof(Camera)).GetComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 1f;
            Make(root, "InfoNoticeManager", null, typeof(InfoNoticeManager));
            // The tutorial's story scripts load their atlases into UIAtlas components of its object.
            Make(root, "TutorialV2", null, typeof(UIAtlas), typeof(UIAtlas), typeof(UIAtlas), typeof(UIAtlas), typeof(UIAtlas), typeof(TutorialV2Controller));
            Make(null, "SoundManager", "SoundManager", typeof(SoundManager));
            // The SDKs' scene objects: the push manager before the game's push controller (whose Awake
            // asks it for a device token), and the reward-ad SDK's handler.
            Make(root, "ECPNManager", null, typeof(ECPNManager));
            Make(null, "PushNotificationController", null, typeof(Plugins.ECPN.PushNotificationController));
            Make(null, "NoahHandler", null, typeof(NoahHandler));
        }

        /// <summary>A new object under parent, tagged before its components wake (their Awake may look for the tag).</summary>
        static GameObject Make(GameObject parent, string name, string tag, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.parent = parent.transform;
            if (tag != null) go.tag = tag;
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }
    }
}
