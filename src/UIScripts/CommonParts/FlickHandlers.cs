/*
 * Declares coroutine callbacks for the flick steps before, at and after a flick, and for
 * refreshing one page of a list view.
 */
using System.Collections;

namespace UIScripts.CommonParts
{
    public delegate IEnumerator BeforeFlickHandler(object self);
    public delegate IEnumerator CompleteFlickHandler(object self);
    public delegate IEnumerator FlickHandler(object self);
    public delegate IEnumerator UpdateListViewHandler(int update, int page, int perPage);
}
