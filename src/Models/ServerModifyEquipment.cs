/*
 * Declares the equipment-change endpoint and its API class. The API class sets noGiveup and copies
 * only Ucards from GetUser() into the local user. It exposes its server error, user and
 * ShouldUpdateMelleTorata through IDeferredServerApi.
 */
namespace Models
{
	public class ServerForModifyEquipment : Utility.Server.DratalorServerBase
	{
		protected override void Init
		()
		{
			this.Url = Urls.MODIFY_EQUIPMENT;
		}
	}

	public class ModifyEquipment : ApiBase<ModifyEquipmentLogStructure, ServerForModifyEquipment> , IDeferredServerApi
	{
		public ModifyEquipment()
		{
			noGiveup = true;
		}

		protected override void UpdateUser
		()
		{
			UserStructure st = GetUser();
			// Every local user field other than Ucards keeps its current value.
			Utility.Singleton<Utility.G>.Instance.User.St.Ucards = st.Ucards;
		}

		#region IDeferredServerApi 実装
		/// <summary>
		/// These explicit interface members just forward to the inherited methods of the same
		/// names.
		/// </summary>
		ErrorLogStructure IDeferredServerApi.GetServerError
		()
		{
			return GetServerError();
		}

		UserStructure IDeferredServerApi.GetUser
		()
		{
			return GetUser();
		}

		bool IDeferredServerApi.ShouldUpdateMelleTorata
		()
		{
			return ShouldUpdateMelleTorata();
		}
		#endregion
	}
}
