using System.Collections.Generic;
using Utility;
namespace Models
{
	/// <summary>
	/// Player titles come from the third master data set.
	/// </summary>
	public class PlayerTitleStructure : BaseStructure
	{
		public PlayerTitleStructure()
		{
		}

		/// <summary>
		/// 称号名
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// ソート順
		/// </summary>
		/// <value>The order.</value>
		public int Order { get; set; }

		/// <summary>
		/// テキスト説明
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }
			

		/// <summary>
		/// 全データを配列で返す
		/// </summary>
		/// <returns>The all.</returns>
		public static List<PlayerTitleStructure> All()
		{
			return Singleton<G>.Instance.DataThird.St.PlayerTitles;
		}

		/// <summary>
		/// 指定のIDの情報を返す
		/// </summary>
		/// <returns>The get.</returns>
		/// <param name="id">id</param>
		public static PlayerTitleStructure Get(string id)
		{
			List<PlayerTitleStructure> data = PlayerTitleStructure.All();
			// Lookup by id uses the shared binary search helper.
			PlayerTitleStructure sect = PlayerTitleStructure.BinarySearchFromList(data, id);
			return sect;
		}

	}
}
