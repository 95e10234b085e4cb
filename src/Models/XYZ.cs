using UnityEngine;
using LitJson;

namespace Models
{
	/// <summary>
	/// 座標構造体
	/// </summary>	
	public class XYZ : BaseStructure
	{	
		/// <summary>
		/// 3D coordinates.
		/// </summary>
		public XYZ (){}
		
		/// <summary>
		/// x座標
		/// </summary>
		public double X{ get; set; }
		/// <summary>
		/// y座標
		/// </summary>
		public double Y{ get; set; }
		/// <summary>
		/// z座標
		/// </summary>
		public double Z{ get; set; }
	}
}
