/*
 * Shows one material requirement for a facility construction. Init stores the table row and its
 * item. UpdateView compares the required count with what the user owns and writes the name label,
 * with a red shortage line when the user is short, and the owned-count label. UpdateImage loads
 * the item image asynchronously into the Thumb child and shows the Loading/LoadBG children during
 * the load. The image callback then calls UpdateView again. Init must come before either update,
 * because both read materialTable and itemStructure. GetItemTexture reads back whatever texture
 * Thumb currently shows.
 */
using UnityEngine;

using System;
using System.Collections;

using Models;

using Utility;
using Utility.Server;

namespace C.Expand.Object
{
    // ファシリティ拡張資材
    public class ExpandMaterialObject : drataLorBehaviour
    {
        /// <summary>
        /// Item name and required count.
        /// </summary>
        private const string nameFormat = "{0}×{1}";
        /// <summary>
        /// Adds a second line with the missing count in red, then resets the colour to white using
        /// NGUI colour tags.
        /// </summary>
        private const string nameFormatInShort = "{0}×{1}\n[ff0000]{2}個不足[ffffff]";

        // 表示物
        public GameObject ItemName;
        public GameObject ItemNum;

        private AssetBundleRequestManager<Texture2D> abRequest;

        private ConstructionMaterialTableStructure materialTable;
        private ItemStructure itemStructure;

        public void Init( ConstructionMaterialTableStructure table )
        {
            materialTable   = table;
            itemStructure   = materialTable.Item;
        }

        // 最新情報を反映する
        public void UpdateView()
        {
            string itemNameText = null;

            // 足りているか？
            UserItemStructure userItemStructure = G.Instance.User.St.Uitems.Find( (UserItemStructure item) =>
            {
                // List.Find returns the first owned entry with the same item Id, or null if the
                // user owns none.
                return item.Id == itemStructure.Id;
            });

            // Starts from the negative requirement and adds the owned count. For example, needing
            // 5 and owning 2 gives -3, so the label reports 3 missing. Owning 5 gives 0, and the
            // plain format is used. With no owned entry the value stays at minus the requirement.
            int shortageNum = -materialTable.Num;
            if( userItemStructure != null )
            {
                shortageNum += userItemStructure.Num;
            }

            // 足りていなかったらフォーマットを変更する
            if( shortageNum < 0 )
            {
                itemNameText = string.Format( nameFormatInShort,
                                              itemStructure.Name,
                                              materialTable.Num,
                                              -shortageNum );
            }
            else
            {
                itemNameText = string.Format( nameFormat,
                                              itemStructure.Name,
                                              materialTable.Num );
            }

            ItemName.GetComponent<UILabel>().text = itemNameText;
            // Shows the owned count, or 0 when the user has no entry for this item.
            ItemNum.GetComponent<UILabel>().text = "×" + ( userItemStructure != null ? userItemStructure.Num : 0 ).ToString();

            ItemName.SetActive( true );
            ItemNum.SetActive( true );
        }

        // 画像更新
        public void UpdateImage()
        {
            // アセットバンドル取得
            G.Instance.StartCoroutine( RequestAssetBundle() );
        }

        private IEnumerator RequestAssetBundle()
        {
            // Starting the coroutine runs it up to its first yield right away, so the loading
            // children appear before the request is built.
            G.Instance.StartCoroutine( VisNowLoading( true ) );

            // アイテム画像をアセットバンドルから取得する
            // アセットバンドル取得
            AssetBundleInfoStructure abInfo = itemStructure.ImageAssetBundleInfo;
            if( abInfo == null )
                yield break;

            // The request is kept in a field; every call to UpdateImage replaces it.
            abRequest = new AssetBundleRequestManager<Texture2D>( abInfo );
            abRequest.SetCallback( (texture) =>
            {
                if( texture == null ) return;

                // The prefab must have a child named "Thumb" to receive the texture.
                GameObject Thumb = this.transform.FindChild("Thumb").gameObject;
                SetUITexture( Thumb , texture );


                UITexture imgTexture            = Thumb.GetComponent<UITexture>();
                imgTexture.color                = new Color( 255 , 255 , 255 , 1f);


                // ロード終了
                G.Instance.StartCoroutine( VisNowLoading( false ) ); 

                // ビュー更新
                UpdateView();
            } );
            // Loading runs on G.Instance. This coroutine yields once and ends without waiting, and
            // the callback does the remaining work.
            G.Instance.StartCoroutine( abRequest.Load() );

            yield return null;
        }

        // アイテムの画像を返す
        public Texture2D GetItemTexture()
        {
            GameObject thumbTransform = this.transform.FindChild( "Thumb" ).gameObject;

            if( thumbTransform == null )
                return null;

            // Returns null when Thumb has no UITexture or no texture has been assigned yet, for
            // example before the image callback has run.
            UITexture iTextureObject = thumbTransform.GetComponent<UITexture>();

            if( iTextureObject == null || iTextureObject.mainTexture == null ) 
                return null;

            // Assumes whatever texture is assigned is a Texture2D.
            return ( Texture2D )iTextureObject.mainTexture;
        }

        /// <summary>
        /// Toggles the "Loading" and "LoadBG" children together, ignoring either one if it is
        /// missing. The change happens on the first step, before the yield.
        /// </summary>
        private IEnumerator VisNowLoading( bool visFlag )
        {
            Transform loading = this.transform.FindChild( "Loading" );
            Transform loadingBg = this.transform.FindChild( "LoadBG" );

            if ( loading ) {
                loading.gameObject.SetActive( visFlag );
            }
            if ( loadingBg ) {
                loadingBg.gameObject.SetActive( visFlag );
            }

            yield return null;
        }

    }
}
