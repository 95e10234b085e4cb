/*
 * Pairs PurchaseProductLogStructure with a server class whose Url is Urls.PUT_PAYMENT. The API
 * class adds no behaviour.
 */
using Models;

namespace Models
{
    public class ServerForPurchaseProduct : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.PUT_PAYMENT;
		}
	}

    public class PurchaseProduct : ApiBase<PurchaseProductLogStructure, ServerForPurchaseProduct>
    {
    }
}
