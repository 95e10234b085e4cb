/*
 * Server endpoint class whose Init sets Url to Urls.SELL_UCARD.
 */
namespace Models
{
	public class ServerForSellUcard : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.SELL_UCARD;
		}
	}
}
