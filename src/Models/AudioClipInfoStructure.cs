/*
 * Holds one audio clip's catalogue entry and derives names from it: ResourceFileKey strips the
 * "Assets/Resources/" prefix and ".mp3" from the path, and each bundle name adds a platform suffix
 * to an "@GroupId@BundleAssetId" base.
 */
using UnityEngine;

namespace Models
{
	using Utility;

	public class AudioClipInfoStructure
	{
		public AudioClipInfoStructure()
		{
		}
		public string AudioClipPath { get; set; }
		public int Version { get; set; }
		public string BundleAssetId { get; set; }
		public string GroupId { get; set; }

		public string ResourceFileKey {
			get {
				return AudioClipPath.Replace("Assets/Resources/", string.Empty).Replace(".mp3", string.Empty);
			}
		}
		public string AssetBundleFileBase {
			get {
				// GroupId "G1" and BundleAssetId "x7" give "@G1@x7"; a null part formats as empty.
				return string.Format("@{0}@{1}", GroupId, BundleAssetId);
			}
		}
		public string AssetBundleFileNameiPhone {
			get {
				return AssetBundleFileBase + ".iPhone.unity3d";
			}
		}
		public string AssetBundleFileNameAndroid {
			get {
				return AssetBundleFileBase + ".Android.unity3d";
			}
		}
		public string GetAssetBundleFileName()
		{
            return AssetBundleFileNameAndroid;
		}
		public static string GetLoadDirPath()
		{
			return "Assets/Resources/Sound";
		}
	}
}
