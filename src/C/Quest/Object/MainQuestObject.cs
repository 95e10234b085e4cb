/*
 * Fills one quest row from the UserQuestStructure given to Init: quest points, name, stage arrows,
 * an area-stage label, NEW flag, boss level and a reward image. Stage arrows are the Advance
 * children named Icon00 to Icon03, limited to the quest's stage count, each given a cleared or
 * not-cleared sprite. If onClearShowMode runs before UpdateView, the last cleared arrow is set
 * back to not-cleared and a moving icon is tweened onto it, while ShowStepUp shows the icon and
 * plays two sounds. The reward image loads asynchronously, and a marker object is shown when no
 * image is available.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;
using System;
 
namespace C.Quest.Object
{
	/// <summary>
	/// クエストリストオブジェクトコントローラ
	/// </summary>
	public class MainQuestObject : C.Object.ListObjectBase
	{	 
		public GameObject BossLevel;
		
		public GameObject LabelHp;
		public GameObject QuestName;
		public GameObject QuestPart;
		public GameObject Advance;
		public GameObject go_NewIcon;
        public GameObject MoveAdvanceIcon;
		
		// クエストクリア時のエフェクト処理用
		private bool ClearShowMode = false;
		/// <summary>
		/// Index among all Advance children, not the stage index, of the last cleared arrow; -1
		/// until one is found and kept across calls.
		/// </summary>
		int lastClearStageIndex = -1;
			
		protected UserQuestStructure Structure;
		protected QuestResultLogStructure QuestLogStructure;
		
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="st">ユーザ構造体</param>
		public void Init(UserQuestStructure st) {
			this.Structure = st;
		}
		
		public void SetLog(QuestResultLogStructure logSt) {
			this.QuestLogStructure = logSt;
		}
		
		public UserQuestStructure GetStructure() {
			return Structure;
		}

		/// <summary>
		/// クリア演出有りモードにします
		/// </summary>
		public void onClearShowMode() {
			ClearShowMode = true;
		}

        /// <summary>
        /// Waits 0.5 s, shows the moving icon with a sound, then plays a second sound 0.8 s later
        /// and ends 0.2 s after that, 1.5 s in all.
        /// </summary>
        public System.Collections.IEnumerator ShowStepUp()
        {

             
            yield return new WaitForSeconds(0.5f);
            MoveAdvanceIcon.SetActive(true);
            SoundManager.Instance.PlaySE("SE031");  
            yield return new WaitForSeconds(0.8f); 
            SoundManager.Instance.PlaySE("SE026");
            yield return new WaitForSeconds(0.2f); 

        }

        /// <summary>
        /// The icon tweens from 27 units left of the target to the target and is placed at the
        /// start first; arrow at x 60 gives 33 to 60. Type 0 also enables the alpha tween.
        /// </summary>
        private void setUpMoveAdvanceIcon(GameObject tgt , int type)
        {
            Vector3 p;

            switch (type)
            {
                case 0:

                    MoveAdvanceIcon.GetComponent<TweenAlpha>().enabled = true;
                    
                    p = tgt.transform.localPosition;
                    TweenPosition tPos = MoveAdvanceIcon.GetComponent<TweenPosition>();

                    tPos.to = p;
                    p.x -= 27;
                    tPos.from = p;

                    MoveAdvanceIcon.transform.localPosition = p;
                    break;

                case 1:
                case 2:
                default:

                    p = tgt.transform.localPosition;
                    TweenPosition tPos2 = MoveAdvanceIcon.GetComponent<TweenPosition>();

                    tPos2.to = p;
                    p.x -= 27;
                    tPos2.from = p;

                    MoveAdvanceIcon.transform.localPosition = p;

                    break;
            }
          
        }

		/// <summary>
		/// Advance内の子オブジェクト名
		/// </summary>
		/// <returns></returns>
		public List<string> GetAdvanceChildNames () {
			// StageIds.Count must be from 0 to 4, since GetRange throws for a count beyond the
			// four names.
			List<string> nameList = new List<string> { "Icon00","Icon01","Icon02","Icon03"};
			int cnt = Structure.Quest.StageIds.Count;
			return nameList.GetRange(0,cnt);
		}
		
		/// <summary>
		/// 表示データをアップデートします
		/// </summary>
		public void UpdateView() {
            QuestStructure quest = Structure.Quest;

			//HP
			UILabel hp  = LabelHp.GetComponent<UILabel>();
			hp.text = quest.QuestPt.ToString();

            //クエスト名
			UILabel qname  = QuestName.GetComponent<UILabel>();
			qname.text = quest.Name;

            //未クリアorクリアマーク
			List<string> advanceChildNames = GetAdvanceChildNames();
			int childCount = this.Advance.transform.childCount;
			// Counts only matching arrows, so it is the stage index checked against
			// ClearedStageIndex, while childIndex counts every child.
			int parentIndex = 0;
			for (int childIndex = 0; childIndex < childCount; childIndex++) {
				GameObject child = this.Advance.transform.GetChild(childIndex).gameObject;

				if (advanceChildNames.Contains(child.name)) {

					UISprite chSprite = child.GetComponent<UISprite>();

					// クリア・未クリアでその画像変更
					if (Structure.ClearedStageIndex != null && Structure.ClearedStageIndex.Contains(parentIndex)) {

                        lastClearStageIndex = childIndex;
						chSprite.spriteName = "arrow_quest_already"; //クリア
					}
					else {
						chSprite.spriteName = "arrow_quest_still"; //未クリア
					}
					// 自奴表示
					child.SetActive(true);	
					parentIndex ++;
				}
				else {
					// 非表示
					child.SetActive(false);
				}
			}

            //クエスト名称
			UILabel partname  = QuestPart.GetComponent<UILabel>();
            Logger.Log(lastClearStageIndex);
			// AreaId is parsed, reduced by one and clamped at 0; with AreaId "3" and the last
			// cleared arrow at child 1, the label reads "2-3", and with none cleared, "2-1".
			Int32 areaid = Int32.Parse(quest.AreaId) - 1;
            if (areaid < 0) { areaid = 0; }
            partname.text = string.Format("{0}-{1}",areaid,lastClearStageIndex + 2);

            //クリア時の演出系処理
            if (ClearShowMode) { 

                // Type 0 is the first child, 2 the last child, 1 anything between;
                // setUpMoveAdvanceIcon handles 1 and 2 alike.
                int type = 1;
                if (lastClearStageIndex == 0) {
                    type = 0;
                }
                else if (lastClearStageIndex == childCount - 1) {
                    type = 2;
                }

                GameObject lastClearPart = this.Advance.transform.GetChild(lastClearStageIndex).gameObject;

                UISprite chSprite = lastClearPart.GetComponent<UISprite>();

                // The arrow shows as not cleared until the moving icon arrives on it.
                chSprite.spriteName = "arrow_quest_still"; //未クリア

              

                setUpMoveAdvanceIcon(lastClearPart , type );
               

                // Runs on this row, so deactivating the row stops the sequence.
                StartCoroutine(ShowStepUp());
            }

			// NEWアイコンのアクティブ状態
			this.go_NewIcon.SetActive(Structure.IsNew);
			
			
			
	        
	        BossLevel.GetComponent<UILabel>().text = quest.BossLevel.ToString();
	        
            //報酬アイテムキャラ画像バナー
            LoadBonusItemImage();
			
		}

        private void LoadBonusItemImage()
        {
             
            // Both are found by fixed paths under this row's dynamic_parts/BonusCharge.
            GameObject itemImg = this.gameObject.transform.FindChild("dynamic_parts/BonusCharge/itemImg").gameObject;
            GameObject ChargeItem = this.gameObject.transform.FindChild("dynamic_parts/BonusCharge/ChargeItem").gameObject;
            
            if (ChargeItem != null) {

                AssetBundleInfoStructure abInfo = null;
                // The reward's image info comes from the quest's clear reward; without it
                // ChargeItem is shown and no load starts.
                abInfo = Structure.Quest.ClearRewardData.ToRewardObject().GetImageAssetBundleInfo();

                if (abInfo == null) {
                    ChargeItem.SetActive(true);
                    return;
                }
                
                AssetBundleRequestManager<Texture2D> req = new AssetBundleRequestManager<Texture2D>(abInfo);
                
                // On a null texture ChargeItem is shown; otherwise the texture goes to itemImg and
                // ChargeItem is left unchanged.
                req.SetCallback((texture) => { 
                    //request が不完全なら戻る
                    if (texture == null) 
                    {
                        ChargeItem.SetActive(true);
                        return;
                    }
					
					GameObject ui = itemImg;
                    
                    SetUITexture(ui, texture);
                    
                });
                
                // Like the helper row's card image, the load runs on G.Instance rather than on
                // this row.
                G.Instance.StartCoroutine(req.Load(null, false, true));
            }
        }
	}
}
