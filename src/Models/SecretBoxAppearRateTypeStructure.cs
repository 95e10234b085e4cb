/*
 * Holds a keyed list of rates and the lookups over it. All returns the list installed through
 * SetAll when one is set, otherwise the shared data singleton's list, and Get searches that list
 * by key.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Models;
namespace Models
{
	//SecretBoxAppearRateTypeMst.csv
	public class SecretBoxAppearRateTypeStructure : BaseStructure
	{
		/// <summary>
		/// Set by SetAll; while it is non-null, it takes the place of the singleton data in All.
		/// </summary>
		[NoExport]
		public static List<SecretBoxAppearRateTypeStructure> _all;

		//□プロパティ----------------------------------------------------------

		public SecretBoxAppearRateTypeStructure()
		{
		}

		public List<double> Rates
		{
			get;
			set;
		}

		//□メソッド------------------------------------------------------------
		public static bool SameValue(SecretBoxAppearRateTypeStructure x,
		                             SecretBoxAppearRateTypeStructure y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			// Rates must hold the same values in the same order, compared with exact double
			// equality; two null lists are equal.
			if (x.Rates != null && y.Rates != null)
			{
				if (x.Rates.Count != y.Rates.Count)
				{
					return false;
				}
				for (int i = 0; i < x.Rates.Count; i++)
				{
					if (x.Rates[i] != y.Rates[i])
					{
						return false;
					}
				}
			}
			else if (x.Rates != null || y.Rates != null)
			{
				return false;
			}

			return true;
		}

		public int GetAppearEnemyIndex(int rewardIndex, int stageNum)
		{
			// Counts back from stageNum by 3 minus rewardIndex, clamped at 0. For example,
			// rewardIndex 1 with stageNum 5 gives 5 - 2 - 1 = 2, and rewardIndex 0 with stageNum 2
			// gives -2, which is clamped to 0.
			int result = 3 - rewardIndex;
			int stageIndex = stageNum - result - 1;
			if (stageIndex < 0)
			{
				stageIndex = 0;
			}

			return stageIndex;
		}

		public double GetRate(int index)
		{
			// An index outside Rates throws an ArgumentOutOfRangeException.
			return Rates[index];
		}

		public static SecretBoxAppearRateTypeStructure Get(string key)
		{
			List<SecretBoxAppearRateTypeStructure> tst = All();
			SecretBoxAppearRateTypeStructure retObj = BaseStructure.BinarySearchFromList <SecretBoxAppearRateTypeStructure>(tst, key);
			return retObj;
		}
		#region ( 汎用 関数群 )
		public static void SetAll(List<SecretBoxAppearRateTypeStructure> all)
		{
			_all = all;
		}

		public static List<SecretBoxAppearRateTypeStructure> All()
		{
			if (_all != null)
			{
				return _all;
			}
			return Utility.Singleton<Utility.G>.Instance.DataThird.St.SecretBoxAppearRateTypes;
		}

		#endregion
	}
}
