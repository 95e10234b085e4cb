using Models.Util;

namespace Models
{
	/// <summary>
	/// Plain news record filled from server JSON, with no logic of its own.
	/// </summary>
	public class NewsStructure : BaseStructure {

		public NewsStructure()
		{
		}

		/// <summary>
		/// 一意キー
		/// </summary>
		/// <value>The key.</value>
		public string Key { get; set; }

		/// <summary>
		/// 日付時間
		/// </summary>
		/// <value>The dt.</value>
		public UtilTime Dt { get; set; }

		/// <summary>
		/// HTML文章
		/// </summary>
		/// <value>The desc html.</value>
		public string DescHtml { get; set;}

		/// <summary>
		/// リンクテキスト
		/// </summary>
		/// <value>The link title.</value>
		public string LinkTitle { get; set; }

		/// <summary>
		/// リンクパス
		/// </summary>
		/// <value>The link path.</value>
		public string LinkPath { get; set; }

		/// <summary>
		/// リンククエリ
		/// </summary>
		/// <value>The query.</value>
		public string LinkQuery { get; set; }
	}
}
