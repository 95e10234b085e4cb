/*
 * Binds a shop purchase log structure (shop id and success message) to the server class whose URL
 * is Urls.BUY_SHOP; BuyShop adds no behaviour of its own.
 */
using Utility;
using Utility.Server;

namespace Models
{
    public class BuyShopLogStructure : ApiLogBase
    {
        public string ShopId { get; set; }
        public string SuccessMessage { get; set; }
    }

    public class ServerForBuyShop : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.BUY_SHOP;
        }
    }

    public class BuyShop : ApiBase<BuyShopLogStructure, ServerForBuyShop>
    {
        
    }
}
