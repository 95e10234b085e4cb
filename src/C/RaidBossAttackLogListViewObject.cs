/*
 * Renders one row of a raid boss attack log from a member record: the player's name and level, the
 * leader card's level and rarity icon, a friend marker, and either a not-yet-acted message or the
 * total damage. Init stores the record and UpdateView reads it, so Init must come first. The
 * leader thumbnail loads asynchronously, and the card level and rarity icon are switched on only
 * once the texture arrives.
 */
using UnityEngine;
using C.Object;
using Models;
using Utility;
using Utility.Server;

namespace C
{
	public class RaidBossAttackLogListViewObject : ListObjectBase
	{
		public GameObject go_UserName;
		public GameObject go_UserLevel;
		
		public GameObject go_LeaderUcardLevel;
		public GameObject go_LeaderUcardImage;
		public GameObject go_LoadingLeaderUcardImage;
		public GameObject go_LeaderUcardRareIcon;
		
		public GameObject go_AttackInfo;
		public GameObject go_IconFriend;
		public GameObject go_btn_showDetail;
		
		protected RaidBossBattleMemberStructure Structure;
		
		public void Init(RaidBossBattleMemberStructure st)
		{
			Structure = st;
		}
		
		public RaidBossBattleMemberStructure GetStructure()
		{
			return Structure;
		}
		
		public void UpdateView()
		{
			UpdateText(go_UserLevel, string.Format("LV：[ffff99]{0}", Structure.CachedUser.Level));
			UpdateText(go_UserName, Structure.CachedUser.Nickname);
			
			UpdateText(go_LeaderUcardLevel, string.Format("LV：{0}", Structure.CachedUser.LeaderUcard.Level));
			
			var sprite = Structure.CachedUser.LeaderUcard.Card.Rank.RateUcardSpriteName;
			go_LeaderUcardRareIcon.GetComponent<UISprite>().spriteName = sprite;
			
			updateAttackInfo();
			updateImage();
			
			// The friend icon is only switched on in this class, never off.
			if(Structure.CachedUser.IsFriend)
			{
				go_IconFriend.SetActive(true);
			}
		}
		
		public void updateAttackInfo()
		{
			var info = string.Empty;
			
			// A battle count of zero shows the not-acted text instead of damage, whatever
			// TotalDamage holds.
			if(Structure.BattleCount == 0)
			{
				info = "[ffff99]未行動";
			}
			else
			{
				info = string.Format("総ダメージ：[ffff99]{0}",Structure.TotalDamage);
			}
			
			UpdateText(go_AttackInfo, info);
		}
		
		/// <summary>
		/// When there is no image info, or the texture arrives null, the loading placeholder stays
		/// visible; a successful load swaps the placeholder for the thumbnail and then shows the
		/// level and rarity icon.
		/// </summary>
		public void updateImage()
		{
			var info = Structure.CachedUser.LeaderUcard.Card.Image128x128AbInfo;
			if(info == null)
				return;
			
			var request = new AssetBundleRequestManager<Texture2D>(info);
			request.SetCallback((Texture2D texture) => {
				if(texture == null)
					return;
				
				go_LoadingLeaderUcardImage.SetActive(false);
				SetUITexture(go_LeaderUcardImage, texture);
				go_LeaderUcardLevel.SetActive(true);
				go_LeaderUcardRareIcon.SetActive(true);
			});
			
			G.Instance.StartCoroutine(request.Load());
		}
	}
}
