/*
 * Present data: keys and types to receive, listed and received presents, a received count,
 * not-received flags and list, and a card log. IsReceived and Page are plain fields that
 * GetAndUpdatePresent.Init resets.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class GetAndUpdatePresentLogStructure : ApiLogBase
	{
        public List<string> ReceivePresentKeys { get; set; }
        public List<string> ReceiveTypes { get; set; }
        public List<PresentStructure> Presents { get; set; } 
        public List<PresentStructure> ReceivedPresents { get; set; }
        public int ReceivedCount { get; set; }
        public bool HaveNotReceived { get; set; }
        public List<string> HaveNotReceivedList { get; set; }
        public GachaLogStructure CardGetLog { get; set; }
        public bool IsReceived = false;
        public int Page;
	}
}
