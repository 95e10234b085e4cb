using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Models
{
    /// <summary>
    /// Base of every structure: a row keyed by Id, the error an answer carries, and the data
    /// versions that the master data roots report. Master tables are kept ordered by Id so that
    /// Get can use BinarySearchFromList.
    /// </summary>
    public class BaseStructure
    {
        static BaseStructure()
        {
            NoExport.RegisterExporters(typeof(BaseStructure).Assembly);
        }

        public BaseStructure() { }

        public string Id { get; set; }

        public ErrorLogStructure Error { get; set; }

        public int __Version { get; set; }
        public int __VersionFirst { get; set; }
        public int __VersionSecond { get; set; }
        public int __VersionThird { get; set; }

        public string Key()
        {
            return Id;
        }

        public bool IsKey(string key)
        {
            return Id == key;
        }

        /// <summary>
        /// JSON of this structure, without the members marked NoExport.
        /// </summary>
        public string ToJson()
        {
            return JsonMapper.ToJson(this);
        }

        /// <summary>
        /// Ids that are both numbers compare by value ("2" before "10"); numbers come before other
        /// Ids, which compare by their characters.
        /// </summary>
        public static int CompareId(string x, string y)
        {
            long a, b;
            bool isNumberX = long.TryParse(x, out a);
            bool isNumberY = long.TryParse(y, out b);
            if (isNumberX && isNumberY)
            {
                return a.CompareTo(b);
            }
            if (isNumberX != isNumberY)
            {
                return isNumberX ? -1 : 1;
            }
            return string.CompareOrdinal(x, y);
        }

        public class IdComparer<T> : IComparer<T> where T : BaseStructure
        {
            public int Compare(T x, T y)
            {
                return CompareId(x.Id, y.Id);
            }
        }

        /// <summary>
        /// Orders the list by Id, keeping the order of equal Ids. Returns true when anything moved.
        /// </summary>
        public static bool Sort<T>(List<T> list) where T : BaseStructure
        {
            if (list == null)
            {
                return false;
            }
            var comparer = new IdComparer<T>();
            bool sorted = true;
            for (int i = 1; i < list.Count && sorted; i++)
            {
                sorted = comparer.Compare(list[i - 1], list[i]) <= 0;
            }
            if (sorted)
            {
                return false;
            }
            List<T> ordered = list.OrderBy(x => x, comparer).ToList();
            list.Clear();
            list.AddRange(ordered);
            return true;
        }

        /// <summary>
        /// The row whose Id is key, or null. The list must be ordered as Sort leaves it.
        /// </summary>
        public static T BinarySearchFromList<T>(List<T> list, string key) where T : BaseStructure
        {
            if (list == null || key == null)
            {
                return null;
            }
            int low = 0;
            int high = list.Count - 1;
            while (low <= high)
            {
                int mid = low + (high - low) / 2;
                int order = CompareId(list[mid].Id, key);
                if (order == 0)
                {
                    return list[mid];
                }
                if (order < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return null;
        }
    }
}
