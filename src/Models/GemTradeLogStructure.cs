/*
 * Gem trade data, which holds only the product key being traded.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GemTradeLogStructure : ApiLogBase

    {
        public string ProductKey { get; set; }
    }
}
