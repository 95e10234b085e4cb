/*
 * Holds the data shapes for a user log list. UserLogs entries carry a name, type, sort order,
 * value and bronze, silver and gold figures. UserLogTypes entries carry a name and sort order. No
 * behaviour is defined here.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
    #region UserLogRootStructure

    public class UserLogRootStructure : ApiLogBase
    {
        public List<UserLogStructure> UserLogs { get; set; }
        public List<UserLogTypeStructure> UserLogTypes { get; set; }
    }
    #endregion

    #region UserLogTypeStructure

    public class UserLogTypeStructure : BaseStructure
    {
        public string Name { get; set; }
        public int Sort { get; set; }
    }
    #endregion

    #region UserLogStructure

    public class UserLogStructure : BaseStructure
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Sort { get; set; }
        public int Value { get; set; }
        public int Bronze { get; set; }
        public int Silver { get; set; }
        public int Gold { get; set; }
    }
    #endregion
}
