/*
 * Request pairing ExpandMissionReceiveStructure with ServerForExpandMissionReceive.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandMissionReceive : ApiBase<ExpandMissionReceiveStructure, ServerForExpandMissionReceive> {

    }
}
