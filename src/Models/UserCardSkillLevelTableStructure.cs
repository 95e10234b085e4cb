/*
 * Defines a row type with five rank values keyed by level, read from DataThird on
 * Singleton<G>.Instance. Get finds a row by the level's string key through BinarySearchFromList,
 * and GetKeikenByLevel selects one column by a type string.
 */
using System.Collections.Generic;
using LitJson;

namespace Models
{
	/// <summary>
	/// スキル経験値テーブル
	/// </summary>
	public class UserCardSkillLevelTableStructure : BaseStructure
	{
public UserCardSkillLevelTableStructure() {}
public int Rank1Keiken { get; set; }
public int Rank2Keiken { get; set; }
public int Rank3Keiken { get; set; }
public int Rank4Keiken { get; set; }
public int Rank5Keiken { get; set; }
//UserCardSkillLevelTableStructure (KeikenTable)

		public static bool SameValue(UserCardSkillLevelTableStructure x, UserCardSkillLevelTableStructure y)
		{
			// Two nulls count as equal and one null as unequal; otherwise all five rank fields
			// must match, and fields from BaseStructure are not compared.
			if ( x == null && y == null )
				return true;
			
			if ( x == null || y == null )
				return false;
			
			if ( x.Rank1Keiken != y.Rank1Keiken ) return false;
			if ( x.Rank2Keiken != y.Rank2Keiken ) return false;
			if ( x.Rank3Keiken != y.Rank3Keiken ) return false;
			if ( x.Rank4Keiken != y.Rank4Keiken ) return false;
			if ( x.Rank5Keiken != y.Rank5Keiken ) return false;
			
			return true;
		}

		//function
		[NoExport]
		public static int MaxLevel {
			get {
				return ConstantsStructure.Get().USER_CARD_SKILL_MAX_LEVEL;
			}
		}
		/// <summary>
		/// Looks up the row for level.ToString(), so level 3 uses key "3", then returns the column
		/// named by type, "rank1" to "rank5"; any other type gives 0.
		/// </summary>
		public static int GetKeikenByLevel(string type, int level) {
			UserCardSkillLevelTableStructure st = UserCardSkillLevelTableStructure.Get(level.ToString());
			if (type == "rank1") {
				return st.Rank1Keiken;
			}
			else if (type == "rank2") {
				return st.Rank2Keiken;
			}
			else if (type == "rank3") {
				return st.Rank3Keiken;
			}
			else if (type == "rank4") {
				return st.Rank4Keiken;
			}
			else if (type == "rank5") {
				return st.Rank5Keiken;
			}
			else {
				return 0;
			}
		}
		/// <param name="key">Key.</param>
		public static UserCardSkillLevelTableStructure Get(string key)
		{
			// Binary search finds rows only while the list from All stays sorted by the key it
			// compares.
			var list = UserCardSkillLevelTableStructure.All();
			var model = BinarySearchFromList<UserCardSkillLevelTableStructure>(list, key);
			return model;
		}
		public static List<UserCardSkillLevelTableStructure> All()
		{
			return Utility.Singleton<Utility.G>.Instance.DataThird.St.UserCardSkillLevelTables;
		}
	}
}
