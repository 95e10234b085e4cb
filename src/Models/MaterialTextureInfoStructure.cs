/*
 * Describes one material's texture entry and derives its asset bundle file name the same way audio
 * entries do, as "@GroupId@BundleAssetId" plus a platform suffix. IsRequiredInScene decides which
 * entries LocalData loads into, or evicts from, the texture cache.
 */
using UnityEngine;

namespace Models
{
	using Utility;

	public class MaterialTextureInfoStructure
	{
		public MaterialTextureInfoStructure()
		{
		}
		public string MaterialPath { get; set; }
		public string MaterialName { get; set; }
		public string TexturePath { get; set; }
		public int TextureHeight { get; set; }
		public int TextureWidth { get; set; }
		public int Version { get; set; }
		public string BundleAssetId { get; set; }
		public string GroupId { get; set; }
		public string MaskTexturePath { get; set; }
		public string MaskTextureName { get; set; }
		public string ShaderName { get; set; }
		public string AssetBundleFileBase {
			get {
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
        
        /// <summary>
        /// Decides on the bundle base alone: for the three tutorial bases it returns true until
        /// EndTutorial is set on Singleton&lt;G&gt;.Instance.User.St, and it returns true for every
        /// other entry.
        /// </summary>
        public bool IsRequiredInScene(SceneInfoStructure sceneInfo) {
            if (
                AssetBundleFileBase == 
                    "@InitTutorial@_TutorialParts" ||
                AssetBundleFileBase == 
                    "@InitTutorial@_OpBG" ||
                AssetBundleFileBase == 
                    "@InitTutorial@_OpImage") {
                if (Singleton<G>.Instance.User.St.EndTutorial) {
                    return false;
                }
                return true;
            }
            return true;
        }

		public static string GetLoadDirPath()
		{
			return "Assets/Resources/Atlas";
		}
	}
}
