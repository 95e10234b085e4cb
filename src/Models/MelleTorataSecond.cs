/*
 * Defines the singleton model for the second download, typed over MelleTorataSecondRootStructure
 * and fetched through ServerForDataSecond. PostDownloadProcess sorts St's lists and rewrites json
 * only when the order changed. ReviewIdentity deserializes a json string into a fresh structure
 * and checks each record against what Get returns for its id. It logs the type name when both are
 * the same object or when SameValue finds them different.
 */
using UnityEngine;

namespace Models
{
	// ================================================================
	//! 第二次でダウンロードする内容
	public class MelleTorataSecond : ModelsBaseWithServerForJson<MelleTorataSecondRootStructure, ServerForDataSecond>
	{
		static	MelleTorataSecond	instance;
		
		public MelleTorataSecond()
		{
		}

		public static MelleTorataSecond GetInstance()
		{
			if ( instance == null )
			{
				instance = new MelleTorataSecond();
			}
			return	instance;
		}

		/// <summary>
		/// Before the per-record checks, it logs "Same Reference" if the freshly deserialized root
		/// is the same object as St.
		/// </summary>
		void ReviewIdentity( string json )
		{
			//	まずは素直にデシリアライズ
			var	newStructure	=	LitJson.JsonMapper.ToObject<MelleTorataSecondRootStructure>( json );

			//	参照を調べる
			if ( ReferenceEquals( St, newStructure ) )
			{
				Debug.LogError( "Same Reference" );
			}
	
			//!	CardStructure
			foreach( var rhs in newStructure.Cards )
			{
				var	lhs	=	CardStructure.Get( rhs.Id );
				// rhs is the freshly parsed record and lhs is the one Get returns for its id. An
				// id that Get cannot find gives a null lhs, which is passed to SameValue as it is.
				if ( ReferenceEquals( rhs, lhs ) || !CardStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CardStructure" );
				}
			}
			
			//!	CardSkillStructure
			foreach( var rhs in newStructure.CardSkills )
			{
				var	lhs	=	CardSkillStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CardSkillStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CardSkillStructure" );
				}
			}
			
			//!	CardAbilityStructure
			foreach( var rhs in newStructure.CardAbilities )
			{
				var	lhs	=	CardAbilityStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CardAbilityStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CardAbilityStructure" );
				}
			}
			
			//!	LeaderCardSkillStructure
			foreach( var rhs in newStructure.LeaderCardSkills )
			{
				var	lhs	=	LeaderCardSkillStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !LeaderCardSkillStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "LeaderCardSkillStructure" );
				}
			}
			
			//!	StoryStructure
			foreach( var rhs in newStructure.Stories )
			{
				var	lhs	=	StoryStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !StoryStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "StoryStructure" );
				}
			}
			
			//!	StoryVoiceStructure
			foreach( var rhs in newStructure.StoryVoices )
			{
				var	lhs	=	StoryVoiceStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !StoryVoiceStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "StoryVoiceStructure" );
				}
			}
			
			//!	AssetBundleInfoStructure
			foreach( var rhs in newStructure.AssetBundleInfos )
			{
				var	lhs	=	AssetBundleInfoStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !AssetBundleInfoStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "AssetBundleInfoStructure" );
				}
			}
			
			//!	RouletteBonusStructure
			foreach( var rhs in newStructure.RouletteBouns )
			{
				var	lhs	=	RouletteBonusStructure.Get( rhs.Id );
				// For roulette bonuses, SameValue compares the reward and restriction lists
				// element by element in index order.
				if ( ReferenceEquals( rhs, lhs ) || !RouletteBonusStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "RouletteBonusStructure" );
				}
			}
		}

		public override void PostDownloadProcess( ref string json )
		{
			// A true result means at least one list's order changed, and only then is the json
			// text replaced.
			bool	sortIsChanged	=	St.SortAllLists();

			if ( sortIsChanged )
			{
				//	要素の並び順が変わったので再シリアライズ
				json	=	St.ToJson();
			}
		}
	}
}
