/*
 * Checks that StructureDiffUpdate copies values from a name-to-value dictionary onto the object it
 * wraps, for both properties (I, S) and public fields (i, s). Each test calls Update twice with
 * the same dictionary. The second pass shows that existing values are overwritten and that newly
 * added keys are applied.
 */
using UnityEngine;
using SharpUnit;
using Models.Util;
using System.Collections.Generic;

public class StructureDiffUpdateTest : TestCase
{
    StructureDiffUpdate Target;
    
    Dummy dummy;
    
    public override void SetUp()
    {
        dummy = new Dummy();
        Target = new StructureDiffUpdate(dummy);
    }

    public override void TearDown()
    {
    }
    
    [UnitTest]
    public void UpdatePropertyTest()
    {
        // setup
        Dictionary<string, object> updateData = new Dictionary<string, object>();
        // Keys are member names and are matched by case: "I" targets the property, while "i" below
        // targets the field.
        updateData["I"] = 101;
        // execute
        Target.Update(updateData);
        
        // assert
        Assert.Equal(dummy.I, 101);
        
        // re setup
        updateData["I"] = 1001;
        // Adding "S" checks that a second key is applied alongside the overwritten one.
        updateData["S"] = "Hello";
        
        // execute
        Target.Update(updateData);
        // assert
        Assert.Equal(dummy.I, 1001);
        Assert.Equal(dummy.S, "Hello");
    }
    
    [UnitTest]
    public void UpdateFieldTest()
    {
        // set up
        Dictionary<string, object> updateData = new Dictionary<string, object>();
        updateData["i"] = 101;
        // execute
        Target.Update(updateData);
        
        // assert
        Assert.Equal(dummy.i, 101);
        
        // re set up
        updateData["i"] = 1001;
        updateData["s"] = "Hello";
        // execute
        Target.Update(updateData);
        
        // assert
        Assert.Equal(dummy.i, 1001);
        Assert.Equal(dummy.s, "Hello");
    }
    
    /// <summary>
    /// Its fields and properties differ only by the case of their names, which lets the tests tell
    /// field updates from property updates.
    /// </summary>
    class Dummy
    {
        public int i;
        public string s;
        
        public int I
        {
            get; set;
        }
        
        public string S
        {
            get; set;
        }
    }
}
