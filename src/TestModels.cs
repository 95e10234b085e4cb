/*
 * Round-trips a structure through LitJson. TestModel starts with fixed default values,
 * ToJsonString serializes them, and AssignJson on a second model must restore the same values.
 * SetUp creates a fresh model for each test.
 */
using System;
using UnityEngine;
using SharpUnit;
using Models;
using LitJson;
using Utility;
using System.Collections.Generic;


public class ModelsTest : TestCase
{
    private TestModel model;
    
	public override void SetUp()
	{
		model = new TestModel();
	}
	
	public override void TearDown()
	{
	}
	
	/// <summary>
	/// Serializes a structure directly with JsonMapper and checks that AssignJson restores every
	/// member, including the order of the list.
	/// </summary>
	public void TestToJsonInt()
	{
	    TestModelStructure st = new TestModelStructure();
	    st.Level = 102;
	    st.LevelStr = "s1gaga;p";
	    st.LevelList = new List<String>{"tttaaa", "meet"};

	    string stJson = JsonMapper.ToJson(st);
	    model.AssignJson(stJson);

	    Assert.Equal(model.St.Level, 102);
	    Assert.Equal(model.St.LevelStr, "s1gaga;p");
	    Assert.Equal(model.St.LevelList.Count, 2);
	    Assert.Equal(model.St.LevelList[0], "tttaaa");
	    Assert.Equal(model.St.LevelList[1], "meet");
	}
	

    
    [UnitTest]
    public void TestToJson()
    {
        var data = model.ToJsonString();

	    TestModel model2 = new TestModel();

	    model2.St.Level = 10;
	    model2.St.LevelStr = "10";
	    model2.St.LevelList = new List<String>{"gagag", "algmlam"};

	    // These asserts make sure model2 differs before the assignment, so the later equality
	    // shows that AssignJson changed it.
	    Assert.True(model.St.Level != model2.St.Level);
	    Assert.True(model.St.LevelStr != model2.St.LevelStr);
	    Assert.True(model.St.LevelList != model2.St.LevelList);
	    
	    model2.AssignJson(data);
	    
	    Assert.Equal(model.St.Level, model2.St.Level);
	    Assert.Equal(model.St.LevelStr, model2.St.LevelStr);
	    // Lists are compared by count only after the round trip.
	    Assert.Equal(model.St.LevelList.Count, model2.St.LevelList.Count);
    }
}


public class TestModelStructure : BaseStructure
{
    public int Level {get; set;}
    public string LevelStr {get; set;}
    public List<string> LevelList {get; set;}
    
}

/// <summary>
/// The constructor defaults are Level 1, LevelStr "123a@" and a one-item list, which TestToJson
/// serializes.
/// </summary>
public class TestModel : ModelsBase<TestModelStructure>
{
    public TestModel()
    {
        St = new TestModelStructure();
        St.Level = 1;
        St.LevelStr = "123a@";
        St.LevelList = new List<String>{"test"};
    }
}
