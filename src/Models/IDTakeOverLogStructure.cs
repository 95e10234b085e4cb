/*
 * ID takeover data: the takeover code and its matching password.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class IDTakeOverLogStructure : ApiLogBase

    {
        public string TakeoverCode { get; set; }
        public string TakeoverPassword { get; set; }
    }
}
