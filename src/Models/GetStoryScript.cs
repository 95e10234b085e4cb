/*
 * Request pairing GetStoryScriptStructure with the ServerForGetStoryScrip server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GetStoryScript : ApiBase<GetStoryScriptStructure, ServerForGetStoryScrip> {

    }
}
