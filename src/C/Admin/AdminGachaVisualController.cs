/*
 * Admin screen for browsing image assets by category. Each menu button picks a folder under
 * Resources/BundleAssets, and InitializeScene turns that folder's files into asset keys, sets up a
 * pager and flick handling, then builds nine reusable list slots. Page changes go through
 * setPageItems, which resets the slots and redraws them with drawItem. drawItem looks each key up
 * in the asset bundle table and collects the keys it cannot find for a popup. Tapping a slot
 * enlarges it over an overlay, and tapping it again restores it; the back button returns to the
 * menu only after every visible slot has finished loading.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Utility;
using Models;

using C.Object;
using C.Admin.Object;

using UIScripts.CommonParts;

namespace C.Admin
{
	public class AdminGachaVisualController : drataLorSceneBehaviour
	{
		public GameObject HeadlineBack;
		public GameObject Contents;
		public GameObject BtnBack;
		public GameObject PanelRoot;
		public GameObject MenuButtons;
		public GameObject go_BoxColider;
		public GameObject go_Pager;

		public GameObject GachaPicUpPrefab;

		public TableListViewController listViewController;
		public ListPager listPager;
		public FlickListManager flickListManager;

		/// <summary>
		/// True while one slot is enlarged; it changes together with pickUpPosition in showDetail.
		/// </summary>
		private bool showPickUp;
		/// <summary>
		/// Local position the enlarged slot had before it was moved to the centre; it is restored
		/// when the slot is tapped again.
		/// </summary>
		private Vector3 moveBeforePosition;
		private List<string> visualFileNames;

		private string selectPath;
		private string findOption;
		/// <summary>
		/// Newline-separated keys on the current page that have no asset bundle entry; it is
		/// rebuilt on each page draw.
		/// </summary>
		private string noneImageIds;

		/// <summary>
		/// Position of the enlarged slot as a string, or empty when no slot is enlarged; only the
		/// slot at this position can close the enlarged view.
		/// </summary>
		private string pickUpPosition = string.Empty;
		/// <summary>
		/// Slots per page; it is also the number of prefab instances InitListView creates and the
		/// number of slots isAllLoadOk checks.
		/// </summary>
		private int perPage = 9;

		public override void AfterInit()
		{
			SetButtonEvent(BtnBack, "OnClick", gameObject, "onClickBtnBack", true);
			setButtonEvents();
		}

		/// <summary>
		/// Looks up children named menu1 to menu6. Each handler sets the folder and key prefix and
		/// then builds the list.
		/// </summary>
		private void setButtonEvents()
		{
			SetButtonEvent(MenuButtons.transform.FindChild("menu1").gameObject, "OnClick", gameObject, "onClickMenuBtn1", true);
			SetButtonEvent(MenuButtons.transform.FindChild("menu2").gameObject, "OnClick", gameObject, "onClickMenuBtn2", true);
			SetButtonEvent(MenuButtons.transform.FindChild("menu3").gameObject, "OnClick", gameObject, "onClickMenuBtn3", true);
			SetButtonEvent(MenuButtons.transform.FindChild("menu4").gameObject, "OnClick", gameObject, "onClickMenuBtn4", true);
			SetButtonEvent(MenuButtons.transform.FindChild("menu5").gameObject, "OnClick", gameObject, "onClickMenuBtn5", true);
			SetButtonEvent(MenuButtons.transform.FindChild("menu6").gameObject, "OnClick", gameObject, "onClickMenuBtn6", true);
		}

		private void onClickMenuBtn1()
		{
			// selectPath is the folder scanned under Resources/BundleAssets; findOption is the key
			// prefix used when that folder holds png files directly.
			selectPath = "RawSprites/Gacha";
			findOption = "RawSprites";
			InitializeScene();
		}

		private void onClickMenuBtn2()
		{
			selectPath = "RawSprites/Banner";
			findOption = "RawSprites";
			InitializeScene();
		}

		private void onClickMenuBtn3()
		{
			// Items and Cards pass no option, because keys from subfolders use the path instead
			// (see GetLocalFileName).
			selectPath = "Items";
			findOption = string.Empty;
			InitializeScene();
		}

		private void onClickMenuBtn4()
		{
			selectPath = "RawSprites/BattleBg";
			findOption = "RawSprites";
			InitializeScene();
		}

		private void onClickMenuBtn5()
		{
			selectPath = "RawSprites/Raid";
			findOption = "RawSprites";
			InitializeScene();
		}

		private void onClickMenuBtn6()
		{
			selectPath = "Cards";
			findOption = string.Empty;
			InitializeScene();
		}

		/// <summary>
		/// Hides the menu, scans the chosen folder into keys, restores the saved page for this
		/// scene, hooks the pager to setPageItems, and then creates the slots.
		/// </summary>
		public void InitializeScene()
		{
			MenuButtons.SetActive(false);
			noneImageIds = string.Empty;
			listViewController = PanelRoot.GetComponent<TableListViewController>();
			visualFileNames = GetLocalFileName(selectPath, findOption);
			if (visualFileNames != null)
			{
				int count = visualFileNames.Count;
				perPage = 9;

				listPager = go_Pager.GetComponent<ListPager>();
				listPager.Init(count, perPage);
				listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
				listPager.UpdateView();
				// The handler is removed before it is added on every menu entry, so returning to
				// the menu and reopening a category keeps setPageItems subscribed only once.
				listPager.updateListViewHandler -= setPageItems;
				listPager.updateListViewHandler += setPageItems;

				// A new FlickListManager is added on each entry; onClickBtnBack destroys it when
				// the user leaves the list.
				flickListManager = gameObject.AddComponent<FlickListManager>();
				flickListManager.Init(listPager);
				flickListManager.SetFlickEventTrigger(go_BoxColider);

				StartCoroutine(InitListView(perPage));
				showPickUp = false;
			}
		}

		/// <summary>
		/// Creates one hidden slot per frame, each wired to showDetail on click, and then starts
		/// the pager's page update.
		/// </summary>
		public IEnumerator InitListView(int perPage)
		{
			for (int i = 0; i < perPage; i++)
			{
				GameObject go = GetInstantiate(GachaPicUpPrefab);
				listViewController.AddListGameObject(go);

				UIFlickMessage flickMessage = flickListManager.SetFlickEventTrigger(go);
				flickMessage.SetClickEvent(gameObject, "showDetail");
				go.SetActive(false);
				yield return null;
			}

			StartCoroutine(listPager.UpdatePage());
			yield break;
		}

		/// <summary>
		/// Returns null past the end of the list, and drawItem shows that as an empty slot.
		/// </summary>
		public string getVisualByIndex(int index)
		{
			if (visualFileNames.Count > index)
			{
				return visualFileNames[index];
			}

			return null;
		}

		/// <summary>
		/// A nonzero update means an animated page change: the slots are reset, the panel flicks
		/// out, the items are redrawn, and the panel flicks back in. With update 0 the items are
		/// drawn directly.
		/// </summary>
		public IEnumerator setPageItems(int update, int page, int perPage)
		{
			if (update != 0)
			{
				for (int i = 0; i < perPage; i++)
				{
                    GameObject go = listViewController.GetGameObjectByIndex(i);
                    StartCoroutine(initDrawObj(go));
				}

				yield return StartCoroutine(flickListManager.FlickOutTween(PanelRoot, update));
			}

			noneImageIds = string.Empty;
			// drawItem never yields before it finishes, so StartCoroutine runs each call to
			// completion here; noneImageIds is therefore complete before the popup check below.
			for (int i = 0; i < perPage; i++)
			{
				StartCoroutine(drawItem(i, page, perPage));
			}

			if (update != 0)
			{
				yield return StartCoroutine(flickListManager.FlickInTween(PanelRoot, update));
			}

			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
			if (!string.IsNullOrEmpty(noneImageIds))
			{
				// Reports every key on this page that is missing from asset_bundle_info.csv.
				NormalPopup.Instance.Show(noneImageIds + "がasset_bundle_info.csvにありません。", "OK", null, 150);
			}

			yield break;
		}

		private IEnumerator initDrawObj(GameObject go)
		{
			go.transform.FindChild("Loading").gameObject.SetActive(false);
			go.transform.FindChild("PicUpImage").gameObject.SetActive(false);
			go.transform.FindChild("NoneImage").gameObject.SetActive(false);
			yield return null;
		}

		/// <summary>
		/// Maps the slot to a list index with a 1-based page number; for example page 2, perPage 9,
		/// idx 3 gives 9*1+3 = 12.
		/// </summary>
		private IEnumerator drawItem(int idx, int page, int perPage)
		{
			GameObject go = listViewController.GetGameObjectByIndex(idx);
			GachaVisual gv = go.GetComponent<GachaVisual>();
			string fileName = getVisualByIndex(perPage * (page - 1) + idx);
			// Slots past the last file are shown as empty but marked loaded, so they do not block
			// the back button.
			if (string.IsNullOrEmpty(fileName))
			{
					go.SetActive(true);
					gv.loadOK = true;
					go.transform.FindChild("Loading").gameObject.SetActive(false);
					go.transform.FindChild("NoneImage").gameObject.SetActive(true);
			}
			else
			{
				go.SetActive(true);
				AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get(fileName);
				gv.Init(abInfo);
				gv.SetPosition(idx, listViewController);

				if ( abInfo != null )
				{
					G.Instance.StartCoroutine(gv.UpdateImage());
				}
				else
				{
					gv.AbInfoKey = fileName;
					// Init sets loadOK back to false, so a key with no bundle entry must mark the
					// slot loaded here.
					gv.loadOK = true;
					go.transform.FindChild("Loading").gameObject.SetActive(false);
					go.transform.FindChild("NoneImage").gameObject.SetActive(true);
					noneImageIds += fileName + "\n";
				}
			}

			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);

			yield break;
		}

		private void showDetail(GameObject go)
		{
			// Taps during a page change are ignored.
			if (listPager.onChange)
			{
				return;
			}

			GameObject overlay = Contents.transform.FindChild("Overlay").gameObject;
			GachaVisual gv = go.GetComponent<GachaVisual>();
			// Opens only when nothing is enlarged; while one slot is open, taps on other slots do
			// nothing.
			if (!showPickUp && pickUpPosition == string.Empty)
			{
				overlay.SetActive(true);
				overlay.transform.FindChild("CardId").GetComponent<UILabel>().text = "abInfo.Key:" + gv.AbInfoKey;

				moveBeforePosition = go.transform.localPosition;
				go.transform.localPosition = new Vector3(0f, -10f, -500);
				showPickUp = true;
				pickUpPosition = gv.Position.ToString();
				BoxCollider boxCollider = go.GetComponent<BoxCollider>();
				boxCollider.size = new Vector3(320f, 500, 1f);

				// Textures wider than 200 are shown at half their pixel size when enlarged;
				// narrower ones keep their list scale.
				if ( gv.TextureWidth > 200 )
				{
					go.transform.FindChild("PicUpImage").transform.localScale = new Vector3(gv.TextureWidth/2, gv.TextureHeight/2, 1);
				}
			}
			else if (pickUpPosition == gv.Position.ToString())
			{
				overlay.SetActive(false);
				go.transform.localPosition = moveBeforePosition;
				showPickUp = false;
				pickUpPosition = string.Empty;
				BoxCollider boxCollider = go.GetComponent<BoxCollider>();
				boxCollider.size = new Vector3(128, 128, 1f);

				// Restores the list scale GachaVisual uses: half size, or a quarter when half
				// would exceed 200. For example, width 600 gives 300 > 200, so the scale is 150.
				int divide = 2;
				if ( gv.TextureWidth/divide > 200 )
				{
					divide = 4;
				}
				go.transform.FindChild("PicUpImage").transform.localScale = new Vector3(gv.TextureWidth/divide, gv.TextureHeight/divide, 1);
			}
		}

		/// <summary>
		/// Only active slots count, so the empty slots that drawItem marked loaded never block.
		/// </summary>
		private bool isAllLoadOk()
		{
			for (int i = 0; i < perPage; i++)
			{
				GameObject go = listViewController.GetGameObjectByIndex(i);
				if (go.activeSelf && !go.GetComponent<GachaVisual>().loadOK)
				{
					return false;
				}
			}
			return true;
		}

		private void onClickBtnBack()
		{
			if (isAllLoadOk())
			{
				MenuButtons.SetActive(true);
				listViewController.ClearGameObjects();
				Destroy(gameObject.GetComponent<FlickListManager>());
			}
		}

		private void changeSceneCall(string sceneName)
		{
			StartCoroutine(ChangeScene(sceneName, string.Empty));
		}

		public static List<string> GetLocalFileName(string path, string option)
		{
			List<string> visualNames = new List<string>();
			string[] fileInfos;
			string[] dirInfos;
			string dataPath = Application.dataPath;
			dataPath += "/Resources/BundleAssets/" + path;
			// The captured fileName is the file's path relative to dataPath, without .png.
			System.Text.RegularExpressions.Regex regexFileName = new System.Text.RegularExpressions.Regex(dataPath + "/(?<fileName>.*?).png");
			try
			{
				// If the folder does not exist, this throws; the catch logs the error and the
				// method returns an empty list.
				dirInfos = System.IO.Directory.GetDirectories(dataPath);
				if (dirInfos != null)
				{
					if (dirInfos.Length == 0)
					{
						fileInfos = System.IO.Directory.GetFiles(dataPath);
						if (fileInfos != null)
						{
							for (int j = 0; j < fileInfos.Length; j++)
							{
								string filePath = fileInfos[j];
								// Backslashes are turned into slashes so that the regex, which is
								// built with slashes, can match.
								if (fileInfos[j].Contains(@"\"))
								{
									filePath = fileInfos[j].Replace(@"\", @"/");
								}

								System.Text.RegularExpressions.Match m = regexFileName.Match(filePath);
								if (m.Success)
								{
									string fileName = string.Format("@{0}@{1}", option, m.Groups["fileName"].Value);
									if (!visualNames.Contains(fileName))
									{
										visualNames.Add(fileName);
									}
								}
							}
						}
					}
					else
					{
						for (int i = 0; i < dirInfos.Length; i++)
						{
							fileInfos = System.IO.Directory.GetFiles(dirInfos[i]);
							if (fileInfos != null)
							{
								for (int j = 0; j < fileInfos.Length; j++)
								{
                                    string filePath = fileInfos[j];
									if (fileInfos[j].Contains(@"\"))
									{
										filePath = fileInfos[j].Replace(@"\", @"/");
                                    }
									System.Text.RegularExpressions.Match m = regexFileName.Match(filePath);
									if (m.Success)
									{
										// For ".../Cards/123/x" the captured part has the path
										// removed, leaving "123/x"; item [0] is "123", so the
										// folder name becomes the key.
										string[] strs = m.Groups["fileName"].Value.Replace(path, string.Empty).Split('/');
										string fileName = string.Format("@{0}@{1}", path, strs[0]);
										// A folder with several png files yields its key only
										// once.
										if(!visualNames.Contains(fileName))
										{
											visualNames.Add(fileName);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (System.Exception e)
			{
				Logger.Log(e.ToString());
			}
			return visualNames;
		}
	}
}
