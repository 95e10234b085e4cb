using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// Request for the test set-up TestKey (TearDown to undo it); the answer may carry a user to
    /// play as and parameters for the test.
    /// </summary>
    public class GetTestDataLogStructure : ApiLogBase
    {
        public string TestKey { get; set; }
        public bool TearDown { get; set; }
        public UserStructure TestUser { get; set; }
        public Dictionary<string, string> TestParams { get; set; }
    }

    public class ServerForGetTestData : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.GET_TEST_DATA;
        }
    }

    public class GetTestData : ApiBase<GetTestDataLogStructure, ServerForGetTestData>
    {
    }
}
