/*
 * Lets an editor change a battle effect record while the game runs. The public fields mirror one
 * BattleEffectStructure. Setting applyChanges makes OnUpdate do three things in order: load the
 * fields from the record named by CopyEffectId, write the fields into the record named by
 * EffectId, and rebuild CopyText as one tab-separated row.
 */
using System.Linq;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using UnityEngine;
using Utility;

namespace C.NewQuestBattle.Util
{
	/// <summary>
	/// バトルエフェクト作成機能を実行するスクリプト
	/// </summary>
	public class AdminBattleEffect: drataLorBehaviour
	{
		/// <summary>
		/// プレイ中のバトル情報
		/// </summary>
		public QuestBattle battle;

		/// <summary>
		/// コピー元のエフェクトデータID
		/// </summary>
		public string CopyEffectId;

		/// <summary>
		/// エフェクトデータID
		/// </summary>
		public string EffectId;

		/// <summary>
		/// エフェクトメモ
		/// </summary>
		public string EffectMemo;

		/// <summary>
		/// エフェクト種類
		/// </summary>
		public string EffectType;

		/// <summary>
		/// プレハブキー
		/// </summary>
		public string PrefabKey;

		/// <summary>
		/// X座標
		/// </summary>
		public float PositionX;

		/// <summary>
		/// Y座標
		/// </summary>
		public float PositionY;

		/// <summary>
		/// エフェクトサイズ倍率
		/// </summary>
		public float SizeFactor;

		/// <summary>
		/// 再生されるサウンドエフェクトキー
		/// </summary>
		public string SoundEffect;

		/// <summary>
		/// View側の編集完了フラグ
		/// </summary>
		public bool applyChanges = false;
		
		/// <summary>
		/// コピー用テキスト
		/// </summary>
		public string CopyText;

		/// <summary>
		/// Unity用Awake
		/// </summary>
		public void Awake()
		{

		}

		/// <summary>
		/// 毎Update時に実行
		/// </summary>
		public override void OnUpdate()
		{
			// Work runs only on an update after the flag is set, and clearing it at the end keeps
			// later updates idle until the next request.
			if (this.applyChanges == true)
			{
				this.ApplyChanges();
				// Built after ApplyChanges so the row shows any values just loaded from a copy
				// source.
				this.SetCopyText();

				this.applyChanges = false;
			}
		}

		/// <summary>
		/// 変更を適用する。
		/// </summary>
		public void ApplyChanges()
		{
			var structure = Models.BattleEffectStructure.Get(this.CopyEffectId);
			if (structure != null)
			{
				this.EffectId = structure.Id;
				this.EffectMemo = structure.Memo;
				this.EffectType = structure.EffectType;
				this.PrefabKey = structure.PrefabKey;
				this.SoundEffect = structure.SoundEffect;
				this.PositionX = structure.PositionX;
				this.PositionY = structure.PositionY;
				this.SizeFactor = structure.SizeFactor;
				// Cleared so the next apply does not reload the source and overwrite edits made
				// since.
				this.CopyEffectId = string.Empty;
			}

			// EffectId may have just been set from the copy source, so a copy also makes that
			// record the one edited; its Id itself is never written.
			structure = Models.BattleEffectStructure.Get(this.EffectId);
			if (structure != null)
			{
				structure.Memo = this.EffectMemo;
				structure.EffectType = this.EffectType;
				structure.PrefabKey = this.PrefabKey;
				structure.SoundEffect = this.SoundEffect;
				structure.PositionX = this.PositionX;
				structure.PositionY = this.PositionY;
				structure.SizeFactor = this.SizeFactor;
			}
		}

		/// <summary>
		/// コピー用テキストを設定する。
		/// </summary>
		public void SetCopyText()
		{
			var list = new string[] {
				this.EffectId,
				this.EffectMemo,
				this.EffectType,
				this.PrefabKey,
				this.PositionX.ToString("N2"),
				this.PositionY.ToString("N2"),
				this.SizeFactor.ToString("N2"),
				this.SoundEffect,
			};

			// Eight columns in fixed order; N2 gives two decimals with group separators, so 1234.5
			// becomes 1,234.50.
			this.CopyText = string.Join("\t", list);
		}
	}
}
