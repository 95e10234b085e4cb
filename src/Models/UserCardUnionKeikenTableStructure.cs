/*
 * Defines a row type for a level-keyed table with five rank columns and eleven Sozai-style
 * columns, read from DataThird on Singleton<G>.Instance. SameValue compares rows field by field.
 * Get finds a row by level key through BinarySearchFromList, and GetKeikenByLevel maps a type
 * string to one column.
 */
using System.Collections.Generic;

namespace Models
{
	public class UserCardUnionKeikenTableStructure : BaseStructure
	{
public UserCardUnionKeikenTableStructure() {}
public int Rank1Keiken { get; set; }
public int Rank2Keiken { get; set; }
public int Rank3Keiken { get; set; }
public int Rank4Keiken { get; set; }
public int Rank5Keiken { get; set; }
public int Sozai2Keiken { get; set; }
public int Sozai3Keiken { get; set; }
public int Sozai4Keiken { get; set; }
public int NSozai2Keiken { get; set; }
public int NSozai3Keiken { get; set; }
public int NSozai4Keiken { get; set; }
public int NSozai5Keiken { get; set; }
public int ASozaiKeiken { get; set; }
public int BSozaiKeiken { get; set; }
public int CSozaiKeiken { get; set; }
public int DSozaiKeiken { get; set; }
//UserCardUnionKeikenTableStructure (KeikenTable)

		public static bool SameValue(UserCardUnionKeikenTableStructure x, UserCardUnionKeikenTableStructure y)
		{
			// Null handling matches the skill table: both null is equal and one null is unequal;
			// then all sixteen int fields are checked in declaration order, stopping at the first
			// difference.
			if ( x == null && y == null )
				return true;
			
			if ( x == null || y == null )
				return false;
			
			if ( x.Rank1Keiken != y.Rank1Keiken ) return false;
			if ( x.Rank2Keiken != y.Rank2Keiken ) return false;
			if ( x.Rank3Keiken != y.Rank3Keiken ) return false;
			if ( x.Rank4Keiken != y.Rank4Keiken ) return false;
			if ( x.Rank5Keiken != y.Rank5Keiken ) return false;
			if ( x.Sozai2Keiken != y.Sozai2Keiken ) return false;
			if ( x.Sozai3Keiken != y.Sozai3Keiken ) return false;
			if ( x.Sozai4Keiken != y.Sozai4Keiken ) return false;
			if ( x.NSozai2Keiken != y.NSozai2Keiken ) return false;
			if ( x.NSozai3Keiken != y.NSozai3Keiken ) return false;
			if ( x.NSozai4Keiken != y.NSozai4Keiken ) return false;
			if ( x.NSozai5Keiken != y.NSozai5Keiken ) return false;
			if ( x.ASozaiKeiken != y.ASozaiKeiken ) return false;
			if ( x.BSozaiKeiken != y.BSozaiKeiken ) return false;
			if ( x.CSozaiKeiken != y.CSozaiKeiken ) return false;
			if ( x.DSozaiKeiken != y.DSozaiKeiken ) return false;
			
			return true;
		}

		//function
		public static int GetKeikenByLevel(string type, int level) {
			// The key is the level as decimal text, so level 10 searches for "10"; an unmatched
			// type string, including one in different case such as "Rank1", returns 0.
			UserCardUnionKeikenTableStructure st = UserCardUnionKeikenTableStructure.Get(level.ToString());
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
			else if (type == "sozai2") {
				return st.Sozai2Keiken;
			}
			else if (type == "sozai3") {
				return st.Sozai3Keiken;
			}
			else if (type == "sozai4") {
				return st.Sozai4Keiken;
			}
			else if (type == "n_sozai2") {
				return st.NSozai2Keiken;
			}
			else if (type == "n_sozai3") {
				return st.NSozai3Keiken;
			}
			else if (type == "n_sozai4") {
				return st.NSozai4Keiken;
			}
			else if (type == "n_sozai5") {
				return st.NSozai5Keiken;
			}
			else if (type == "a_sozai") {
				return st.ASozaiKeiken;
			}
			else if (type == "b_sozai") {
				return st.BSozaiKeiken;
			}
			else if (type == "c_sozai") {
				return st.CSozaiKeiken;
			}
			else if (type == "d_sozai") {
				return st.DSozaiKeiken;
			}
			else {
				return 0;
			}
		}
		/// <param name="key">Key.</param>
		public static UserCardUnionKeikenTableStructure Get(string key)
		{
			// Same lookup as the skill table's Get; rows are found only while the list from All
			// stays sorted by the key the binary search compares.
			var list = UserCardUnionKeikenTableStructure.All();
			var model = BinarySearchFromList<UserCardUnionKeikenTableStructure>(list, key);
			return model;
		}
		public static List<UserCardUnionKeikenTableStructure> All()
		{
			return Utility.Singleton<Utility.G>.Instance.DataThird.St.UserCardUnionKeikenTables;
		}
	}
}
