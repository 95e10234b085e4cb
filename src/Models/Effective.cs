/*
 * Describes a facility potential: its target actor types, name, description text, type, base
 * Factor and attribute type. GetFinalFactor adds level-based bonuses from a user facility to
 * Factor. GetEffectDescription fills in or replaces the description depending on whether a card
 * type is assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using System;
using Utility;

namespace Models {
	//ユーザーの施設に設定するポテンシャルの構造体です
	public class Effective : BaseStructure {
		public Effective() { }

		public List<string> ActorTypes { get; set; } //効果対象、キャラ設置施設ならcharaーtypeを

		public string Name { get; set; }

		public string Desc { get; set; } // 固有ポテンシャル表示欄

		public string Type { get; set; } // ポテンシャルの種類

		public double Factor { get; set; } // 効果値
		public string AttrType { get; set; } // 効果Type「パラメータ種類」+「％」

		//施設の計算式
		public double GetFinalFactor(UserFacilityStructure ufacility) {
			// Expects the facility to have a current user construction, a construction and an
			// assigned card. If any of these is null, the member reads below throw.
			UserConstructionStructure uconstruction = ufacility.GetCurrentUserConstruction();
			ConstructionStructure construction = ufacility.GetCurrentConstruction();
			UserCardStructure ucard = ufacility.GetAssignedUserCard();
			double ucardLevelContributionToEffectFactor = construction.UcardLevelContributionToEffectFactor;
			double constructionLevelContributionToEffectFactor = construction.ConstructionLevelContributionToEffectFactor;
			int ucardLevel = ucard.Level;
			int uconstructionLevel = uconstruction.Level;
			// Linear in both levels. With Factor 10, a card contribution of 0.5 at card level 4
			// and a construction contribution of 2 at level 3, the result is 10 + 2 + 6 = 18.
			return Factor + ucardLevelContributionToEffectFactor * ucardLevel + constructionLevelContributionToEffectFactor * uconstructionLevel;
		}

		//カードを適応できる効果なら、「{0}」を配置しているカードのタイプにします
		//配置カードタイプがnullなら、「○○のカードを配置すると効果が発揮されます」に差し替え
		public string GetEffectDescription (CardTypeStructure assignedCardType) {
			// Desc must be non-null because Contains is called on it. A description without "{0}"
			// is returned unchanged.
			string desc = this.Desc;
			if (desc.Contains("{0}")) {
				if (assignedCardType != null) {
					desc = String.Format(desc, assignedCardType.Name);
				} else {
					// Keeps the first line together with its newline and swaps everything after it
					// for the shared text. For example, "Title\nBoost {0}" becomes "Title\n" plus
					// that text. With no newline, or a newline at index 0, the whole description
					// is replaced.
					int firstCrLF = desc.IndexOf('\n', 0);
					if (firstCrLF > 0) {
						desc = desc.Substring(0, firstCrLF + 1) + C.FormatText.EXPAND_DEMON_REQUIRED_FOR_EFFECT;
					} else {
						desc = C.FormatText.EXPAND_DEMON_REQUIRED_FOR_EFFECT;
					}
				}
			}
			return desc;
		}

		public static List<Effective> All() {
			return (Singleton<G>.Instance.DataThird.St.Effective);
		}
	}
}
