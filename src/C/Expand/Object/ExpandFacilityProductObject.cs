/*
 * Shows what a facility has produced as a tappable object. Init stores the user facility, the
 * harvest prefab and the castle component, and sends taps on this object to the castle component's
 * DoHarvestCheckTime. UpdateView destroys everything spawned earlier and spawns one reward prefab
 * chosen by the facility's RewardType ("card" or "item"), then resets the box collider.
 * OpenObjects asks each spawned object that has a reward controller to play its Open animation.
 * The typed CreateObject overloads load a card's dot-image material or an item's 30x30 texture
 * asynchronously and stack sprite clones at one point. All of these share createdObjects, so Init
 * must run before UpdateView or OpenObjects.
 */
using System.Collections.Generic;

using UnityEngine;

using Models;
using Utility;
using Utility.Server;

namespace C.Expand.Object
{
    public class ExpandFacilityProductObject : drataLorBehaviour
    {
        /// <summary>
        /// Template cloned by the card and item overloads; each clone is moved under this
        /// template's own parent.
        /// </summary>
        public GameObject spriteObject;
        public GameObject container;

        private const int thinOutCount = 50;
        
        private UserFacilityStructure uFacility;
        
        private List<RewardData> rewards;

        private GameObject harvestAnimePrefab;

        // 収穫済みか
        private bool hasHarvested = false;
        // 間引き率
        private float thinOutRate = 1f;

        private ExpandCastleComponent expandCastleComponent;

        /// <summary>
        /// Every GameObject spawned by this class. UpdateView destroys and clears these objects,
        /// and OpenObjects walks them; the list is null until Init runs.
        /// </summary>
        private List<GameObject> createdObjects;

        /// <summary>
        /// Only replaces the facility record; nothing is rebuilt until UpdateView runs.
        /// </summary>
        public void SetData( UserFacilityStructure userFacility )
        {
            uFacility = userFacility;

        }

        public void Init( UserFacilityStructure userFacility, GameObject harvestPrefab, ExpandCastleComponent castleComponent )
        {
            // データ設定
            SetData( userFacility );

            // ハーベスト見た目リソース
            harvestAnimePrefab = harvestPrefab;

            // キャッスルコンポーネント
            expandCastleComponent = castleComponent;

            // Reads expandCastleComponent.gameObject, so the castle component passed to Init must
            // not be null.
            SetButtonEvent( gameObject, "OnClick", expandCastleComponent.gameObject, "DoHarvestCheckTime", false );

            // The list is created only here, so calling UpdateView or OpenObjects before Init
            // fails on a null list.
            createdObjects = new List<GameObject>();
        }

        public void UpdateView()
        {
            // Earlier spawns are destroyed first so repeated refreshes do not stack copies;
            // entries that are null, or already destroyed (Unity compares these as null), are
            // skipped.
            foreach( GameObject commit in createdObjects )
            {
                if( commit == null )
                    continue;

                Destroy( commit );
            }
            createdObjects.Clear();

            // オブジェクト
            CreateObject();

            // コライダーサイズを変更する
            SetColliderSize();

            return;
        }
        
        /// <summary>
        /// Zeroes the local position and the world rotation, so every clone given to this method
        /// sits on the same spot with no tilt.
        /// </summary>
        private void PileUpProduct( GameObject product )
        {
            // 重ねるのでポジション０
            product.transform.localPosition = Vector3.zero;

            // 回転を0
            product.transform.eulerAngles = Vector3.zero;
        }

        private void CreateObject() 
        {
            // Only "card" and "item" map to a prefab path; any other RewardType leaves the name
            // empty, and the method returns without spawning anything.
            string prefabName = string.Empty;
            if( uFacility.RewardType == "card" )
            {
                prefabName = "Prefab/Expand/ExpandCard";
            }
            else if( uFacility.RewardType == "item" )
            {
                prefabName = "Prefab/Expand/ExpandTreasureBox";
            }

            if( string.IsNullOrEmpty( prefabName ) )
                return;

            GameObject rewardObjectPrefab = ( GameObject )Resources.Load( prefabName, typeof( GameObject ) );

            GameObject rewardObject = GetInstantiate( rewardObjectPrefab );

            // The prefab's reward controller places the instance under this object; if the prefab
            // has no controller, this code does not reparent the instance.
            ExpandRewardObjectController rewardController = rewardObject.GetComponent<ExpandRewardObjectController>();
            if( rewardController != null )
            {
                rewardController.Init( transform );
            }

            createdObjects.Add( rewardObject );
        }

        /// <summary>
        /// Spawned objects without an ExpandRewardObjectController, such as plain sprite clones,
        /// are passed over.
        /// </summary>
        public void OpenObjects( GameObject source )
        {
            foreach( GameObject createdObject in createdObjects )
            {
                ExpandRewardObjectController rewardController = createdObject.GetComponent<ExpandRewardObjectController>();
                if( rewardController != null )
                {
                    rewardController.Open();
                }
            }

        }

        /// <summary>
        /// Uses a fixed 60x60 tap area centred on the object, whatever reward was spawned; a
        /// BoxCollider must exist on this object.
        /// </summary>
        private void SetColliderSize()
        {
            BoxCollider boxCollider = GetComponent<BoxCollider>();

            boxCollider.center  = Vector3.zero;
            boxCollider.size    = new Vector3( 60f, 60f, 1f );
        }
        
        /// <summary>
        /// Walks user card to card to dot-image bundle info; a null at any step ends the method
        /// with nothing spawned.
        /// </summary>
        private void CreateObject( CardRewardObject rewardObject )
        {
            // うちカードモデル取得
            UserCardStructure uCardStructure = rewardObject.GetContent();
            if( uCardStructure == null )
            {
                return;
            }

            CardStructure cardStructure = uCardStructure.Card;
            if( cardStructure == null )
            {
                return;
            }

            AssetBundleInfoStructure abInfo = cardStructure.DotImagesAssetBundleInfo;
            if( abInfo == null )
            {
                return;
            }

            // The material arrives later through the callback, so the clone below is created only
            // after the load succeeds.
            AssetBundleRequestManager<Material> request = new AssetBundleRequestManager<Material>( abInfo );
            request.SetCallback( (Material material) => 
            {
                if( material == null ) return;

                GameObject newObj = GetInstantiate( spriteObject );
                createdObjects.Add( newObj );

                // The clone is added to createdObjects before it is positioned, so a refresh or
                // OpenObjects still reaches it.
                newObj.transform.parent     = spriteObject.transform.parent;                               // 親子設定

                // Plays the card's dot animation named "wait", using the card's AttackWaitFrame
                // setting.
                SetUISpriteAnimation( newObj, material, abInfo, cardStructure.MoveSetting.AttackWaitFrame, "wait" );

                // These lines move and scale the clone's parent, not the clone. That parent is
                // spriteObject's parent, so the card's centre offset and UnitMagnification apply
                // to the whole shared container.
                Vector3 tmpPos                  = newObj.transform.parent.localPosition;
                tmpPos.x                        = cardStructure.MoveSetting.CenterPositionX;
                tmpPos.y                        = cardStructure.MoveSetting.CenterPositionY;
                newObj.transform.parent.localPosition = tmpPos;
                newObj.transform.parent.localScale    = new Vector3( cardStructure.MoveSetting.UnitMagnification, cardStructure.MoveSetting.UnitMagnification, 1f );

                PileUpProduct( newObj );
            });
            
            // The load coroutine runs on G.Instance, so its lifetime follows that object rather
            // than this one.
            G.Instance.StartCoroutine( request.Load() );
        }
        
        /// <summary>
        /// Same flow as the card overload, but it clones one flat sprite per unit of the item
        /// amount.
        /// </summary>
        private void CreateObject( ItemRewardObject rewardObject )
        {
            // うちアイテムモデル取得
            ItemStructure iStructure = rewardObject.GetContent();
            if( iStructure == null )
            {
                return;
            }
            
            // アセットバンドル取得
            AssetBundleInfoStructure abInfo = iStructure.Image30x30AssetBundleInfo;
            // Uses the small 30x30 image bundle; if the bundle info is missing, nothing is
            // spawned.
            if( abInfo == null )
            {
                return;
            }

            AssetBundleRequestManager<Texture2D> request = new AssetBundleRequestManager<Texture2D>( abInfo );
            request.SetCallback( (Texture2D texture) =>
            {
                // A failed load (null texture) leaves no clones at all.
                if( texture == null ) return;

                // ドロップ品の数を間引きする
                for( int i = ( int )( rewardObject.GetAmount() * thinOutRate ); i > 0; --i )
                {
                    // The count is the amount times thinOutRate, truncated: with an amount of 7
                    // and a rate of 1 there are 7 clones, and with a rate of 0.5 there would be 3.
                    // Each clone is scaled to the texture's pixel size, so a 30x30 image gives a
                    // 30x30 local scale.
                    GameObject newObj = GetInstantiate( spriteObject );
                    createdObjects.Add( newObj );

                    // スプライトに使指定アイテムの画像を貼る
                    SetUITexture( newObj, texture );


                    // 親子設定
                    newObj.transform.parent = spriteObject.transform.parent;

                    // 拡大縮小
                    newObj.transform.localScale = new Vector3( texture.width, texture.height, 1f );

                    PileUpProduct( newObj );
                }
            });

            G.Instance.StartCoroutine( request.Load() );
        }
        
        /// <summary>
        /// The gold, gacha-point, card-ability, cube and gem overloads create no visuals.
        /// </summary>
        private void CreateObject( GoldRewardObject rewardObject )
        {
        }
        
        private void CreateObject( GachaPtRewardObject rewardObject )
        {
            
        }

        private void CreateObject( CardAbilityRewardObject rewardObject )
        {
            
        }
        
        private void CreateObject( CubeRewardObject rewardObject )
        {
            
        }
        
        private void CreateObject( GemRewardObject rewardObject )
        {
        }
    }
}
