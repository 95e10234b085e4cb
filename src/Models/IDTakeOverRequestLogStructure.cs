using Models.Util;

namespace Models
{
    //リクエスト
    public class IDTakeOverRequestLogStructure : ApiLogBase
    {
        //パスワード
        public string Password { get; set; }

        //引き継ぎコード
        public string TakeOverCode { get; set; }

        //引き継ぎパスワード
        public string TakeOverPassword { get; set; }

        //引き継ぎ期限
        public UtilTime TakeOverLimitDt { get; set; }
    }
}
