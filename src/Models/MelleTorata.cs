/*
 * Pairs a ServerForJson subclass whose Init sets Url to Urls.GET_ALL_DATA with a lazily created
 * singleton model built on ModelsBaseWithServer over MelleTorataRootStructure and that server
 * type.
 */
namespace Models
{
    public class ServerForData : ServerForJson
    {
        protected override void Init()
        {
            Url = Urls.GET_ALL_DATA;
        }
    }

    public class MelleTorata : ModelsBaseWithServer<MelleTorataRootStructure, ServerForData>
    {
        #region singleton as NotBehaviour
        static MelleTorata instance;
        public MelleTorata() { }
        public static MelleTorata GetInstance()
        {
            if (instance == null)
            {
                instance = new MelleTorata();
            }
            return instance;
        }
        #endregion
    }
}
