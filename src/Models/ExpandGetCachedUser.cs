/*
 * Request pairing ExpandGetCachedUserDataStructure with ServerForExpandGetCachedUserData.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandGetCachedUser : ApiBase<ExpandGetCachedUserDataStructure, ServerForExpandGetCachedUserData> {

    }
}
