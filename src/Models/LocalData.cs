/*
 * Keeps one shared catalogue of texture and audio entries read from a bundled JSON resource, and
 * fetches and unpacks the Android asset zip into the temporary cache. GetInstance builds the
 * single LocalData and reads the catalogue on first call. DownloadData fetches the zip unless the
 * cached copy passes the checksum test, and ExtractZipData unpacks it once per zip name.
 * LoadBaseTextures then fills a shared texture cache from the extracted bundles, which
 * EndLoadBaseTextures checks. PlayerPrefs keys record the last downloaded and extracted zip names,
 * so finished steps are skipped across runs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Utility;
using Utility.Service;
using Utility.Server;

namespace Models
{
	/// <summary>
	/// Shape of localdata.json; the constructor starts both lists empty, so a fresh instance, such
	/// as the one LocalData's constructor makes, can be counted and searched before any JSON is
	/// read.
	/// </summary>
	public class LocalDataStructure : LogBase
	{
		public List<MaterialTextureInfoStructure> MaterialTextureInfos;
		public List<AudioClipInfoStructure> AudioClipInfos;
		public string HashCode;
		public int Version;
		public LocalDataStructure()
		{
			MaterialTextureInfos = new List<MaterialTextureInfoStructure>();
			AudioClipInfos = new List<AudioClipInfoStructure>();
		}
	}
	
	public class LocalData
	{
		private static LocalData localData = null;
		public LocalDataStructure St = null;
		public DratalorServerBase Server;
		public bool EndDownloadAndExtract;
		/// <summary>
		/// Counts named entries written by the current ExtractZipData run; it is reset to zero when
		/// a run starts, and entries skipped as outside the cache are not counted.
		/// </summary>
		public int ExtractZipEntryCount;
		public LocalData() {
			St = new LocalDataStructure();
			EndDownloadAndExtract = false;
		}
		/// <summary>
		/// The instance is stored before loadJson runs, so if loading throws, later calls return it
		/// with the constructor's empty lists and do not load again.
		/// </summary>
		public static LocalData GetInstance()
		{
			if ( LocalData.localData == null ) {
				LocalData.localData = new LocalData();
				LocalData.localData.loadJson();
			}
			return LocalData.localData;
		}
        public int GetTotalEntryCount() {
            if (St == null) return 0;
            int result = 0;
            result += St.MaterialTextureInfos.Count;
            result += St.AudioClipInfos.Count;
            return result;
        }

		public string GetZipFileUrl(){
            return ConstantsStructure.Get().LOCAL_DATA_ZIP_FILE_ANDROID_URL;
		}
		/// <summary>
		/// Takes the text after the last '/': ".../data/android_0F1E.zip" gives "android_0F1E.zip",
		/// and a URL ending in '/' gives an empty string.
		/// </summary>
		public string GetZipFileName(){
			string[] strAry = GetZipFileUrl().Split(new char[]{'/'});
			return strAry[strAry.Length - 1];
		}
		/// <summary>
		/// DownloadData compares this with GetChecksum of the cached file, so a cached zip is
		/// accepted only when the URL's file name is "android_" plus its uppercase MD5 hex and
		/// ".zip".
		/// </summary>
		public string GetZipFileCheckSum(){
			string name = GetZipFileName();
            return name.Replace(".zip", string.Empty);
		}
		public string GetLocalZipFileName(){
            return "android.zip";
		}
		private void saveJson()
		{
			System.Text.Encoding encode = System.Text.Encoding.GetEncoding(
                "utf-8");
			System.IO.StreamWriter writer = new System.IO.StreamWriter(GetJsonFilePath(), false, encode);
			
			string jsonStr = JsonMapper.ToJson(St);
			
			writer.Write(jsonStr);
			writer.Close();
		}
		public string GetJsonFilePath()
		{
            return "Assets/Resources/localdata.json";
		}
		/// <summary>
		/// Turns the asset path into the Resources key "localdata" by removing the prefix and
		/// extension, then maps the text asset's JSON onto a new St.
		/// </summary>
		private void loadJson()
		{
			TextAsset jsonData = Resources.Load(GetJsonFilePath().Replace("Assets/Resources/", string.Empty).Replace(
                    ".json", string.Empty)) as TextAsset;
			St = (LocalDataStructure)JsonMapper.ToObject<LocalDataStructure>(jsonData.text);
		}
		/// <summary>
		/// Drops every in-memory entry by mapping an empty JSON object; the file is untouched until
		/// Save.
		/// </summary>
		public void Clear()
		{
			St = JsonMapper.ToObject<LocalDataStructure>("{}");
		}
		public void Save()
		{
			saveJson();
		}

		/// <summary>
		/// Linear search on exact MaterialPath; it returns the first match, so a duplicate path
		/// hides later entries, or null when none match.
		/// </summary>
		public MaterialTextureInfoStructure GetTextureInfo(string name)
		{
			int index = St.MaterialTextureInfos.FindIndex(x => x.MaterialPath == name);
			if (index == -1) {
				return null;
			}
			return St.MaterialTextureInfos[index];
		}

		public MaterialTextureInfoStructure GetTextureInfoByMaterialName(string name)
		{
			int index = St.MaterialTextureInfos.FindIndex(x => x.MaterialName == name);
			if (index == -1) {
				return null;
			}
			return St.MaterialTextureInfos[index];
		}
		
		/// <summary>
		/// Upsert keyed by MaterialPath: it replaces the first entry with that path or appends; the
		/// result is always true, and the change stays in memory until Save.
		/// </summary>
		public bool UpdateTextureInfo( MaterialTextureInfoStructure st ) 
		{
			int index = St.MaterialTextureInfos.FindIndex(x => x.MaterialPath == st.MaterialPath);
			if (index == -1) {
				St.MaterialTextureInfos.Add(st);
				return true;
			}
			St.MaterialTextureInfos[index] = st;
			return true;
		}
		public List<MaterialTextureInfoStructure> GetAllTextureInfos() {
			return St.MaterialTextureInfos;
		}
		public AudioClipInfoStructure GetAudioInfo(string name)
		{
			int index = St.AudioClipInfos.FindIndex(x => x.AudioClipPath == name);
			if (index == -1) {
				return null;
			}
			return St.AudioClipInfos[index];
		}

		public AudioClipInfoStructure GetAudioInfo(string groupId, string name)
		{
			int index = St.AudioClipInfos.FindIndex(x => (x.BundleAssetId == name && x.GroupId == groupId));
			if (index == -1) {
				return null;
			}
			return St.AudioClipInfos[index];
		}

		public bool UpdateAudioInfo( AudioClipInfoStructure st ) 
		{
			int index = St.AudioClipInfos.FindIndex(x => x.AudioClipPath == st.AudioClipPath);
			if (index == -1) {
				St.AudioClipInfos.Add(st);
				return true;
			}
			St.AudioClipInfos[index] = st;
			return true;
		}
		
        private static string KEY_DOWNLOADED_ZIP_FILENAME = "downloaded_zip_filename";
		public string GetLatestDownloadZipFileName() {
			return PlayerPrefs.GetString(KEY_DOWNLOADED_ZIP_FILENAME, string.Empty);
		}
		public void SetLatestDownloadZipFileName(string name) {
			PlayerPrefs.SetString(KEY_DOWNLOADED_ZIP_FILENAME, name);
		}
		public void ClearLatestDownloadZipFileName() {
			PlayerPrefs.DeleteKey(KEY_DOWNLOADED_ZIP_FILENAME);
		}

		private static string KEY_EXTRACTED_ZIP_FILENAME = "extracted_zip_filename";
		public string GetLatestExtractedZipFileName() {
			return PlayerPrefs.GetString(KEY_EXTRACTED_ZIP_FILENAME, string.Empty);
		}
		public void SetLatestExtractedZipFileName(string name) {
			PlayerPrefs.SetString(KEY_EXTRACTED_ZIP_FILENAME, name);
		}
		public void ClearLatestExtractedZipFileName() {
			PlayerPrefs.DeleteKey(KEY_EXTRACTED_ZIP_FILENAME);
		}

		/// <summary>
		/// Returns empty when the file is missing; otherwise it returns the MD5 of the file, read
		/// through a 100000-byte buffer, as "android_" plus 32 uppercase hex digits with the dashes
		/// removed.
		/// </summary>
		public static string GetChecksum(string filePath)
		{
			if (!File.Exists(filePath)) {
				return string.Empty;
			}
			using (var bs = new BufferedStream(File.OpenRead(filePath), 100000))
			{
				MD5CryptoServiceProvider sha = new MD5CryptoServiceProvider();
				byte[] hash = sha.ComputeHash(bs);
                return "android_" + System.BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}

        /// <summary>
        /// Coroutine: when the cached zip exists and matches the expected checksum, it only records
        /// the zip name and ends without any request.
        /// </summary>
        public IEnumerator DownloadData() {
            Logger.Log(Application.temporaryCachePath);
            var path = Application.temporaryCachePath + "/" + 
                GetLocalZipFileName();
            if (File.Exists(path) && 
                    GetZipFileCheckSum() == GetChecksum(path)) 
            {
                Logger.Log(GetZipFileCheckSum());
                Logger.Log(GetChecksum(path));
                SetLatestDownloadZipFileName(GetZipFileName());
                yield break;
            }
            // Both marks are cleared before fetching, so an interrupted download or an older
            // extraction cannot pass the name checks in ValidateDownloadData or ExtractZipData.
            ClearLatestDownloadZipFileName();
            ClearLatestExtractedZipFileName();
            Server = ServerHelper.GetServer(GetZipFileUrl());
            yield return Singleton<G>.Instance.StartCoroutine(Server.GetData(() => {
                if (!string.IsNullOrEmpty(Server.www.error)) {
                    Logger.Log(Server.www.error);
                    // The popup callback restarts this whole coroutine, so each confirmation makes
                    // a fresh attempt from the checksum test.
                    PopupArea.Instance.Show(Server.www.error, () => 
                        Singleton<G>.Instance.StartCoroutine(DownloadData())
                    );
                } else {
                    NGUITools.Save(GetLocalZipFileName(), Server.www.bytes);
                    // The saved file is checksummed again; a mismatch or a missing file sets
                    // ReInit on Singleton<G>.Instance, and the download name is recorded in both
                    // cases.
                    if (!File.Exists(path) || GetZipFileCheckSum() != GetChecksum(path)) {
                        Singleton<G>.Instance.ReInit = true;
                    }
                    SetLatestDownloadZipFileName(GetZipFileName());
                }
            }));
        }
        /// <summary>
        /// True when the cached zip exists and the recorded download name equals the current URL
        /// name; the file's checksum is not recomputed here.
        /// </summary>
        public bool ValidateDownloadData() {
            string path = Application.temporaryCachePath + "/" + GetLocalZipFileName();
            if (!File.Exists(path)) {
                return false;
            }
            if (GetLatestDownloadZipFileName() != GetZipFileName()) {
                return false;
            }
            return true;
        }
        public IEnumerator ExtractZipData() {
            if (GetLatestExtractedZipFileName() == GetZipFileName()) {
                yield break;
            }
            Server = null;
            ExtractZipEntryCount = 0;
            Overlayer.Instance.ConnectOverlayActive(true);
            // Any exception is logged and sets ReInit instead of escaping; the extracted mark is
            // written only after the loop finishes, so a failed run is redone next time.
            try {
                string zipFilePath = Application.temporaryCachePath + "/" +
                    GetLocalZipFileName();
                using (var stream = new ZipInputStream(File.OpenRead(zipFilePath)))
                {
                    ZipEntry theEntry;
                    while ((theEntry = stream.GetNextEntry()) != null)
                    {
                        Logger.Log(theEntry.Name);
                        if (theEntry.Name != string.Empty)
                        {
                            string savePath = Application.temporaryCachePath + 
                                    "/" + theEntry.Name;
                            // Entries whose resolved path leaves the cache folder, such as "../x",
                            // are logged and skipped.
                            if (!IsInsideDirectory(Application.temporaryCachePath, savePath))
                            {
                                Logger.Log("Skip zip entry outside cache path: " + theEntry.Name);
                                continue;
                            }
                            using (FileStream streamWriter = File.Create(savePath))
                            {
                                // Copies in 1024-byte chunks until Read returns 0, which
                                // ZipInputStream does at the end of the current entry, not the end
                                // of the archive.
                                int size = 1024;
                                byte[] data = new byte[1024];
                                while (true)
                                {
                                    size = stream.Read(data, 0, data.Length);
                                    if (size > 0)
                                        streamWriter.Write(data, 0, size);
                                    else
                                        break;
                                }
                            }
                            ExtractZipEntryCount ++;
                        }
                    }
                }
                SetLatestExtractedZipFileName(GetZipFileName());
            } catch(Exception ex) {
                Logger.Log(ex.ToString());
                Logger.Log("Zip Exception");
                Singleton<G>.Instance.ReInit = true;
            }
            // Placed after the catch so the overlay is turned off on both success and failure.
            Overlayer.Instance.ConnectOverlayActive(false);
            yield break;
        }

        /// <summary>
        /// Normalizes both paths and adds one separator to the base, so "/cache/a.bin" is inside
        /// "/cache" while "/cache2/a.bin" is not; the ordinal comparison treats any case difference
        /// as outside.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string basePath = Path.GetFullPath(baseDir).TrimEnd(
                Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Checks the texture cache for each entry the scene needs, plus
        /// "&lt;MaterialName&gt;_AlphaTex" when MaskTextureName is set, and returns false at the
        /// first missing key.
        /// </summary>
        public bool EndLoadBaseTextures(SceneInfoStructure sceneInfo)
        {
            foreach(var item in GetAllTextureInfos()) {
                if (!item.IsRequiredInScene(sceneInfo)) {
                    continue;
                }
                
                if( !Singleton<G>.Instance.TextureCache.ContainsKey(item.MaterialName) ) 
                {
                    return false;
                }
                if (!string.IsNullOrEmpty(item.MaskTextureName)
                    && !Singleton<G>.Instance.TextureCache.ContainsKey(item.MaterialName + "_AlphaTex")) 
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Evicts both keys of entries the scene does not need; for needed entries not yet cached,
        /// it opens the bundle file from the cache folder and stores its textures.
        /// </summary>
        public void LoadBaseTextures(SceneInfoStructure sceneInfo)
        {
            foreach(var item in GetAllTextureInfos()) {
                
                if(!item.IsRequiredInScene(sceneInfo)) 
                {
                    if(Singleton<G>.Instance.TextureCache.ContainsKey(item.MaterialName) ) 
                    {
                        Singleton<G>.Instance.TextureCache.Remove(item.MaterialName);
                    }
                    if (!string.IsNullOrEmpty(item.MaskTextureName) 
                        && Singleton<G>.Instance.TextureCache.ContainsKey(item.MaterialName + "_AlphaTex") ) 
                    {
                        Singleton<G>.Instance.TextureCache.Remove(item.MaterialName + "_AlphaTex");
                    }
                }else {
                    Logger.Log(item);
                    
                    if( !Singleton<G>.Instance.TextureCache.ContainsKey(item.MaterialName) ) 
                    {
                        Logger.Log("end load :" + item.MaterialName);
                        string path = Application.temporaryCachePath + "/" + item.GetAssetBundleFileName();
                        Logger.Log(path);
                        AssetBundle assetBundle = AssetBundle.CreateFromFile(path);
                        if( assetBundle != null ) {
                            Singleton<G>.Instance.TextureCache[item.MaterialName] = assetBundle.mainAsset as Texture2D;
                            if (!string.IsNullOrEmpty(item.MaskTextureName)) {
                                Singleton<G>.Instance.TextureCache[item.MaterialName + "_AlphaTex"] = assetBundle.Load(item.MaskTextureName) as Texture2D;
                            }
                            Logger.Log(Singleton<G>.Instance.TextureCache[item.MaterialName]);
                            
                            // Unload(false) releases the bundle but keeps the textures already
                            // loaded from it, so the cache entries stay usable.
                            assetBundle.Unload(false);
                        }
                    }
                }
            }
        }
    }
}
