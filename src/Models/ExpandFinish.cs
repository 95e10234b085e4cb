/*
 * Request pairing ExpandFinishStructure with the ServerForExpandFinish server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandFinish : ApiBase<ExpandFinishStructure, ServerForExpandFinish> {

    }
}
