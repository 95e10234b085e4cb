/*
 * Provides a single, lazily created User model whose server request uses Urls.GET_USER. It exposes
 * flags read from the loaded user structure.
 */
using Server = Utility.Server;
using LitJson;

namespace Models {
	public class ServerForUser : Server.DratalorServerBase
	{

		public ServerForUser()
		{
			
		}

		protected override void Init()
		{
			this.Url = Urls.GET_USER;
		}
	}
	
	public class User : ModelsBaseWithServer<UserStructure, ServerForUser> {
		
		static User user;
		User() {
			Logger.Log("user generate");
		}

		/// <summary>
		/// Creates the instance on the first call and reuses it afterwards. The constructor is
		/// private, so callers can only get the model through this method.
		/// </summary>
		public static User GetInstance()
		{
			if(user == null)
			{
				user = new User();
			}
			return user;
		}

		public bool NewsIsUpdated
		{
			get {
				// Each flag reports false until a structure with a non-empty Id has been loaded.
				if(this.St == null || string.IsNullOrEmpty(this.St.Id))
				{
					return false;
				}
				return this.St.NewsIsUpdated;
			}
		}

		public bool HaveLoginBonusLog
		{
			get {
				if(this.St == null || string.IsNullOrEmpty(this.St.Id))
				{
					return false;
				}
				return this.St.LastLoginRewardDataList != null && this.St.LastLoginRewardDataList.Count > 0;
			}
		}
		
		public bool HaveQuestHelpGachaPt
		{
			get {
				if(this.St == null || string.IsNullOrEmpty(this.St.Id))
				{
					return false;
				}
				return this.St.QuestHelpGachaPt > 0;
			}
		}

	}
}
