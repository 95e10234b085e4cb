/*
 * Page control for a list. Init finds the buttons and the label and points each button at a
 * navigation coroutine. Every move goes through UpdatePage, which limits the page to 1..maxPage
 * and refuses to start while another change runs. It then redraws the label and buttons and awaits
 * updateListViewHandler with the page delta. SavePage and AssignSavedPage keep the page per key
 * prefix in G.Instance.Storage.
 */
using UnityEngine;
using System.Collections;
using Utility;

namespace UIScripts.CommonParts
{
    public class ListPager : C.drataLorBehaviour
    {
		/// <summary>
		/// Total item count, items per page, and the current 1-based page.
		/// </summary>
		public int maxNum;
		public int perPage;
		public int page;

		/// <summary>
		/// When a flag is false, the matching children are not looked up in Init.
		/// </summary>
		public bool haveBtn = true;
		public bool haveSkipBtn = true;
		public bool havePageLabel = true;

		public GameObject go_BtnNext;
		public GameObject go_BtnBack;
		public GameObject go_BtnTop;
		public GameObject go_BtnEnd;
		public GameObject go_Label_Pager;

		/// <summary>
		/// True while UpdatePage runs; overlapping requests are dropped.
		/// </summary>
		public bool onChange;
		/// <summary>
		/// Makes HaveBackPage and HaveNextPage always true; UpdatePage still limits the page to
		/// 1..maxPage.
		/// </summary>
		public bool isLoop;

		///** handler **/
		public event UpdateListViewHandler updateListViewHandler;

		public void Init(int maxNum, int perPage) {
			if (haveBtn) {
				if (this.go_BtnNext == null) {
					this.go_BtnNext = transform.FindChild("BtnNext").gameObject;
				}
				if (this.go_BtnBack == null) {
					this.go_BtnBack = transform.FindChild("BtnBack").gameObject;
				}
				// Gives the coroutine method names as OnClick targets on this GameObject.
				SetButtonEvent(this.go_BtnNext, "OnClick", this.gameObject, "goNext", false);
				SetButtonEvent(this.go_BtnBack, "OnClick", this.gameObject, "goBack", false);
			}
			if (haveSkipBtn) {
				if (this.go_BtnTop == null) {
					this.go_BtnTop = transform.FindChild("BtnTop").gameObject;
				}
				if (this.go_BtnEnd == null) {
					this.go_BtnEnd = transform.FindChild("BtnEnd").gameObject;
				}
				SetButtonEvent(this.go_BtnTop, "OnClick", this.gameObject, "goTop", false);
				SetButtonEvent(this.go_BtnEnd, "OnClick", this.gameObject, "goEnd", false);
			}
			if (havePageLabel && this.go_Label_Pager == null) {
				this.go_Label_Pager = transform.FindChild("value").gameObject;
			}
            this.maxNum = maxNum;
            this.perPage = perPage;
            // Init always resets to page 1 and clears any in-progress state.
            this.page = 1;
			this.onChange = false;
		}

        public void UpdateMaxNum(int maxNum) {
            this.maxNum = maxNum;
        }

        /// <summary>
        /// Rounds up, for example 25 items at 10 per page give 2 + 1 = 3 pages. Zero items still
        /// give 1 page. perPage must not be zero when maxNum is not.
        /// </summary>
        public int maxPage {
            get  {
                if(this.maxNum == 0) {
                    return 1;
                }
                int result = this.maxNum / this.perPage;
                if(this.maxNum % this.perPage > 0) {
                    result = result + 1;
                }
                return result;
            }
        }

		public bool HaveBackPage {
			get {
				if (page > 1 || isLoop) {
					return true;
				} else {
					return false;
				}
			}
		}

		public bool HaveNextPage {
			get {
				if (page < maxPage || isLoop) {
					return true;
				} else {
					return false;
				}
			}
		}

        public IEnumerator UpdatePage() {
            return UpdatePage(page);
        }

        /// <summary>
        /// The parameter hides the field. For example, a request for 0 becomes 1, and 5 becomes 3
        /// when maxPage is 3.
        /// </summary>
        public IEnumerator UpdatePage(int page) {
			if (page < 1) {
				page = 1;
			}
			if (page > maxPage) {
				page = maxPage;
			}

			if(this.onChange) {
				yield break;
			}
            this.onChange = true;

            // Old page minus new page, for example -1 when moving from 2 to 3.
            int update = this.page - page;
            this.page = page;
            UpdateView();

            if(this.updateListViewHandler != null) {
                // onChange is cleared only after the handler finishes, which blocks clicks during
                // the list refresh.
                yield return StartCoroutine(this.updateListViewHandler(update, this.page, perPage));
            }
			this.onChange = false;
        }

        public IEnumerator goBack() {
            yield return StartCoroutine(UpdatePage(this.page - 1));
        }

        public IEnumerator goNext() {
            yield return StartCoroutine(UpdatePage(this.page + 1));
        }

        public IEnumerator goTop() {
            yield return StartCoroutine(UpdatePage(1));
        }

        public IEnumerator goEnd() {
            yield return StartCoroutine(UpdatePage(this.maxPage));
        }

        /// <summary>
        /// On a single page the label turns gray and all four buttons are switched off.
        /// </summary>
        public void UpdateView() {
			if (havePageLabel) {
					//ページは１から表示
                UpdateText(go_Label_Pager, string.Format("{0}/{1}", this.page, this.maxPage));
				if (this.page == 1 && this.maxPage == 1) {
					this.go_Label_Pager.GetComponent<UILabel>().color = Color.gray;
				} else {
					this.go_Label_Pager.GetComponent<UILabel>().color = Color.white;
				}
			}
            if(page == 1) {
                offPagerButton(this.go_BtnBack);
                offPagerButton(this.go_BtnTop);
            } else {
                onPagerButton(this.go_BtnBack);
                onPagerButton(this.go_BtnTop);
            }
            if(page == maxPage) {
                offPagerButton(this.go_BtnNext);
                offPagerButton(this.go_BtnEnd);
            } else {
                onPagerButton(this.go_BtnNext);
                onPagerButton(this.go_BtnEnd);
            }
        }

        /// <summary>
        /// Unset buttons are skipped. Disabling the collider blocks taps, and the "img" sprite is
        /// dimmed to half alpha.
        /// </summary>
        private void offPagerButton(GameObject go) {
            if(go == null) {
                return;
            }
            go.GetComponent<BoxCollider>().enabled = false;
            go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 0.5f);
        }

        private void onPagerButton(GameObject go) {
            if(go == null) {
                return;
            }
            go.GetComponent<BoxCollider>().enabled = true;
            go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
        }
		
		// ページ保存メソッド
		public void SavePage(string keyPrefix, int page) {
			// ページ情報、と同時に、リストMAX数も保存する
			SavePageNumber(keyPrefix, page);
			// Storing maxNum lets AssignSavedPage tell whether the list size has changed.
			SaveMaxNumber(keyPrefix, maxNum);
		}

		// Tween後、Pages数が同じならセーブしたページ番号をPageに適応させる
		public void AssignSavedPage(string keyPrefix) {
			// When the saved maxNum differs, for example 30 saved and 31 now, the page resets to 1
			// and the saved page is overwritten. This method neither limits nor redraws the page;
			// UpdatePage does both.
			int savedPage = GetSavedPageNumber(keyPrefix);
			int savedMaxNum = GetSavedMaxNumber(keyPrefix);
			if(savedMaxNum != maxNum) {
				SavePageNumber (keyPrefix, 1);
				page = 1;
			} else {
				page = savedPage;
			}
		}
		
		/// <summary>
		/// A missing value yields 1, the same default as the saved page.
		/// </summary>
		private int GetSavedMaxNumber (string keyPrefix) {
			object objMaxNumber = G.Instance.Storage.Get(keyPrefix+"__maxNumber");
			if(objMaxNumber == null) {
				return 1;
			} else {
				return (int)objMaxNumber;
			}
		}
		private void SaveMaxNumber(string keyPrefix, int maxNum) {
			G.Instance.Storage.Set(keyPrefix+"__maxNumber", maxNum);
		}
		
		private int GetSavedPageNumber(string keyPrefix) {
			object objPage = G.Instance.Storage.Get(keyPrefix+"__page");
			if(objPage == null) {
				return 1;
			} else {
				return (int)objPage;
			}
		}
		private void SavePageNumber(string keyPrefix, int page) {
			G.Instance.Storage.Set(keyPrefix+"__page", page);
		}
    }

}
