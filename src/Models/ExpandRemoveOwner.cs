using UnityEngine;
using Utility;
using Utility.Util;
using Utility.CsvParser;
using Utility.Server;

namespace Models
{
    /// <summary>
    /// Call to remove an owner; it uses only base behaviour.
    /// </summary>
    public class ExpandRemoveOwner : ApiBase<ExpandRemoveOwnerStructure, ServerForExpandRemoveOwner>
    {
    }
}
