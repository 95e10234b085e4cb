/*
 * Declares interfaces for reading and writing an attribute on a target by string key, and for a
 * string key-value store.
 */
namespace Models.Util
{
    internal interface IGetAttr
    {
        object GetAttr(object Target, string key);
    }

    internal interface ISetAttr
    {
        void SetAttr(object Target, string key, object val);
    }

    public interface IStorage
    {
        string Get(string key);
        void Put(string key, string val);
    }
}
