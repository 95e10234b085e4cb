/*
 * Describes a web view's title, title colour and URL. Get searches the DataThird list by key with
 * BinarySearchFromList, and SameValue compares the three string fields but not Id.
 */
using System.Collections.Generic;

namespace Models
{
    public class WebViewInfoStructure : BaseStructure
    {
        public string Title { get; set; }

        public string TitleColor { get; set; }

        public string Url { get; set; }

        public static bool SameValue(WebViewInfoStructure x, WebViewInfoStructure y)
        {
            // Two nulls count as equal, and a null against a record counts as unequal.
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }
            else if (x.Title != y.Title)
            {
                return false;
            }
            else if (x.TitleColor != y.TitleColor)
            {
                return false;
            }
            else if (x.Url != y.Url)
            {
                return false;
            }
            return true;
        }

        [LitJson.NoExport]
        public string TitleText
        {
            get
            {
                // Puts the colour in square brackets ahead of the title, so TitleColor "ff0000"
                // and Title "News" give "[ff0000]News".
                return string.Format("[{0}]{1}", TitleColor, Title);
            }
        }

        [LitJson.NoExport]
        public bool HeaderBgIsVisible
        {
            get
            {
                // Returns true for every record; no field affects it.
                return true;
            }
        }

        public static WebViewInfoStructure Get(string key)
        {
            var allDatas = All();
            var data = BinarySearchFromList(allDatas, key);
            return data;
        }

        public static List<WebViewInfoStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataThird.St.WebViewInfos;
        }

    }
}
