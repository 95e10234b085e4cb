/*
 * Holds the tuning values for union, where a main card absorbs sub cards, and computes the
 * outcomes: Keiken gained, gold cost, limit breaks gained, warning flags, and which skills can be
 * added, updated or deleted. The gold cost reuses the Keiken calculation one sub card at a time.
 * It reads its percentages from ConstantsStructure and falls back to fixed defaults when a
 * constant is out of range. Value comparison checks the scalars, then the id list in order, then
 * each dictionary by key. GetCurrent picks the active record through a key held in
 * ConstantsStructure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Utility;

namespace Models
{
	public class UnionConditionStructure : BaseStructure
	{
		public UnionConditionStructure ()
		{
		}

		public double SameCardTypeBonusFactor{ get; set; }

		public Dictionary<string,double> SameCardBonusFactorMap{ get; set; }

		public int UseGoldBase{ get; set; }


		public Dictionary<string,int> SuccessTypeRateMap{ get; set; }
		public Dictionary<string,double> SuccessTypeFactorMap{ get; set; }
		
		public Dictionary<string,string> SuccessTypeNameMap{ get; set; }

		public int UpdateUskillKeiken{ get; set; }

		public int NoticeMaterialUcardRank{ get; set; }


		public List<string> DeleteSkillEffectCardIds{ get; set; }

		public Dictionary<string,int> SpUpdateUskillKeikenMaterials{ get; set; }

		public double SameCardTypeSkillKeikenBonusFactor{ get; set; }

		/// <summary>
		/// Dictionaries are compared by count plus a lookup per key, so insertion order does not
		/// matter. DeleteSkillEffectCardIds must match in order. The double factors are compared
		/// with exact equality.
		/// </summary>
		public static bool SameValue(UnionConditionStructure x, UnionConditionStructure y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			if(x == null || y == null)
			{
				return false;
			}

			if(x.SameCardTypeBonusFactor != y.SameCardTypeBonusFactor)
			{
				return false;
			}
			if(x.UseGoldBase != y.UseGoldBase)
			{
				return false;
			}
			if(x.UpdateUskillKeiken != y.UpdateUskillKeiken)
			{
				return false;
			}
			if(x.NoticeMaterialUcardRank != y.NoticeMaterialUcardRank)
			{
				return false;
			}
			if(x.SameCardTypeSkillKeikenBonusFactor != y.SameCardTypeSkillKeikenBonusFactor)
			{
				return false;
			}
			if(x.DeleteSkillEffectCardIds != null && y.DeleteSkillEffectCardIds != null)
			{
				if(x.DeleteSkillEffectCardIds.Count != y.DeleteSkillEffectCardIds.Count)
				{
					return false;
				}
				for(int i = 0; i < x.DeleteSkillEffectCardIds.Count; i++)
				{
					if(x.DeleteSkillEffectCardIds[i] != y.DeleteSkillEffectCardIds[i])
					{
						return false;
					}
				}
			}
			else if(x.DeleteSkillEffectCardIds != null || y.DeleteSkillEffectCardIds != null)
			{
				return false;
			}
			if(x.SuccessTypeRateMap != null && y.SuccessTypeRateMap != null)
			{
				if(x.SuccessTypeRateMap.Count != y.SuccessTypeRateMap.Count)
				{
					return false;
				}
				foreach(var kvp in x.SuccessTypeRateMap)
				{
					if(!y.SuccessTypeRateMap.ContainsKey(kvp.Key))
					{
						return false;
					}

					if(y.SuccessTypeRateMap[kvp.Key] != kvp.Value)
					{
						return false;
					}
				}
			}
			else if((x.SuccessTypeRateMap != null) || (y.SuccessTypeRateMap != null))
			{
				return false;
			}
			
			if(x.SuccessTypeFactorMap != null && y.SuccessTypeFactorMap != null)
			{
				if(x.SuccessTypeFactorMap.Count != y.SuccessTypeFactorMap.Count)
				{
					return false;
				}
				foreach(var kvp in x.SuccessTypeFactorMap)
				{
					if(!y.SuccessTypeFactorMap.ContainsKey(kvp.Key))
					{
						return false;
					}
					
					if(y.SuccessTypeFactorMap[kvp.Key] != kvp.Value)
					{
						return false;
					}
				}
			}
			else if((x.SuccessTypeFactorMap != null) || (y.SuccessTypeFactorMap != null))
			{
				return false;
			}

			if(x.SuccessTypeNameMap != null && y.SuccessTypeNameMap != null)
			{
				if(x.SuccessTypeNameMap.Count != y.SuccessTypeNameMap.Count)
				{
					return false;
				}
				foreach(var kvp in x.SuccessTypeNameMap)
				{
					if(!y.SuccessTypeNameMap.ContainsKey(kvp.Key))
					{
						return false;
					}

					if(y.SuccessTypeNameMap[kvp.Key] != kvp.Value)
					{
						return false;
					}
				}
			}
			else if((x.SuccessTypeNameMap != null) || (y.SuccessTypeNameMap != null))
			{
				return false;
			}
			
			if(x.SpUpdateUskillKeikenMaterials != null && y.SpUpdateUskillKeikenMaterials != null)
			{
				if(x.SpUpdateUskillKeikenMaterials.Count != y.SpUpdateUskillKeikenMaterials.Count)
				{
					return false;
				}
				foreach(var kvp in x.SpUpdateUskillKeikenMaterials)
				{
					if(!y.SpUpdateUskillKeikenMaterials.ContainsKey(kvp.Key))
					{
						return false;
					}

					if(y.SpUpdateUskillKeikenMaterials[kvp.Key] != kvp.Value)
					{
						return false;
					}
				}
			}
			else if((x.SpUpdateUskillKeikenMaterials != null) || (y.SpUpdateUskillKeikenMaterials != null))
			{
				return false;
			}

			if(x.SameCardBonusFactorMap != null && y.SameCardBonusFactorMap != null)
			{
				if(x.SameCardBonusFactorMap.Count != y.SameCardBonusFactorMap.Count)
				{
					return false;
				}
				foreach(var kvp in x.SameCardBonusFactorMap)
				{
					if(!y.SameCardBonusFactorMap.ContainsKey(kvp.Key))
					{
						return false;
					}
					
					if(y.SameCardBonusFactorMap[kvp.Key] != kvp.Value)
					{
						return false;
					}
				}
			}
			else if((x.SameCardBonusFactorMap != null) || (y.SameCardBonusFactorMap != null))
			{
				return false;
			}



			return true;
		}

		/// <summary>
		/// Each non-null sub card's GetSubUnionKeiken value is multiplied by
		/// SameCardTypeBonusFactor when the type ids match. Separately, when it is the very same
		/// card, it is also multiplied by the SameCardBonusFactorMap entry for the main card's rank
		/// id. For example, a base of 100 with factors 1.5 and 2 adds 300. The sum is truncated to
		/// int only at the end, so fractions from different sub cards still add up.
		/// </summary>
		public int GetUnionUpdateKeiken(UserCardStructure mainUcard, List<UserCardStructure> subUcards)
		{
			double ret = 0;
			var mainCard = mainUcard.Card;
			for(int i = 0; i < subUcards.Count; i++)
			{
				if(subUcards[i] == null) continue;
				var subCard =  subUcards[i].Card;
				double unionKeiken = subUcards[i].GetSubUnionKeiken();  
				if(mainCard.Type.Id == subCard.Type.Id)
				{
					unionKeiken *= SameCardTypeBonusFactor;
				}
				

				if(mainCard.Id == subCard.Id)
				{
					var rank = mainCard.Rank.Id;
					if(SameCardBonusFactorMap != null && SameCardBonusFactorMap.ContainsKey(rank))
					{
						unionKeiken *= SameCardBonusFactorMap[rank];
					}
				}

				ret += unionKeiken;
			}
			return (int)ret;
		}

		public int GetUnionUseGold(UserCardStructure mainUcard, List<UserCardStructure> subUcards)
		{
			double ret = 0;
			int allUseGold = 0;
			if(subUcards == null) return 0;
			
			for(int i = 0; i < subUcards.Count; i++)
			{
				if(subUcards[i] == null) continue;
				// Keiken is computed for this sub card alone by passing a one-element list, so
				// each card's cost, including its floor, is worked out separately.
				var subUcard = new List<UserCardStructure>{subUcards[i]};
				int rate = GetUnionUseGoldRankRate(subUcards[i]);
				var updateKeiken = GetUnionUpdateKeiken(mainUcard, subUcard);
				double playerCardRate = ConstantsStructure.Get().UCARD_UNION_GOLD_TYPE_BONUS;
				// Falls back to 90 only when the constant is negative. A zero is kept and makes
				// the cost before the level subtraction zero.
				if(playerCardRate < 0) playerCardRate = 90;
				playerCardRate *= 0.01;
				var subcard = subUcards[i].Card;
				// The type percentage applies only when main and sub share TypeKey; otherwise the
				// factor is 1.
				if(mainUcard.Card.TypeKey != subcard.TypeKey) playerCardRate = 1;
				
				// Example: Keiken 200, UseGoldBase 10, rank rate 70 and a same-type 90 give
				// 200*10*0.7*0.9 = 1260. A level 5 sub card subtracts 500, leaving 760. An exp-key
				// match at 60 then scales that to 456 before the minimum is applied.
				ret = updateKeiken * UseGoldBase * (rate * 0.01 * playerCardRate);
				ret -= subUcards[i].Level * 100;

				// Sub cards whose UnionKeikenTableType appears in UCARD_UNION_GOLD_EXP_KEYS are
				// scaled by UCARD_UNION_GOLD_EXP_BONUS percent, or 60 when that is zero or
				// negative. All other sub cards stay at 100.
				double expRate = 100f;
				if(ConstantsStructure.Get().UCARD_UNION_GOLD_EXP_KEYS.Contains(subcard.UnionKeikenTableType))
				{
					expRate = ConstantsStructure.Get().UCARD_UNION_GOLD_EXP_BONUS;
					if(expRate <= 0) expRate = 60;
				}
				expRate *= 0.01;
				ret *= expRate;
				
				int minGold = ConstantsStructure.Get().UCARD_UNION_GOLD_MIN_GOLD;
				if(minGold < 0) minGold = 50;
				// The floor also lifts results pushed negative by the level subtraction. A
				// negative constant falls back to 50, and the int cast then drops any fraction.
				if(ret < minGold) ret = minGold;
				allUseGold += (int) ret;
				ret = 0;
			}
			
			return allUseGold;
		}

		/// <summary>
		/// Maps the sub card's rank IntVal to a percentage. Ranks 3 to 6 each read their own
		/// constant, falling back to 70 for rank 3 and 60 for the others when that constant is zero
		/// or negative. Any other rank pays the full 100.
		/// </summary>
		public int GetUnionUseGoldRankRate(UserCardStructure ucard)
		{
			int ret = 100;
			switch(ucard.Rank.IntVal)
			{
			case 3: 
				ret = ConstantsStructure.Get().UCARD_UNION_GOLD_RATE_R;
				if(ret <= 0) ret = 70;
				break;
			case 4: 
				ret = ConstantsStructure.Get().UCARD_UNION_GOLD_RATE_SR;
				if(ret <= 0) ret = 60;
				break;
			case 5: 
				ret = ConstantsStructure.Get().UCARD_UNION_GOLD_RATE_UR;
				if(ret <= 0) ret = 60;
				break;
			case 6: 
				ret = ConstantsStructure.Get().UCARD_UNION_GOLD_RATE_LGR;
				if(ret <= 0) ret = 60;
				break;
			}

			return ret;
		}

		/// <summary>
		/// Counts the non-null sub cards that are the same card as the main one, capped at the
		/// limit breaks still open. Example: MaxLimitBreakCount 4, LimitBreakCount 3 and two
		/// duplicates give min(1, 2) = 1.
		/// </summary>
		public int GetUnionLimitBreakCount(UserCardStructure mainUcard, List<UserCardStructure> subUcards)
		{
			int fusionCnt = 0;
			for(int i = 0; i < subUcards.Count; i++)
			{
				if(subUcards[i] == null) continue;
				if(subUcards[i].Card.Id == mainUcard.Card.Id)
				{
					fusionCnt++;
				}
			}
			int limitCnt = mainUcard.Card.MaxLimitBreakCount - mainUcard.LimitBreakCount;
			if(limitCnt < fusionCnt)
			{
				return limitCnt;
			}else{
				return fusionCnt;
			}
		}

		/// <summary>
		/// Returns true as soon as any non-null card's rank IntVal reaches NoticeMaterialUcardRank.
		/// An empty list gives false.
		/// </summary>
		public bool HasUnionNoticeRankCard(List<UserCardStructure> UnionCards)
		{
			bool hasnoticeRankCard = false;
			foreach(var UnionCard in UnionCards){
				if(UnionCard == null) continue;
				if(this.NoticeMaterialUcardRank <= UnionCard.Card.Rank.IntVal){
					hasnoticeRankCard = true;
					break;
				}
			}
			return hasnoticeRankCard;
		}

		public bool HasUnionNoticeLv10AboveNormalCard(List<UserCardStructure> UnionCards)
		{
			bool result = false;
			foreach(var UnionCard in UnionCards){
				if(UnionCard == null) continue;
				// Lv10以上のカードであれば警告
				int limit = 10;
				if(limit <= UnionCard.Level){
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true when the main card already has any of the material's non-null skills, or
		/// when GetSpUpdateUskillKeiken gives the material a positive value.
		/// </summary>
		public bool CheckUnionCardUpdateSkill(UserCardStructure mainUcard, UserCardStructure UnionCard)
		{
			if(mainUcard == null || UnionCard == null) return false;
	    //どんなカードにも強化出来るスキルがある（sp）
			for(int i = 0; i < UnionCard.Uskills.Count; i++)
			{
				if(UnionCard.Uskills[i] == null) continue;
				if(!mainUcard.HaveSkill(UnionCard.Uskills[i].Skill)) continue;
				return true;
			}

			if(GetSpUpdateUskillKeiken(UnionCard) > 0) return true;


			return false;
		}

		/// <summary>
		/// Differs from CheckUnionCardUpdateSkill only in asking mainUcard.CanUpdateSkill, rather
		/// than HaveSkill, about each material skill.
		/// </summary>
		public bool CheckUnionCardUpdateSkill2(UserCardStructure mainUcard, UserCardStructure UnionCard)
		{
			if(mainUcard == null || UnionCard == null) return false;

			for(int i = 0; i < UnionCard.Uskills.Count; i++)
			{
				if(UnionCard.Uskills[i] == null) continue;
				if(!mainUcard.CanUpdateSkill(UnionCard.Uskills[i].Skill)) continue;
				return true;
			}
			
			if(GetSpUpdateUskillKeiken(UnionCard) > 0) return true;

			
			return false;
		}

		public int GetSpUpdateUskillKeiken(UserCardStructure UnionCard)
		{
			if(UnionCard == null) return 0;
			// SpUpdateUskillKeikenMaterials must be set. A card id missing from the map yields 0.
			if(!SpUpdateUskillKeikenMaterials.ContainsKey(UnionCard.Card.Id)) return 0;
			
			return SpUpdateUskillKeikenMaterials[UnionCard.Card.Id];
		}

		/// <summary>
		/// The main card needs a free skill slot, meaning UskillCount below MaxUskillCount, and at
		/// least one non-null material skill that it lacks.
		/// </summary>
		public bool CheckUnionCardAddSkill(UserCardStructure mainUcard, UserCardStructure UnionCard)
		{

			if(mainUcard == null || UnionCard == null) return false;
			if(mainUcard.UskillCount >= mainUcard.MaxUskillCount) return false;
			for(int i = 0; i < UnionCard.Uskills.Count; i++)
			{
				if(UnionCard.Uskills[i] == null) continue;
				if(mainUcard.HaveSkill(UnionCard.Uskills[i].Skill)) continue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Follows the same checks as CheckUnionCardAddSkill. It returns the first lacking skill in
		/// the material's Uskills order, or null where that method returns false.
		/// </summary>
		public CardSkillStructure getUnionCardAddSkill(UserCardStructure mainUcard, UserCardStructure UnionCard)
		{
			if(mainUcard == null || UnionCard == null) return null;
			if(mainUcard.UskillCount >= mainUcard.MaxUskillCount) return null;
			for(int i = 0; i < UnionCard.Uskills.Count; i++)
			{
				if(UnionCard.Uskills[i] == null) continue;
				var skill = UnionCard.Uskills[i].Skill;
				if(mainUcard.HaveSkill(skill)) continue;
				return skill;
			}
			return null;
		}

		/// <summary>
		/// Deletion needs the main card to have at least one added skill. The material's card id
		/// must also appear in DeleteSkillEffectCardIds, which must not be null.
		/// </summary>
		public bool CheckUnionCardDeleteSkill(UserCardStructure mainUcard, UserCardStructure UnionCard)
		{
			if(mainUcard == null || UnionCard == null) return false;
			if(mainUcard.AddedUskillCount <= 0 ) return false;
			if(!this.DeleteSkillEffectCardIds.Contains(UnionCard.Card.Id)) return false;
			return true;
		}

		public static UnionConditionStructure GetCurrent()
		{
			// The active record's key is CURRENT_UNION_CONDITION from ConstantsStructure.
			return Get(ConstantsStructure.Get().CURRENT_UNION_CONDITION);
		}

		public static UnionConditionStructure Get(string key)
		{
			var unionConditionData = All();
			var unionCondition = BinarySearchFromList(unionConditionData, key);
			return unionCondition;
		}

		public static List<UnionConditionStructure> All()
		{
			return G.Instance.DataThird.St.UnionConditions;
		}
	}
}
