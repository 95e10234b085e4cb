/*
 * Request pairing ExpandUpwellFinishStructure with the ServerForExpandUpwellFinish server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandUpwellFinish : ApiBase<ExpandUpwellFinishStructure, ServerForExpandUpwellFinish> {

    }
}
