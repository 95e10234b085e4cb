/*
 * Mission receive data: a mission id and a receive mission id.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandMissionReceiveStructure : ApiLogBase

    {
        public string MissionId { get; set; }
        public string ReceiveMissionId { get; set; }
    }
}
