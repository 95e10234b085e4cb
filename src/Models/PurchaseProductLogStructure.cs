/*
 * Log type for PurchaseProduct, holding a signature, the signed data, a receipt and a server-side
 * debug product ID. All four are plain public fields rather than properties.
 */
using Models;

namespace Models
{
    public class PurchaseProductLogStructure : ApiLogBase
    {
        //署名
        public string Signature;

        //署名対象データ
        public string SignedData;

        //レシート
        public string receipt;

        //決済したプロダクトID
        //デバッグ環境向くのにサーバで用意したもの
        public string debugPurchaseProductId;
	}
}
