/*
 * Writes a string under a key through UnityLocalStorage and checks that reading the same key
 * returns it.
 */
using UnityEngine;
using SharpUnit;
using Models.Util;


public class StorageTest : TestCase
{
    IStorage storage;
    
    public override void SetUp()
    {
        storage = new UnityLocalStorage();
    }
    
    [UnitTest]
    public void TestPutAndGet()
    {
        string key = "hogehoge";
        string val = "testValue";

        storage.Put(key, val);
        
        Assert.Equal(storage.Get(key), val);
}
}
