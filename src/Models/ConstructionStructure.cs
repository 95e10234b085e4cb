/*
 * Static game data for constructions, facility scenery, expand missions and level and material
 * tables comes from G.Instance.DataThird.St, while per-player state comes from G.Instance.User.St
 * and the user facility lists. ConstructionStructure.CanBuild and
 * UserConstructionStructure.CanLevelUp check the player's items and gold against
 * ConstructionMaterialTableStructure rows. CanLevelUp finds its gold cost through
 * ConstructionLevelTableStructure.GetRecord. UserExpandStructure gathers these per-facility checks
 * into yes/no answers across every facility the player holds. Each SameValue helper compares only
 * a chosen subset of fields, and restriction queries are passed to a new RestrictionHandler built
 * on each call.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using LitJson;

using Models.Util;
using Utility;

using System;

namespace Models {

	/// <summary>
	/// Master-data row for one buildable construction, with its build (expand) cost, level-up
	/// settings and where it sits inside its facility.
	/// </summary>
	public class ConstructionStructure : BaseStructure {
		public string Name { get; set; }
		public string Desc { get; set; }
		public string TopVisualAbInfoKey { get; set; }
		public string Imege140x140AbInfoKey { get; set; }
		public string Imege300x280AbInfoKey { get; set; }
		public List<string> EffectiveIds { get; set; }
		public string EffectiveIcon { get; set; }
		/// <summary>
		/// Must hold "X" and "Y" keys; GetPosition reads both and throws KeyNotFoundException if
		/// either is absent.
		/// </summary>
		public Dictionary<string,double> PositionDict { get; set; }
		public List<ConstructionMaterialTableStructure> ExpandItemsList { get; set; }
		public List<ConstructionMaterialTableStructure> LevelUpItemsList { get; set; }
		public int ExpandGold { get; set; }
		public int LevelUpGold { get; set; }
		public int MaxLevel { get; set; }
		public List<RestrictionData> Restrictions { get; set; }
		public double UcardLevelContributionToEffectFactor { get; set; }
		public double ConstructionLevelContributionToEffectFactor { get; set; }
		public Dictionary<string,double> AssignedDemonPositionDict { get; set; }
		public float Height { get; set; }
		/// <summary>
		/// Adds this construction's X/Y offset to the position of the facility that lists it. If no
		/// facility's ConstructionsIds contains this Id, GetFacility returns null and the call
		/// fails, so every construction must belong to a facility. Example: offset (10, 5) in a
		/// facility at (100, 200) gives (110, 205).
		/// </summary>
		public Vector2 GetPosition() {
			return new Vector2((float)PositionDict["X"], (float)PositionDict["Y"])
				+ GetFacility().GetPosition();
		}
		/// <summary>
		/// Read straight from AssignedDemonPositionDict, without adding the facility position, so
		/// the caller supplies the base point.
		/// </summary>
		public Vector2 GetAssignedDemonRelativePosition() {
			return new Vector2((float)AssignedDemonPositionDict["X"], (float)AssignedDemonPositionDict["Y"]);
		}
		/// <summary>
		/// Looks up the level-table row for this Id at the given level and returns its Gold, not
		/// the LevelUpGold property. A row must exist for that level, because a null record is
		/// dereferenced here.
		/// </summary>
		public int GetLevelUpGold(int currentLevel) {
			return ConstructionLevelTableStructure.GetRecord(Id, currentLevel).Gold;
		}
		/// <summary>
		/// Checks in this order: a user exists, every non-null build material is held in the
		/// required amount, gold covers ExpandGold, and all restrictions are cleared. The first
		/// failed check returns false.
		/// </summary>
		public bool CanBuild()
		{
			UserStructure user = G.Instance.User.St;
			if(user == null) {
				return false;
			}
			
			//素材がない場合
			List<ConstructionMaterialTableStructure> list = ExpandItemsList.FindAll(delegate(ConstructionMaterialTableStructure data) {
				return data != null;
			});
			if (list != null)
			{
				// Holding none of a required item counts as failing, the same as holding too few.
				// Example: needing 3 and holding 2 fails, and needing 3 and holding 3 passes.
				foreach(ConstructionMaterialTableStructure d in list)
				{
					UserItemStructure item = user.GetUitem(d.ItemId);
					if(item == null) {
						return false;
					}
					if(item.Num < d.Num) {
						return false;
					}
				}
			}
			
			// お金が足りない
			if(user.Gold < ExpandGold) {
				return false;
			}
			
			// Restrictions are checked last, so the item and gold checks alone decide the result
			// whenever they fail.
			if (AllRestrictionIsCleared(G.Instance.User.St) == false) {
				return false;
			}
			
			return true;
		}
		/// <summary>
		/// Linear scan for the first facility whose ConstructionsIds includes this Id; returns null
		/// when there is no facility table or no match.
		/// </summary>
		public FacilityStructure GetFacility() {
			List<FacilityStructure> all = FacilityStructure.All();
			if(all == null) {
				return null;
			}
			return all.Find(delegate(FacilityStructure facility) {
				return facility.ConstructionsIds.Contains(Id);
			});
		}
		
		/// <summary>
		/// Each restriction query builds a fresh RestrictionHandler over Restrictions, so later
		/// changes to the list are seen on the next call.
		/// </summary>
		public List<RestrictionBase> GetAllRestrictions() {
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}
		public bool AllRestrictionIsCleared(UserStructure user) {
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}
		
		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
		}
		
		public T GetRestrictionOf<T>() where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
		}
		
		public static List<ConstructionStructure> All () {
			return G.Instance.DataThird.St.Constructions;
		}
		
		/// <summary>
		/// Linear search by Id over the whole construction table; null when the table is missing or
		/// the id is not found.
		/// </summary>
		public static ConstructionStructure Get(string id) {
			List<ConstructionStructure> all = All();
			if(all == null) {
				return null;
			}
			return all.Find(delegate(ConstructionStructure construction) {
				return construction.Id == id;
			});
		}
		
		/// <summary>
		/// Two nulls count as equal, and one null counts as unequal. Only Name, both gold costs,
		/// EffectiveIds and both material lists are compared, so differences in position,
		/// restrictions, images or MaxLevel are ignored.
		/// </summary>
		public static bool SameValue(ConstructionStructure x, ConstructionStructure y)
		{
			if (x == null && y == null) {
				return true;
			}
			if (x == null && y != null) {
				return false;
			}
			if (x != null && y == null) {
				return false;
			}
			
			if (x.Name != y.Name) {
				return false;
			}
			
			if (x.ExpandGold != y.ExpandGold) {
				return false;
			}
			
			if (x.LevelUpGold != y.LevelUpGold) {
				return false;
			}

			// List comparison is by position, so ["a","b"] and ["b","a"] differ, and a null list
			// never equals an empty list.
			if (x.EffectiveIds != null && y.EffectiveIds != null) {
				if (x.EffectiveIds.Count != y.EffectiveIds.Count) {
					return false;
				}
				for (int i = 0; i < x.EffectiveIds.Count; i++) {
					if (x.EffectiveIds[i] != y.EffectiveIds[i]) {
						return false;
					}
				}
			} else if (x.EffectiveIds != null || y.EffectiveIds != null) {
				return false;
			}
			
			if (x.ExpandItemsList != null && y.ExpandItemsList != null) {
				if (x.ExpandItemsList.Count != y.ExpandItemsList.Count) {
					return false;
				}
				for (int i = 0; i < x.ExpandItemsList.Count; i++) {
					if (ConstructionMaterialTableStructure.SameValue(x.ExpandItemsList[i], y.ExpandItemsList[i]) == false) {
						return false;
					}
				}
			} else if (x.ExpandItemsList != null || y.ExpandItemsList != null) {
				return false;
			}
			
			if (x.LevelUpItemsList != null && y.LevelUpItemsList != null) {
				if (x.LevelUpItemsList.Count != y.LevelUpItemsList.Count) {
					return false;
				}
				for (int i = 0; i < x.LevelUpItemsList.Count; i++) {
					if (ConstructionMaterialTableStructure.SameValue(x.LevelUpItemsList[i], y.LevelUpItemsList[i]) == false) {
						return false;
					}
				}
			} else if (x.LevelUpItemsList != null || y.LevelUpItemsList != null) {
				return false;
			}
			
			return true;
		}
		
	}
	
	/// <summary>
	/// Scenery asset keys live in static properties shared by all instances; each getter resolves
	/// one key through AssetBundleInfoStructure.Get.
	/// </summary>
	public class FacilityFieldStructure : BaseStructure { 
		
		public static string ImageBackgroundAbInfoKey { get; set; }
		public static string ImageSkyAbInfoKey { get; set; }
		public static string ImageCloudAbInfoKey { get; set; }
		public static string ImageDistantViewAbInfoKey { get; set; }
		public static string ImageBoardAbInfoKey { get; set; }
		public static string ImagePlazaAbInfoKey { get; set; }
		public static string ImageFenceAbInfoKey { get; set; }
		public static string ImageDropItemAtlasAbInfoKey { get; set; }
		public static string ImageDistantGroundAbInfoKey { get; set; }
		public static string ImageNearGroundAbInfoKey { get; set; }
		
		public static AssetBundleInfoStructure GetBackgroundAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageBackgroundAbInfoKey);
		}
		
		public static AssetBundleInfoStructure GetSkyAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageSkyAbInfoKey);
		}
		
		public static AssetBundleInfoStructure GetCloudAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageCloudAbInfoKey);
		}
		
		public static AssetBundleInfoStructure GetDistantViewAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageDistantViewAbInfoKey);
		}
		
		public static AssetBundleInfoStructure GetPlazaAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImagePlazaAbInfoKey);
		}
		
		public static AssetBundleInfoStructure GetBoardAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageBoardAbInfoKey);
		}
		
		public static AssetBundleInfoStructure GetFenceAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageFenceAbInfoKey);
		}
		
		/// <summary>
		/// Uses a fixed literal key rather than ImageDropItemAtlasAbInfoKey.
		/// </summary>
		public static AssetBundleInfoStructure GetDropItemAtlasAbInfo() {
			return AssetBundleInfoStructure.Get("@Sprites@_dropItem");
		}
		
		/// <summary>
		/// Returns the text after the last '@'. Example: "a@b@c" gives "c", and a key with no '@'
		/// gives the whole string because LastIndexOf returns -1 and Substring(0) copies
		/// everything. A null key throws.
		/// </summary>
		public static string ExtractSpriteName(string assetBundleKey) {
			int idx = assetBundleKey.LastIndexOf('@');
			return assetBundleKey.Substring(idx + 1);
		}
		
		public static AssetBundleInfoStructure GetDistantGroundAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageDistantGroundAbInfoKey);
		}
		
		public static AssetBundleInfoStructure GetNearGroundAssetBundleInfo() {
			return AssetBundleInfoStructure.Get(ImageNearGroundAbInfoKey);
		}
		
	}
	
	/// <summary>
	/// Player-wide expand data: owned facilities, their summed effects and the ids of mission
	/// rewards already collected.
	/// </summary>
	public class UserExpandStructure : BaseStructure {
		
		public List<UserFacilityStructure> Ufacilities { get; set; }
		
		public Dictionary<string,double> FacilitiesEffect { get; set; }
		
		public List<string> RewardedMissionIds { get; set; }
		
		/// <summary>
		/// Returns the first facility with a matching FacilityId, or null. Ufacilities must not be
		/// null.
		/// </summary>
		public UserFacilityStructure GetUfacilityById(string id) {
			
			for(int i=0; i<Ufacilities.Count; ++i) {
				if(Ufacilities[i].FacilityId == id) {
					return Ufacilities[i];
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Flattens every facility's ExpandedConstructionIds into one list in facility order;
		/// duplicates across facilities are kept.
		/// </summary>
		public List<string> GetExpandedConstructionIds() {
			List<string> ids = new List<string>();
			for (int i=0; i<Ufacilities.Count; ++i) {
				ids.AddRange(Ufacilities[i].ExpandedConstructionIds);
			}
			return ids;
		}
		
		/// <summary>
		/// True as soon as any built construction in any facility passes CanLevelUp. Each
		/// facility's ExpandedUconstructions must be non-null.
		/// </summary>
		public bool CanLevelUpConstruction() {
			for(int i = 0; i < Ufacilities.Count; i++) {
				List<UserConstructionStructure> list = Ufacilities[i].ExpandedUconstructions;
				for(int j = 0; j < list.Count; j++) {
					if(list[j].CanLevelUp()) {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Looks for a construction that no facility has built yet and that passes CanBuild. The
		/// expanded-id list is built once before the loop, so each check is a List.Contains scan.
		/// </summary>
		public bool CanBuildConstruction() {
			List<ConstructionStructure> structs = ConstructionStructure.All();
			List<string> expandedIds = GetExpandedConstructionIds();
			
			for(int i=0; i<structs.Count; ++i) {
				ConstructionStructure cons = structs[i];
				if(!expandedIds.Contains(cons.Id) &&
					cons.CanBuild()) {
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// The menu string picks the test: "CanUpwell" asks whether any facility is ready to
		/// harvest, and "FinishConstructionBuild" asks whether any build timer has finished. Any
		/// other value returns false.
		/// </summary>
		public bool CheckAllUfacility(string menu) {
			for(int i=0; i<Ufacilities.Count; ++i) {
				if(menu == "CanUpwell" && Ufacilities[i].CanUpwell()) {
					return true;
				}
				if(menu == "FinishConstructionBuild" && Ufacilities[i].IsDoneExpand()) {
					return true;
				}
			}
			
			return false;
		}
	}
	
	/// <summary>
	/// One player facility: its level, assigned card, current build timer (ExpandDt), harvest timer
	/// (UpwellDt) and the constructions built in it.
	/// </summary>
	public class UserFacilityStructure : BaseStructure {
		public string FacilityId { get; set; }
		public string UcardKey { get; set; }
		public int Level { get; set; }
		public UtilTime ExpandStartDt { get; set; }
		public UtilTime ExpandDt { get; set; }
		public string ConstructionKey { get; set; }
		public string ExpandConstructionId { get; set; }
		public List<string> ExpandedConstructionIds { get; set; }
		public List<Effective> ConstructionEffect { get; set; }
		public UserConstructionStructure Uconstruction { get; set; }
		public List<UserConstructionStructure> ExpandedUconstructions { get; set; }
		public UtilTime UcardRemainedDt { get; set; }
		
		public UtilTime UpwellDt { get; set; }
		
		public List<RewardData> RewardData { get; set;}
		public string RewardType { get ;set; }
		
		/// <summary>
		/// Charges one gem per full block of EXPAND_FINISH_USE_JEM_MINUTES still left on the build
		/// timer, rounding down. Example: with 10-minute blocks and 3599 seconds left, 3599 / 600 =
		/// 5.99, which truncates to 5. With no timer, a finished timer or under one block left, the
		/// cost is 0.
		/// </summary>
		public int GetRequiredGemAmountToBuildImmediately() {
			
			int requiredGem = 0;
			
			if(ExpandDt != null) {
				TimeSpan span = ExpandDt.GetDateTime() - DateTime.Now;
				float leftSeconds = (float)span.TotalSeconds;
				if(leftSeconds > 0.0f) {
					// A zero minutes constant makes the divisor zero; float division then yields
					// infinity, which the int cast does not handle meaningfully.
					requiredGem = (int)(leftSeconds / new TimeSpan(0, ConstantsStructure.Get().EXPAND_FINISH_USE_JEM_MINUTES,0).TotalSeconds);
				}
			}
			
			return requiredGem;
		}
		
		/// <summary>
		/// The same rounding-down block calculation as the build cost, but on UpwellDt and
		/// UPWELL_FINISH_USE_JEM_MINUTES.
		/// </summary>
		public int GetRequiredGemAmountToHarvestImmediately() {
			
			int requiredGem = 0;
			
			if(UpwellDt != null) {
				TimeSpan span = UpwellDt.GetDateTime() - DateTime.Now;
				float leftSeconds = (float)span.TotalSeconds;
				if(leftSeconds > 0.0f) {
					requiredGem = (int)(leftSeconds / new TimeSpan(0, ConstantsStructure.Get().UPWELL_FINISH_USE_JEM_MINUTES,0).TotalSeconds);
				}
			}
			return requiredGem;
		}
		
		/// <summary>
		/// Ready only when a harvest time is set and lies strictly before DateTime.Now.
		/// </summary>
		public bool CanUpwell() {
			UtilTime nextHarvestTime = GetNextHarvestTime();
			if(nextHarvestTime == null) {
				return false;
			}
			if(nextHarvestTime.GetDateTime() < DateTime.Now) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Integer division drops the remainder, so 3599 seconds reports 59 minutes.
		/// </summary>
		public int GetMeantimeBetweenHarvestInMinute() {
			return ConstantsStructure.Get().UPWELL_REMAINED_EXPIRE_SECS / 60;
		}
		
		public UtilTime GetNextHarvestTime() {
			return UpwellDt;
		}
		
		public bool IsCurrentConstructionProducing() {
			FacilityStructure fs = GetFacility();
			if(fs == null) {
				return false;
			}
			return fs.IsUpwell();
		}
		
		public List<RewardData> GetCurrentReward() {
			return RewardData;
		}
		
		public FacilityStructure GetFacility() {
			return FacilityStructure.Get(FacilityId);
		}
		
		public ConstructionStructure GetCurrentConstruction() {
			return ConstructionStructure.Get(ConstructionKey);
		}
		
		public UserConstructionStructure GetCurrentUserConstruction() {
			return Uconstruction;
		}
		
		public bool IsUnderConstruction() {
			return ExpandDt != null;
		}
		
		/// <summary>
		/// Without a build timer this returns default(DateTime), the minimum value. IsDoneExpand
		/// checks IsUnderConstruction first, so that value never decides completion.
		/// </summary>
		public DateTime GetConstructionCompletionTime() {
			if (ExpandDt == null) {
				return new DateTime();
			}

			return ExpandDt.GetDateTime();
		}
		
		TimeSpan GetConstructionRemainTime() {
			
			DateTime completionTime = GetConstructionCompletionTime();
			TimeSpan remainedTime = completionTime - DateTime.Now;

			return remainedTime;
		}
		
		/// <summary>
		/// True only while a build timer exists and its completion time is now or past. A facility
		/// with no timer reports false, not done.
		/// </summary>
		public bool IsDoneExpand() {
			bool IsUnderConstruction = this.IsUnderConstruction();
			if(!IsUnderConstruction) {
				return false;
			}
			return IsUnderConstruction &&
				GetConstructionRemainTime() <= TimeSpan.Zero;
		}
		
		/// <summary>
		/// Virtual, so CachedUserFacilityStructure can resolve the card from a stored CardId
		/// instead of the user's card list.
		/// </summary>
		public virtual CardStructure GetAssignedCard() {
			UserCardStructure ucard = GetAssignedUserCard();
			if(ucard == null) {
				return null;
			}
			return ucard.Card;
		}
		
		public UserCardStructure GetAssignedUserCard() {
			if(string.IsNullOrEmpty(UcardKey)) {
				return null;
			}
			return G.Instance.User.St.GetUcard(UcardKey);
		}
		
		/// <summary>
		/// With no ConstructionEffect entries, the text depends on the facility id: "6" and "7"
		/// each map to a fixed format string, and any other id returns null. Otherwise, each
		/// effect's description is joined using the assigned card's type, or a null type when no
		/// card is assigned.
		/// </summary>
		public string GetEffectDescription() {

			string text = null;
			if (ConstructionEffect.Count <= 0) {
				//賞与施設は効果がなので、建造物施設の文言を使用
				FacilityStructure facility = GetFacility();
				if(facility.Id == "6") {
					text = C.FormatText.EXPAND_UPWELL_EFFECT_CARD;
				} else if(facility.Id == "7") {
					text = C.FormatText.EXPAND_UPWELL_EFFECT_MATERIAL;
				}
			}
			else {
				CardTypeStructure cardType = null;
				CardStructure card = GetAssignedCard();
				if (card != null){
					cardType = card.Type;
				}
				// text starts as null, and string concatenation treats null as empty, so the first
				// effect's text is not prefixed.
				foreach (Effective effect in ConstructionEffect) {
					text += effect.GetEffectDescription(cardType);
				}
			}
			return text;
		}

		/// <summary>
		/// Same as the parameterless version, but the effects come from a given construction's
		/// EffectiveIds, looked up in the Effective table. Null or empty ids are dropped first, and
		/// ids missing from the table are skipped. The result starts as an empty string rather than
		/// null.
		/// </summary>
		public string GetEffectDescription(ConstructionStructure construction) {
			string text = string.Empty;
			List<string> effectiveIds = new List<string> ();
			construction.EffectiveIds.ForEach (delegate(string id) {
								if(!string.IsNullOrEmpty(id)){
					effectiveIds.Add(id);
				}
			});
			if (effectiveIds.Count <= 0) {
				//賞与施設は効果がなので、建造物施設の文言を使用
				FacilityStructure facility = GetFacility();
				if(facility.Id == "6") {
					text = C.FormatText.EXPAND_UPWELL_EFFECT_CARD;
				} else if(facility.Id == "7") {
					text = C.FormatText.EXPAND_UPWELL_EFFECT_MATERIAL;
				}
			}
			else {
				CardTypeStructure cardType = null;
				CardStructure card = GetAssignedCard();
				if (card != null){
					cardType = card.Type;
				}
				// The full effect table is fetched once, and each id is then found by a linear
				// search.
				List<Effective> effectives = Effective.All ();
				foreach (string effectId in effectiveIds) {
					Effective effect = effectives.Find (delegate(Effective e) {
						return e.Id == effectId;
					});
					if(effect == null) {
						continue;
					}
					text += effect.GetEffectDescription(cardType);
				}
			}

			return text;
		}
		
		/// <summary>
		/// Compares only ExpandDt, Level, FacilityId and ExpandedConstructionIds, in that order.
		/// Card, harvest time and reward changes therefore do not make two records differ.
		/// </summary>
		public static bool SameValue(UserFacilityStructure x, UserFacilityStructure y)
		{
			if (x == null && y == null) {
				return true;
			}
			if (x == null && y != null) {
				return false;
			}
			if (x != null && y == null) {
				return false;
			}
			
			if (x.ExpandDt != y.ExpandDt) {
				return false;
			}
			
			if (x.Level != y.Level) {
				return false;
			}
			
			if (x.FacilityId != y.FacilityId) {
				return false;
			}

			if (x.ExpandedConstructionIds != null && y.ExpandedConstructionIds != null) {
				if (x.ExpandedConstructionIds.Count != y.ExpandedConstructionIds.Count) {
					return false;
				}
				for (int i = 0; i < x.ExpandedConstructionIds.Count; i++) {
					if (x.ExpandedConstructionIds[i] != y.ExpandedConstructionIds[i]) {
						return false;
					}
				}
			} else if (x.ExpandedConstructionIds != null || y.ExpandedConstructionIds != null) {
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// A player's built construction and its current level; level-up cost and materials are looked
	/// up from master data.
	/// </summary>
	public class UserConstructionStructure : BaseStructure {
		public string ConstructionId { get; set; }
		public int Level { get; set; }
		/// <summary>
		/// Holds the level-table row once it has been found. It is not refreshed when Level changes
		/// on this instance.
		/// </summary>
		ConstructionLevelTableStructure _requisitesForLevelUp;
		
		public ConstructionStructure GetConstruction() {
			return ConstructionStructure.Get(ConstructionId);
		}
		
		public int GetLevelUpGold() {
			ConstructionLevelTableStructure s = GetRequisitesForLevelUp();
			if(s == null) {
				// When no level row exists, the gold cost is 0. CanLevelUp treats a missing row as
				// not levelable.
				return 0;
			}
			return s.Gold;
		}
		
		/// <summary>
		/// Requires a user and a known construction, then every non-null level-up material held in
		/// the required amount, then a level row for the current Level whose Gold the user can
		/// afford. A missing level row means the construction cannot level up.
		/// </summary>
		public bool CanLevelUp()
		{
			UserStructure user = G.Instance.User.St;
			if(user == null) {
				return false;
			}
			
			ConstructionStructure construction = GetConstruction();
			if(construction == null) {
				return false;
			}
			
			//素材がない場合
			List<ConstructionMaterialTableStructure> list = construction.LevelUpItemsList.FindAll(delegate(ConstructionMaterialTableStructure data) {
				return data != null;
			});
			if (list != null)
			{
				// Holding none of an item fails, just as holding fewer than needed does.
				foreach(ConstructionMaterialTableStructure d in list)
				{
					UserItemStructure item = user.GetUitem(d.ItemId);
					if(item == null) {
						return false;
					}
					if(item.Num < d.Num) {
						return false;
					}
				}
			}
			
			// お金が足りない
			if(GetRequisitesForLevelUp() == null || user.Gold < GetLevelUpGold()) {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Only a found row is cached; a null result leaves the field null, so each call searches
		/// again until a row turns up.
		/// </summary>
		public ConstructionLevelTableStructure GetRequisitesForLevelUp() {
			if(_requisitesForLevelUp != null) {
				return _requisitesForLevelUp;
			}
			
			_requisitesForLevelUp = ConstructionLevelTableStructure.GetRecord(ConstructionId, Level);
			return _requisitesForLevelUp;
		}
		
	}

	/// <summary>
	/// Named restriction sets for expansion, found by key through IsKey; the restriction wrappers
	/// work the same way as on ConstructionStructure.
	/// </summary>
	public class ExpandRestrictionStructure : BaseStructure {
		public string Name { get; set; }
		
		public List<RestrictionData> Restrictions { get; set; }
		
		/// <summary>
		/// Returns the first entry whose IsKey matches, or null. All() must not return null, since
		/// foreach would throw.
		/// </summary>
		public static ExpandRestrictionStructure Get(string key) {
			foreach(ExpandRestrictionStructure data in All()) {
				if(data.IsKey(key)) {
					return data;
				}
			}
			return null;
		}
		
		public static List<ExpandRestrictionStructure> All() {
			return G.Instance.DataThird.St.ExpandRestriction;
		}
		
		public List<RestrictionBase> GetAllRestrictions() {
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}
		
		public bool AllRestrictionIsCleared(UserStructure user) {
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}
		
		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
		}
		
		public T GetRestrictionOf<T>() where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
		}
	}
	
	/// <summary>
	/// A user facility whose card comes from CardId in master data rather than from the user's card
	/// list.
	/// </summary>
	public class CachedUserFacilityStructure : UserFacilityStructure {
		public string CardId { get; set; }
		
		public override CardStructure GetAssignedCard() {
			if (!string.IsNullOrEmpty(CardId)) {
				return CardStructure.Get(CardId);
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Two cached facilities count as equal when their FacilityId matches; CardId and every
		/// other field are ignored.
		/// </summary>
		public static bool SameValue(CachedUserFacilityStructure x, CachedUserFacilityStructure y) {
			if (x == null && y == null) {
				return true;
			}
			if (x == null && y != null) {
				return false;
			}
			if (x != null && y == null) {
				return false;
			}
			
			if (x.FacilityId != y.FacilityId) {
				return false;
			}

			return true;
		}
	}
	
	/// <summary>
	/// One row per construction and level, giving the gold cost and material ids for levelling up
	/// from that level.
	/// </summary>
	public class ConstructionLevelTableStructure : BaseStructure { 
		public string ConstructionId { get; set; }
		public int ConstructionLevel { get; set; }
		public List<string> ConstructionMaterialIds { get; set; }
		public int Gold { get; set; }

		
		public static List<ConstructionLevelTableStructure> All() {
			return G.Instance.DataThird.St.ConstructionLevelTable;
		}
		
		/// <summary>
		/// Returns the first row with an exact match on both ConstructionLevel and ConstructionId,
		/// skipping null rows; null when there is none. Example: ("12", 3) matches only the row for
		/// construction "12" at level 3.
		/// </summary>
		public static ConstructionLevelTableStructure GetRecord(string constructionId, int currentLevel) {
			return All().Find( delegate (ConstructionLevelTableStructure record) {
				if(record == null) {
					return false;	
				}
				if(record.ConstructionLevel != currentLevel) {
					return false;
				}
				return record.ConstructionId == constructionId;
			});
		}

		/// <summary>
		/// Compares ConstructionId, Gold and, by position, ConstructionMaterialIds.
		/// ConstructionLevel is not compared.
		/// </summary>
		public static bool SameValue(ConstructionLevelTableStructure x, ConstructionLevelTableStructure y)
		{
			if (x == null && y == null) {
				return true;
			}
			if (x == null && y != null) {
				return false;
			}
			if (x != null && y == null) {
				return false;
			}
			if (x.ConstructionId != y.ConstructionId) {
				return false;
			}
			
			if (x.Gold != y.Gold) {
				return false;
			}
			
			if (x.ConstructionMaterialIds != null && y.ConstructionMaterialIds != null) {
				if (x.ConstructionMaterialIds.Count != y.ConstructionMaterialIds.Count) {
					return false;
				}
				for (int i = 0; i < x.ConstructionMaterialIds.Count; i++) {
					if (x.ConstructionMaterialIds[i] != y.ConstructionMaterialIds[i]) {
						return false;
					}
				}
			} else if (x.ConstructionMaterialIds != null || y.ConstructionMaterialIds != null){
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// One required material: an item id and how many of it are needed.
	/// </summary>
	public class ConstructionMaterialTableStructure : BaseStructure { 
		public string ItemId { get; set; }
		public int Num { get; set; }

		public static List<ConstructionMaterialTableStructure> All() {
			return G.Instance.DataThird.St.ConstructionMaterialTable;
		}
		
		/// <summary>
		/// Delegates to BinarySearchFromList over the full material table.
		/// </summary>
		public static ConstructionMaterialTableStructure Get(string key) {
			List<ConstructionMaterialTableStructure> structs = All();
			
			ConstructionMaterialTableStructure cons = BinarySearchFromList(structs, key);
			return cons;
		}
		
		/// <summary>
		/// Collects each distinct ItemId in order of first appearance, skipping null rows; the
		/// repeated inner scan makes this quadratic in table size.
		/// </summary>
		public static List<string> GetAllMaterialItemIds() {
			List<string> retList = new List<string>();
			List<ConstructionMaterialTableStructure> allStructure = All();
			foreach (ConstructionMaterialTableStructure eachData in allStructure) {
				if (eachData == null) {
					continue;
				}
				// The inner scan skips null or empty ids already in the result, so a null or empty
				// ItemId never finds a match and is added again for every row that has it.
				bool flag = false;
				foreach (string id in retList) {
					if (string.IsNullOrEmpty(id)) {
						continue;
					}
					if (id == eachData.ItemId) {
						flag = true;
						break;
					}
				}
				if (!flag) {
					retList.Add (eachData.ItemId);
				}
			}
			return retList;
		}
		
		/// <summary>
		/// Resolves the item on each read; setting it stores only the item's Id, and a null value
		/// throws.
		/// </summary>
		[NoExport]
		public ItemStructure Item
		{
			get { return ItemStructure.Get(ItemId); }
			set { ItemId = value.Id; }
		}


		/// <summary>
		/// Equal when both are null, or when Num and ItemId both match.
		/// </summary>
		public static bool SameValue(ConstructionMaterialTableStructure x, ConstructionMaterialTableStructure y)
		{
			if (x == null && y == null) {
				return true;
			}
			if (x == null && y != null) {
				return false;
			}
			if (x != null && y == null) {
				return false;
			}
			if (x.Num != y.Num) {
				return false;
			}
			if (x.ItemId != y.ItemId) {
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// One expand mission: rewards, display order, the restrictions that clear it and separate view
	/// restrictions.
	/// </summary>
	public class ExpandMissionStructure : BaseStructure {
		public static int STATUS_CAN_RECEIVE = 1;
		public static int STATUS_NOT_CLEAR = 2;
		public static int STATUS_CLEARED = 3;
		
		public string Name { get; set; }
		public string Desc { get; set; }
		public List<RewardData> RewardDatas { get; set; }
		public int Order { get; set; }
		public List<RestrictionData> Restrictions { get; set; }
		public List<RestrictionData> ViewRestrictions { get; set; }
		
		public static List<ExpandMissionStructure> All() {
			return G.Instance.DataThird.St.ExpandMission;
		}
		
		public static ExpandMissionStructure Get (string id) {
			List<ExpandMissionStructure> all = All();
			if(all == null) {
				return null;
			}
			return all.Find(delegate(ExpandMissionStructure expandMission) {
				return expandMission.Id == id;
			});
		}
		
		/// <summary>
		/// Converts every RewardData into a fresh RewardObject on each read, in list order;
		/// RewardDatas must not be null.
		/// </summary>
		[NoExport]
		public List<RewardObject> RewardObjects {
			get {
				int count = RewardDatas.Count;
				List<RewardObject> ret = new List<RewardObject>();
				for(int i=0; i<count; ++i) {
					RewardObject ro = RewardDatas[i].ToRewardObject();
					ret.Add(ro);
				}
				return ret;
			}
		}
		
		public List<RestrictionBase> GetAllRestrictions() {
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}
		
		public bool AllRestrictionIsCleared(UserStructure user) {
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}
		
		public List<RestrictionBase> GetAllViewRestrictions() {
			return new RestrictionHandler(ViewRestrictions).GetAllRestrictions();
		}
		
		public bool AllViewRestrictionIsCleared(UserStructure user) {
			return new RestrictionHandler(ViewRestrictions).AllRestrictionIsCleared(user);
		}
		
		/// <summary>
		/// Having already received the reward wins over being cleared. Received gives
		/// STATUS_CLEARED (3), cleared but not received gives STATUS_CAN_RECEIVE (1), and anything
		/// else gives STATUS_NOT_CLEAR (2).
		/// </summary>
		public int GetClearStatusNum(UserStructure user) {
			bool isReceived = user.IsReceivedExpandMissionReward(Id);
			bool isCleared = AllRestrictionIsCleared(user);
			if(isReceived) {
				return STATUS_CLEARED;
			} else if(isCleared) {
				return STATUS_CAN_RECEIVE;
			} else {
				return STATUS_NOT_CLEAR;
			}
		}
		
		/// <summary>
		/// joinner is passed to the handler's summary builder. An empty or null summary yields an
		/// empty string; otherwise a fixed heading line is put before it.
		/// </summary>
		public string GetRestrictionSummaryText(string joinner) {
			string summary = new RestrictionHandler(Restrictions).GetSummaryText(joinner);
			if(string.IsNullOrEmpty(summary)) {
				return string.Empty;
			} else {
				return string.Format("クリア条件\n{0}", summary);	
			}
		}
	}

}
