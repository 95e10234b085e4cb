/*
 * One row in the expansion mission list. Initialize supplies the mission and a resource manager,
 * and SetStatus supplies the receivable and cleared flags. UpdateView writes the description and
 * the first reward summary, then Render shows the reward thumbnail and either the clear overlay or
 * the receive and not-complete buttons. The thumbnail comes from the manager's textures by asset
 * bundle id, and RewardTexuture loads it on demand.
 */
using UnityEngine;

using Utility.Server;

namespace C.Expand.Object
{
    public class ExpandMissionListObject : C.Object.ListObjectBase
    {
        public GameObject Contents;
        public GameObject ThumbnailImage;
        public GameObject CompleteImage;
        public GameObject MissionName;
        public GameObject RewardText;
        public GameObject BtnReceive;
        public GameObject BtnNoComplete;
        public GameObject ClearImage;
        public GameObject ClearOverLay;

        /// <summary>
        /// Source of thumbnails, looked up by asset bundle id.
        /// </summary>
        protected Utility.ResourceManager manager;

        private Models.RewardObject rewardObj;
        protected Texture2D texture;
        /// <summary>
        /// The getter builds the image when none is cached. RenderImage always either stores a
        /// texture or sets noImage, so the wait loop ends after that single call. RenderImage needs
        /// rewardObj, so Render must have run first.
        /// </summary>
        public Texture2D RewardTexuture
        {
            get {
                if( texture == null )
                {
                    RenderImage();
                    while( texture == null && !this.noImage ) continue;
                }
                return texture;
            }
            set { texture = value; }
        }

        //読み込みに失敗したか
        private bool noImage = false;

        //表示部の情報
        private bool canReceive = false;
        private bool isClear = false;

        /// <summary>
        /// Starts as an empty mission so getStructure never returns null before Initialize.
        /// </summary>
        private Models.ExpandMissionStructure expandMission = new Models.ExpandMissionStructure();

        // 親クラスに初期化してもらう
        public void Initialize( Models.ExpandMissionStructure structure, Utility.ResourceManager manager )
        {
            this.expandMission = structure;
            this.manager = manager;
        }

        public void SetStatus( bool canReceive, bool isClear )
        {
            this.canReceive = canReceive;
            this.isClear = isClear;
        }

        private void setText()
        {
            UpdateText( MissionName, expandMission.Desc );

            // Needs at least one entry in RewardObjects.
            UpdateText( RewardText, "報酬:" + expandMission.RewardObjects[0].GetSummary() );
        }

        public void UpdateView()
        {
            setText();

            Render();
        }

        public void Render()
        {
            // Only the first reward gets a thumbnail; with no reward data, rewardObj and the image
            // are left unchanged.
            if( expandMission.RewardDatas.Count > 0 )			//報酬情報を表示する
            {
                rewardObj = expandMission.RewardDatas[0].ToRewardObject();
                RenderImage();
            }


            // A cleared row shows only the overlay and image; the buttons keep whatever state they
            // already had.
            if( isClear ){
                this.ClearOverLay.SetActive( true );
                this.ClearImage.SetActive( true );
            }
            else
            {
                // Receivable rows show the receive button and complete mark; other rows show the
                // not-complete button.
                BtnReceive.SetActive( canReceive );
                CompleteImage.SetActive( canReceive );
                BtnNoComplete.SetActive( !canReceive );
            }
        }

        public void RenderImage()
        {
            Models.AssetBundleInfoStructure abInfo = rewardObj.GetImageAssetBundleInfo();
            // A reward without image bundle info is marked as having no image, and the thumbnail
            // is left untouched.
            if (abInfo == null) { noImage = true; return; }
            
            // This local texture hides the field; the field is filled through the property below.
            Texture2D texture = manager.GetTexture( abInfo.Id );
            noImage = ( texture == null );
            // The thumbnail is forced to 45x45 regardless of the texture's size.
            ThumbnailImage.transform.localScale = new Vector3 (45, 45, -10);;
            SetUITexture ( ThumbnailImage, texture );
            RewardTexuture = texture;
        }

        public Models.ExpandMissionStructure getStructure()
        {
            return this.expandMission;
        }
    }
}
