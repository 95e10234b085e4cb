using System.Collections.Generic;
using Utility;
namespace Models
{
	/// <summary>
	/// The position and scale lists are raw numbers from the master data, with no length checked
	/// here.
	/// </summary>
	public class MypageCharacterStructure : BaseStructure
	{
		public MypageCharacterStructure()
		{
		}

			/// <summary>
			/// Nameプロパティ
			/// </summary>
			/// <value>The name.</value>
		public string Name { get; set; }

			/// <summary>
			/// Spriteプロパティ
			/// </summary>
			/// <value>The sprite.</value>
		public string Sprite { get; set; }

			/// <summary>
			/// Restrictionプロパティ
			/// </summary>
			/// <value>The restriction.</value>
		public List<RestrictionData> Restriction { get; set; }

			///<summary>
			/// 立ち絵本体の移動情報
			///</summary>
		public List <float> BodyPos { get; set; }

			///<summary>
			/// 立ち絵顔(親密度up)用の移動情報
			///</summary>
		public List <float> FacePos { get; set; }

			///<summary>
			/// 立ち絵顔(親密度up)用の拡大率
			///</summary>
		public List <float> FaceScale { get; set; }

			///<summary>
			/// 立ち絵胸(親密度up)用の移動情報
			///</summary>
		public List <float> BreastPos { get; set; }

			///<summary>
			/// 立ち絵胸(親密度up)用の拡大率
			///</summary>
		public List <float> BreastScale { get; set; }

			/// <summary>
			/// 全データを配列で返す
			/// </summary>
			/// <returns>The all.</returns>
		public static List<MypageCharacterStructure> All()
		{
			// Character settings come from the third master data set.
			return Singleton<G>.Instance.DataThird.St.MypageCharacterSettings;
		}

			/// <summary>
			/// 指定のIDの情報を返す
			/// </summary>
			/// <returns>The get.</returns>
			/// <param name="key">Key.</param>
		public static MypageCharacterStructure Get(string key)
		{
			List<MypageCharacterStructure> data = MypageCharacterStructure.All();
			// Returns whatever the shared binary search yields for an unknown key.
			MypageCharacterStructure st = MypageCharacterStructure.BinarySearchFromList(data, key);
			return st;
		}
	}
}
