/*
 * URL lookup request with noGiveup set; its data is in GetUrlLogStructure.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GetUrl : ApiBase<GetUrlLogStructure, ServerForGetUrl> 
    {
        public GetUrl()
        {
            noGiveup = true;
        }
    }
}
