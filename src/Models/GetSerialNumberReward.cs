/*
 * Request pairing GetSerialNumberRewardLogStructure with ServerForGetSerialNumberReward.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GetSerialNumberReward : ApiBase<GetSerialNumberRewardLogStructure, ServerForGetSerialNumberReward> {	
	}
}
