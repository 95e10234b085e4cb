/*
 * Pairs IDTakeOverRequestLogStructure with a server class whose Init sets Url to
 * Urls.ID_TAKE_OVER_REQUEST. The API class adds no members.
 */
using Models.Util;

namespace Models
{
    public class ServerForIDTakeOverRequest : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
            this.Url = Urls.ID_TAKE_OVER_REQUEST;
		}
	}

    public class IDTakeOverRequest : ApiBase<IDTakeOverRequestLogStructure, ServerForIDTakeOverRequest>
    {
    }
}
