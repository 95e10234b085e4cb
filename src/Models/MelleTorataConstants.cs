/*
 * Defines a root structure holding only the Constants block and a server class whose Init sets Url
 * to Urls.GET_ALL_DATA. A lazily created singleton model ties the two together through
 * ModelsBaseWithServerForJson.
 */
using Utility;

namespace Models
{
    public class MelleTorataConstantsRootStructure : LogBase
    {
        /// <summary>
        /// 各種定数
        /// </summary>
        public ConstantsStructure Constants { get; set; }
    }

    public class ServerForDataConstants : ServerForJson
    {
        protected override void Init()
        {
            Url = Urls.GET_ALL_DATA;
        }
    }

    public class MelleTorataConstants : ModelsBaseWithServerForJson<MelleTorataConstantsRootStructure, ServerForDataConstants>
    {
        #region singleton as NotBehaviour
        static MelleTorataConstants instance;
        public MelleTorataConstants() { }
        /// <summary>
        /// The instance is created on the first call and the same one is returned afterward.
        /// </summary>
        public static MelleTorataConstants GetInstance()
        {
            if (instance == null)
            {
                instance = new MelleTorataConstants();
            }
            return instance;
        }
        #endregion
    }
}
