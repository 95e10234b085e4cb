/*
 * Pairs IDTakeOverLogStructure with a server class whose Url is Urls.ID_TAKE_OVER.
 */
namespace Models
{
	public class ServerForIDTakeOver : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.ID_TAKE_OVER;
		}
	}

    public class IDTakeOver : ApiBase<IDTakeOverLogStructure, ServerForIDTakeOver>
    {
    }
}
