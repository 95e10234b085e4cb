/*
 * Defines request wrappers and data models for user logs, web view requests, arena ranks, asset
 * bundle definitions and versions, banners and battle effect skills. The model types offer static
 * Get and All lookups over lists held in shared loaded data, plus derived read-only properties,
 * several of them flagged LitJson.NoExport. Several types provide a static SameValue that compares
 * fields one by one. AssetBundleVersion keeps one lazily created instance. Its entry list is read
 * from a JSON file on first access, and changes reach the file only when Save is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utility.Server;

namespace Models
{
    // --------------------------------
    /// <summary>
    /// ユーザログ
    /// </summary>
    public class ServerForUserLog : DratalorServerBase
    {
        /// <summary>
        /// Points this server wrapper at the user-log endpoint held in Urls.
        /// </summary>
        protected override void Init()
        {
            this.Url = Urls.GET_USER_LOG;
        }
    }
    public class UserLog : ApiBase<UserLogRootStructure, ServerForUserLog>
    {
        /// <summary>
        /// Builds a new list of the logs whose Type equals the given type's Id, in their stored
        /// order. It returns an empty list when nothing matches, and reading Id throws if
        /// userLogType is null.
        /// </summary>
        public List<UserLogStructure> FindByType(UserLogTypeStructure userLogType)
        {
            List<UserLogStructure> list = new List<UserLogStructure>();
            foreach (UserLogStructure p in this.St.UserLogs)
            {
                // Type is matched against the Id of the type definition, not against the
                // definition object itself.
                if (p.Type == userLogType.Id) list.Add(p);
            }
            return list;
        }
    }

    // --------------------------------
    public class WebViewRequestStructure : ApiLogBase
	{
        public Dictionary<string, string> Args { get; set; }
	}
	public class ServerForWebViewRequest : DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.WEBVIEW_REQUEST;
		}
	}
	public class WebViewRequest : ApiBase<WebViewRequestStructure, ServerForWebViewRequest>
	{
		/// <summary>
		/// Both flags are set in the constructor, so every WebViewRequest instance carries them
		/// before any call is made.
		/// </summary>
		public WebViewRequest()
		{
			this.noRetry = true;
			this.showErrorPopup = false;
		}

		/// <summary>
		/// Overrides Init with an empty body, so nothing from the base Init runs for this request
		/// type.
		/// </summary>
		public override void Init()
		{
		}
	}

    // --------------------------------

    /// <summary>
    /// アリーナユーザーデータ
    /// </summary>
    public class UserArenaStructure : BaseStructure
    {
        /// <summary>
        /// ランク
        /// </summary>
        public int RankKey { set; get; }

        /// <summary>
        /// イベントポイント
        /// </summary>
        public int EventPt { set; get; }

        /// <summary>
        /// 成績
        /// </summary>
        public UserArenaHistoryStructure History { set; get; }

        /// <summary>
        /// ユーザがいるアリーナランクを取得
        /// </summary>
        public ArenaRankStructure Arena
        {
            // The numeric RankKey becomes the lookup key as text, so RankKey 3 looks up the rank
            // whose key is "3".
            get { return ArenaRankStructure.Get(this.RankKey.ToString()); }
        }

        /// <summary>
        /// ユーザの１つ上のアリーナランクを取得
        /// </summary>
        public ArenaRankStructure NextArena
        {
            get
            {
                // Takes the key one above the user's rank and caps it at the rank count. With 5
                // ranks, RankKey 2 gives key 3, while RankKey 4 or higher gives key 5.
                int nextRankKey = RankKey + 1;
                if (ArenaRankStructure.Count <= nextRankKey)
                {
                    nextRankKey = ArenaRankStructure.Count;
                }
                return ArenaRankStructure.Get(nextRankKey.ToString());
            }
        }

        /// <summary>
        /// 次のアリーナランクまでのポイント
        /// </summary>
        public int NextRankupEventPt
        {
            get {
                // Subtracts the user's points from the next rank's ArenaPt and floors the result
                // at zero. With ArenaPt 500, EventPt 320 gives 180, and EventPt 600 gives -100,
                // which becomes 0.
                int result = NextArena.ArenaPt - this.EventPt;
                if (result <= 0)
                {
                    result = 0;
                }
                return result;
            }
        }
    }

    /// <summary>
    /// ユーザーのアリーナ成績
    /// </summary>
    public class UserArenaHistoryStructure : BaseStructure
    {
        public int ArenaTotalWinCount { set; get; }
        public int ArenaTotalLoseCount { set; get; }
        public int EntryCount { set; get; }
        public int TotalWinCount { set; get; }
        public int AttackMaxWinningCount { set; get; }
        public int AttackWinningCount { set; get; }
        public int DefenseMaxWinningCount { set; get; }
        public int DefenseWinningCount { set; get; }
        public int TotalPointCount { set; get; }
        public int TotalKillsCount { set; get; }
        public int OverKillCount { set; get; }
        public int TotalHealCount { set; get; }
    }

    /// <summary>
    /// アリーナランキングデータ（状態系）
    /// </summary>
    public class ArenaRankStructure : BaseStructure
    {
        public string Name { set; get; }
        public int ArenaPt { set; get; }
        public RewardData RewardData { set; get; }

        /// <summary>
        /// Two nulls count as equal and one null as different. Otherwise Name, ArenaPt and
        /// RewardData must all match, and RewardData is compared through its own SameValue.
        /// </summary>
        public static bool SameValue(ArenaRankStructure x, ArenaRankStructure y)
        {
            if (x == null && y == null) return true;
            else if (x == null || y == null) return false;
            if (x.Name != y.Name) return false;
            if (x.ArenaPt != y.ArenaPt) return false;
            if (RewardData.SameValue(x.RewardData, y.RewardData) == false) return false;
            return true;
        }

        [LitJson.NoExport]
        public static int Count
        {
            get
            {
                // Fetches the whole rank list on every read, so the count always follows whatever
                // list All currently returns.
                return All().Count;
            }
        }

        /// <summary>
        /// Looks the key up in the shared rank list through BinarySearchFromList. The key is the
        /// text form of a rank number, as built by Arena and NextArena.
        /// </summary>
        public static ArenaRankStructure Get(string key)
        {
            List<ArenaRankStructure> allItems = All();

            ArenaRankStructure rank = BinarySearchFromList(allItems, key);
            return rank;
        }

        public static List<ArenaRankStructure> All()
        {
            // Reads the rank definitions from the Arenas list under DataThird.St.
            // ArenaRankStructure.Get, Count and the UserArenaStructure properties all depend on
            // this list.
            return Utility.Singleton<Utility.G>.Instance.DataThird.St.Arenas;
        }
    }

    /// <summary>
    /// アリーナランキングページデータ
    /// </summary>
    public class ArenaRankingStructure : BaseStructure
    {
        /// <summary>
        /// 順位
        /// </summary>
        public int Ranking { set; get; }

        /// <summary>
        /// 獲得ポイント
        /// </summary>
        public int EventPt { set; get; }

        /// <summary>
        /// 対象ユーザーのID
        /// </summary>
        public string UserId { set; get; }

        /// <summary>
        /// 成績
        /// </summary>
        public UserArenaStructure RankingData { set; get; }

        /// <summary>
        /// 対象ユーザーのデータ
        /// </summary>
        public CacheUserRankingDataStructure UserData { set; get; }
    }

    /// <summary>
    /// ユーザーランキングデータのキャッシュ用データ
    /// </summary>
    public class CacheUserRankingDataStructure : BaseStructure
    {
        public string Nickname { set; get; }
        public int Level { set; get; }
        public UserCardStructure LeaderUcard { set; get; }
    }

	/// <summary>
	/// アリーナマスタルート
	/// </summary>
	public class ArenaRootStructure : BaseStructure
	{
		/// <summary>
		/// アリーナ定義リスト
		/// </summary>
		public List<ArenaRankStructure> Arenas { get; set; }
	}

	/// <summary>
	/// アリーナ状態データラッパー
	/// </summary>
	public class Arena : ModelsBase<ArenaRootStructure>
	{
		/// <summary>
		/// Holds the one instance. The private constructor means GetInstance is the only way to
		/// obtain one.
		/// </summary>
		private static Arena arena;
		private Arena()
		{
		}
		/// <summary>
		/// Creates the instance on the first call and returns that same object on every later call.
		/// </summary>
		public static Arena GetInstance()
		{
			if (arena == null)
			{
				arena = new Arena();
			}
			return arena;
		}

        /// <summary>
        /// ランク名を取得
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetArenaRankName(string key)
        {
            // Passes on null when GetArenaRank finds no rank for the key, instead of reading Name
            // from a missing rank.
            ArenaRankStructure result = this.GetArenaRank(key);
            if (result == null) return null;
            return result.Name;
        }

		/// <summary>
		/// アリーナランクを取得
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public ArenaRankStructure GetArenaRank(string key)
		{
			// Scans this.St.Arenas in order and keeps the first rank whose Id equals the key. It
			// stays null when none matches. This list is separate from the one that
			// ArenaRankStructure.All reads.
			ArenaRankStructure result = null;
			foreach (ArenaRankStructure p in this.St.Arenas)
			{
				if (p.Id == key)
				{
                    result = p;
                    break;
				}
			}
            return result;
		}

		/// <summary>
		/// 勝利で獲得できるポイント
		/// </summary>
		/// <returns></returns>
		public int GetArenaBattleResultPt()
		{
			// The win reward is a fixed 100 points, whatever the battle.
			int point = 100;
			return point;
		}
	}

    // --------------------------------
    public class SpriteData
    {
        public string name { get; set; }

        /// <summary>
        /// GetSprites turns the outer and inner groups into the outer and inner Rect of a
        /// UIAtlas.Sprite, each given as x, y, width, height.
        /// </summary>
        public int outer_x { get; set; }
        public int outer_y { get; set; }
        public int outer_width { get; set; }
        public int outer_height { get; set; }

        public int inner_x { get; set; }
        public int inner_y { get; set; }
        public int inner_width { get; set; }
        public int inner_height { get; set; }

        /// <summary>
        /// Two nulls count as equal and one null as different. Otherwise the name and all eight
        /// rectangle values must match exactly.
        /// </summary>
        public static bool SameValue(SpriteData x, SpriteData y)
        {
            if (x == null && y == null) return true;
            else if (x == null || y == null) return false;
            if (x.name != y.name) return false;
            if (x.outer_x != y.outer_x) return false;
            if (x.outer_y != y.outer_y) return false;
            if (x.outer_width != y.outer_width) return false;
            if (x.outer_height != y.outer_height) return false;
            if (x.inner_x != y.inner_x) return false;
            if (x.inner_y != y.inner_y) return false;
            if (x.inner_width != y.inner_width) return false;
            if (x.inner_height != y.inner_height) return false;
            return true;
        }
    }

    /// <summary>
    /// アセットバンドル定義リスト
    /// </summary>
    public class AssetBundleInfoStructure : BaseStructure
    {
        public string BundleAssetId { get; set; }
        public string GroupId { get; set; }
        public int Version { get; set; }
        public string ExtraData { get; set; }
		public string ResourceFilePath { get; set; }
        public string ShaderName { get; set; }
        public string MaskTextureName { get; set; }

        /// <summary>
        /// When this list has any items, BundleType reports "atlas", and GetSprites builds its
        /// sprites from these items.
        /// </summary>
        public List<SpriteData> SpriteDataList { get; set; }


        /// <summary>
        /// Two nulls count as equal and one null as different. Then every scalar field must match,
        /// and the sprite lists are compared next.
        /// </summary>
        public static bool SameValue(AssetBundleInfoStructure x, AssetBundleInfoStructure y)
        {
            if (x == null && y == null) return true;
            else if (x == null || y == null) return false;
            if (x.BundleAssetId != y.BundleAssetId) return false;
            if (x.GroupId != y.GroupId) return false;
            if (x.Version != y.Version) return false;
            if (x.ExtraData != y.ExtraData) return false;
            if (x.ResourceFilePath != y.ResourceFilePath) return false;
            if (x.ShaderName != y.ShaderName) return false;
            if (x.MaskTextureName != y.MaskTextureName) return false;

            // Sprite lists match when both are null, or when both have the same count and each
            // pair at the same index passes SpriteData.SameValue. Order matters, so the same
            // sprites in a different order do not match.
            if (x.SpriteDataList != null && y.SpriteDataList != null)
            {
                if (x.SpriteDataList.Count != y.SpriteDataList.Count) return false;
                for (int index = 0; index < x.SpriteDataList.Count; ++index)
                {
                    if (SpriteData.SameValue(x.SpriteDataList[index], y.SpriteDataList[index]) == false) return false;
                }
            }
            else if (x.SpriteDataList != null || y.SpriteDataList != null) return false;
            return true;
        }

        [LitJson.NoExport]
        public string ResourceFileKey
        {
            get
            {
                // Strips the resources prefix and the .prefab, .png and .mp3 extensions wherever
                // they occur. For example, "Assets/Resources/ui/icon.png" becomes "ui/icon".
                return this.ResourceFilePath.Replace("Assets/Resources/", string.Empty).Replace(".prefab", string.Empty).Replace(".png", string.Empty).Replace(".mp3", string.Empty);
            }
        }
        [LitJson.NoExport]
        public string MaskResourceFileKey
        {
            get
            {
                // Returns an empty string when no mask texture is named. The key itself comes from
                // ResourceFilePath, not from MaskTextureName.
                if (string.IsNullOrEmpty(this.MaskTextureName))
                {
                    return string.Empty;
                }
                // Here ".png" is replaced rather than removed, so "Assets/Resources/ui/icon.png"
                // becomes "ui/icon_mask". A path without .png keeps its extension.
                return this.ResourceFilePath.Replace("Assets/Resources/", string.Empty).Replace(".png", "_mask");
            }
        }

        [LitJson.NoExport]
        public string AssetBundleFileBase
        {
            get
            {
                // Joins version, group and asset id. Version 3, GroupId "g" and BundleAssetId "b"
                // give "3/@g@b".
                return string.Format("{0}/@{1}@{2}", this.Version, this.GroupId, this.BundleAssetId);
            }
        }

        [LitJson.NoExport]
        public string BundleType
        {
            get
            {
                // Reports "atlas" only when at least one sprite definition is present, and null
                // otherwise.
                if (this.SpriteDataList.Count > 0)
                {
                    return "atlas";
                }
                return null;
            }
        }

        /// <summary>
        /// 有効期限が切れないAssetBundleこの一覧を返却
        /// </summary>
        /// <returns></returns>
        public static List<string> GetNoExpireAbKeys(UserStructure user)
        {
            List<string> abKeys = new List<string>();
            return abKeys;
        }

        /// <summary>
        /// Loads the atlas prefab from Resources and returns the sprite list held by its UIAtlas
        /// component, rather than building sprites from SpriteDataList.
        /// </summary>
        public List<UIAtlas.Sprite> GetLocalSprites()
        {
            //スプライト情報をここでセットしてしまうとモーション用スプライトなど実行時専用にIdを構成落とすしている物はシリアライズに失敗する
            string filePath = this.ResourceFilePath.Replace("Assets/Resources/", string.Empty).Replace(".png", string.Empty);
            Logger.Log (filePath);
            // The load path drops the resources prefix and ".png" only. For
            // "Assets/Resources/ui/atlas.png" it loads "ui/atlas" as a GameObject.
            UnityEngine.GameObject original = (UnityEngine.GameObject)UnityEngine.Resources.Load (filePath, typeof(UnityEngine.GameObject));
            UIAtlas uiAtlas = original.GetComponent<UIAtlas>();
            return uiAtlas.spriteList;
        }

        /// <summary>
        /// AssetBundleから取得したAssetからスプライト定義を取得
        /// </summary>
        public List<UIAtlas.Sprite> GetSprites()
        {
            // With the local asset bundle setting on, sprites come from the local prefab.
            // Otherwise they are built from SpriteDataList.
            if (Constants.USE_LOCAL_AB)
            {
                return GetLocalSprites();
            }
            List<UIAtlas.Sprite> sprites = new List<UIAtlas.Sprite>();

            if (SpriteDataList.Count == 0)
            {
                return sprites;
            }

            // Each SpriteData becomes one sprite with the same name and its outer and inner
            // rectangles, kept in list order.
            foreach (var p in SpriteDataList)
            {
                UIAtlas.Sprite sprite = new UIAtlas.Sprite();
                sprite.name = p.name;
                sprite.outer = new UnityEngine.Rect(p.outer_x, p.outer_y, p.outer_width, p.outer_height);
                sprite.inner = new UnityEngine.Rect(p.inner_x, p.inner_y, p.inner_width, p.inner_height);
                sprites.Add(sprite);
            }
            return sprites;
        }

        /// <summary>
        /// Finds the definition for the key in the shared definition list through
        /// BinarySearchFromList. BannerStructure.BannerAssetBundleInfo uses this lookup.
        /// </summary>
        public static AssetBundleInfoStructure Get(string key)
        {
            List<AssetBundleInfoStructure> allItems = All();
            AssetBundleInfoStructure entry = BinarySearchFromList(allItems, key);
            return entry;
        }

        public static List<AssetBundleInfoStructure> All()
        {
            // Reads the definitions from the AssetBundleInfos list under DataSecond.St.
            return Utility.Singleton<Utility.G>.Instance.DataSecond.St.AssetBundleInfos;
        }
    }
    // --------------------------------
    public class AssetBundleVersionStructure
    {
        public string Id { set; get; }
        public int BundleVersion { set; get; }
        /// <summary>
        /// Returns BundleVersion unchanged.
        /// </summary>
        public int GetVersion()
        {
            return BundleVersion;
        }
    }
    public class AssetBundleVersionsStructure
    {
        public List<AssetBundleVersionStructure> AssetBundleVersions; // アセットバンドル一覧
    }
    public class AssetBundleVersion
    {
        /// <summary>
        /// GetInstance fills this on first use. An instance made with new instead starts with
        /// AssetBundleVersions unset until Clear is called.
        /// </summary>
        private static AssetBundleVersion assetBundleVersion;
        public AssetBundleVersionsStructure St;

        public AssetBundleVersion()
        {
            St = new AssetBundleVersionsStructure();
        }

        /// <summary>
        /// loadJson runs only when the instance is first created. Later calls return the in-memory
        /// state, including any unsaved changes.
        /// </summary>
        public static AssetBundleVersion GetInstance()
        {
            if (assetBundleVersion == null)
            {
                assetBundleVersion = new AssetBundleVersion();
                assetBundleVersion.loadJson();
            }
            return assetBundleVersion;
        }
        /// <summary>
        /// Returns the first entry whose Id equals searchId, or null when there is none.
        /// </summary>
        public AssetBundleVersionStructure GetEntry (string searchId)
        {
            foreach (var p in St.AssetBundleVersions)
            {
                if (p.Id == searchId)
                {
                    return p;
                }
            }
            return null;
        }
        /// <summary>
        /// Replaces the whole entry at the first matching Id with the given object. It returns
        /// false and adds nothing when the Id is absent, so new ids have to go through AddEntry.
        /// </summary>
        public bool UpdateEntry (AssetBundleVersionStructure versionData)
        {
            int index = St.AssetBundleVersions.FindIndex( (AssetBundleVersionStructure x) => { return x.Id == versionData.Id;});
            if (index == -1)
            {
                return false;
            }
            St.AssetBundleVersions [index] = versionData;
            return true;
        }
        /// <summary>
        /// Appends a new entry at version 1 without checking for an existing Id. If the Id is
        /// already present, GetEntry and UpdateEntry keep finding the earlier entry.
        /// </summary>
        public AssetBundleVersionStructure AddEntry (string id)
        {
            AssetBundleVersionStructure data = new AssetBundleVersionStructure ();
            data.Id = id;
            data.BundleVersion = 1;
            St.AssetBundleVersions.Add (data);
            return data;
        }
        /// <summary>
        /// Serializes the whole structure and overwrites the file, since append is false, writing
        /// UTF-8.
        /// </summary>
        void saveJson ()
        {
            Encoding enc = Encoding.GetEncoding("utf-8");
            StreamWriter sw = new StreamWriter(GetJsonFilePath(), false, enc);
            string json = LitJson.JsonMapper.ToJson(St);
            sw.Write(json);
            sw.Close();
        }
        public string GetJsonFilePath ()
        {
            // A relative path, so it resolves against the process's current directory.
            return "Assets/asset_bundle_version.json";
        }
        /// <summary>
        /// Reads and parses the file when it exists. When it does not exist, it parses an empty
        /// JSON object, which leaves the entry list unset.
        /// </summary>
        void loadJson ()
        {	
            string aStrSrc = string.Empty;
            if (File.Exists(GetJsonFilePath()))
            {
                StreamReader sr = new StreamReader(GetJsonFilePath(), Encoding.GetEncoding("utf-8"));
                aStrSrc = sr.ReadToEnd();
                sr.Close();
                St = LitJson.JsonMapper.ToObject<AssetBundleVersionsStructure>(aStrSrc);
            }
            else
            {
                St = LitJson.JsonMapper.ToObject<AssetBundleVersionsStructure>("{}");
            }
            // Reached when the file is missing or has no entry list. Debug.Break pauses the
            // editor, and an empty list is then put in place so the lookups can still run.
            if (St.AssetBundleVersions == null)
            {
                // ここのログ出力はわざと
                UnityEngine.Debug.Log ("---------------------------------");
                UnityEngine.Debug.Log ("AssetBundle.json not found please call engineer");
                UnityEngine.Debug.Log ("LoadJsonData : " + aStrSrc);
                UnityEngine.Debug.Log ("---------------------------------");
                UnityEngine.Debug.Break ();

                St.AssetBundleVersions = new List<AssetBundleVersionStructure>();
            }
        }
        public void Clear ()
        {
            // Leaves AssetBundleVersions as an empty list, so GetEntry, UpdateEntry and AddEntry
            // work on no entries until new ones are added.
            St = LitJson.JsonMapper.ToObject<AssetBundleVersionsStructure>("{}");
            St.AssetBundleVersions = new List<AssetBundleVersionStructure>();
        }
        /// <summary>
        /// The only public way to write the versions to disk. AddEntry, UpdateEntry and Clear
        /// change memory only.
        /// </summary>
        public void Save()
        {
            saveJson();
        }
    }
    // --------------------------------
    /// <summary>
    /// バナー状態データ
	/// </summary>
	public class BannerStructure : BaseStructure
	{
		/// <summary>
		/// 表示順序
		/// </summary>
		public int Order { get; set; }

		/// <summary>
        /// アセットバンドル定義の識別子  @abd_bnr_c_1@使用するAssetBundleのキー
		/// </summary>
		public string AbInfoKey { get; set; }

        /// <summary>
        /// バナー押下時の遷移先の識別子
        /// </summary>
        public string RedirectScene { get; set; }
        /// <summary>
        /// バナーを表示する画面の識別子
        /// </summary>
        public string ShowScene { get; set; }

		/// <summary>
		/// 開くtype
		/// </summary>
		public string OpenType { get; set; }

		/// <summary>
		/// 開くリンク先
		/// </summary>
		public string OpenUrl { get; set; }

        ///<summary>   前処理
        /// 次画面表示前に処理する項目と処理する値が入る 
        /// </summary> 
        public Dictionary<string, object> Prepare { get; set; }

        /// <summary>
        /// 遷移条件
        /// </summary>
        public List<RestrictionData> Restrictions { get; set; }

		/// <summary>
		/// 定義ビュー用
		/// </summary>
		public AssetBundleInfoStructure BannerAssetBundleInfo
		{
			// Looks the definition up by AbInfoKey on every read, through
			// AssetBundleInfoStructure.Get.
			get { return AssetBundleInfoStructure.Get(AbInfoKey); }
		}

        /// <summary>
        /// この次画面表示の対象が持つ、全ての制限
        /// </summary>
        /// <returns></returns>
        public List<RestrictionBase> GetAllRestrictions()
        {
            // Each restriction method here builds a new RestrictionHandler around Restrictions and
            // hands the work to it, so no handler state carries over between calls.
            return new RestrictionHandler(this.Restrictions).GetAllRestrictions();
        }

        /// <summary>
        /// この次画面表示の対象の制限を全て解除できるかチェック
        /// </summary>
        /// <returns></returns>
        public bool AllRestrictionIsCleared(UserStructure user)
        {
            return new RestrictionHandler(this.Restrictions).AllRestrictionIsCleared(user);
        }

        /// <summary>
        /// この次画面表示の対象の制限を全て解除できるかチェック
        /// </summary>
        /// <param name="restrictionValue"></param>
        /// <returns></returns>
        public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
        {
            return new RestrictionHandler(this.Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
        }

        /// <summary>
        /// この次画面表示の対象の制限を取得する
        /// </summary>
        /// <returns></returns>
        public T GetRestrictionOf<T>() where T: RestrictionBase
        {
            return new RestrictionHandler(this.Restrictions).GetRestrictionOf<T>();
        }

        /// <summary>
        /// Keeps the banners whose Order is not -1, whose restrictions the user clears and whose
        /// ShowScene equals the current scene name. The result is sorted by ascending Order. It
        /// returns null, not an empty list, when the banner list is null.
        /// </summary>
        public static List<BannerStructure> FindAvailable(UserStructure user)
        {
            List<BannerStructure> allBanner = All();
			if (allBanner == null)
			{
				return null;
			}
            var banners = new List<BannerStructure>();
          	for (int i = 0, max = allBanner.Count; i < max; i++)
			{
			    var banner = allBanner[i];
                if (banner.Order == -1) continue;
                if (!banner.AllRestrictionIsCleared(user)) continue;
                if (banner.ShowScene != SceneChangeManager.Instance.GetCurrentSceneName()) continue;
                banners.Add(banner);
            }
            // OrderBy is stable, so banners with equal Order keep their list order. Orders 3, 1, 3
            // come out as 1, then the two 3s in their original sequence.
            banners = banners.OrderBy(banner => banner.Order).ToList();
            return banners;
        }

        /// <summary>
        /// Linear scan that returns the first banner with a matching Id, or null.
        /// </summary>
        public static BannerStructure Get(string Id)
        {
			foreach(BannerStructure banner in All())
            {
                if (banner.Id == Id) return banner;
			}
			return null;
        }

        public static List<BannerStructure> All()
        {
			// Reads the banners from the BannerList under User.St.
			return Utility.Singleton<Utility.G>.Instance.User.St.BannerList;
        }
	}
    // --------------------------------
    /// <summary>
    /// バトル特殊効果スキル定義
    /// </summary>
    public class BattleSpEffectSkillStructure : BaseStructure
    {
        /// <summary>
        /// スキルID
        /// </summary>
        public string SkillId { get; set; }

        /// <summary>
        /// 種別
        /// </summary>
        public string EffectType { get; set; }

        /// <summary>
        /// 効果値
        /// </summary>
        public double EffectFactor { get; set; }

        /// <summary>
        /// 反映タイマーのキー
        /// </summary>
        public string TimerKey { get; set; }

        /// <summary>
        /// 説明
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// 対象のタイマー
        /// </summary>
        [LitJson.NoExport]
        public TimerSettingStructure Timer
        {
            // Looks the timer setting up by TimerKey on every read.
            get { return TimerSettingStructure.Get(this.TimerKey); }
        }


        /// <summary>
        /// Compares Id and every field one by one. EffectFactor uses exact double equality, so
        /// values that differ only by rounding do not match.
        /// </summary>
        public static bool SameValue(BattleSpEffectSkillStructure x, BattleSpEffectSkillStructure y)
        {
            if (x.Id != y.Id) return false;
            if (x.SkillId != y.SkillId) return false;
            if (x.EffectType != y.EffectType) return false;
            if (x.EffectFactor != y.EffectFactor) return false;
            if (x.Desc != y.Desc) return false;
            if (x.TimerKey != y.TimerKey) return false;
            return true;
        }
    }
}
