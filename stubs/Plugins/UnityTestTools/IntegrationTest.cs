// Stand-in for Unity Test Tools' integration-test calls (IntegrationTest, UnityTest.TestResult):
// each result is recorded in IntegrationTest.Results and logged, for a runner to print. A runner
// fails a test that throws or never passes, as Unity Test Tools' runner does.
using System.Collections.Generic;
using UnityEngine;

namespace UnityTest
{
	public class TestResult
	{
		public enum ResultType { Success, Failed }

		public TestResult(string name, ResultType resultType)
		{
			Name = name;
			this.resultType = resultType;
		}

		public string Name { get; private set; }
		public ResultType resultType { get; private set; }
		public string Message { get; set; }
		public bool IsSuccess { get { return resultType == ResultType.Success; } }
	}
}

public static class IntegrationTest
{
	public static readonly List<UnityTest.TestResult> Results = new List<UnityTest.TestResult>();

	/// <summary>The test run by this object has passed.</summary>
	public static void Pass(GameObject go)
	{
		Results.Add(new UnityTest.TestResult(go.name, UnityTest.TestResult.ResultType.Success));
		Debug.Log("IntegrationTest Pass: " + go.name);
	}

	/// <summary>The test run by this object has failed.</summary>
	public static void Fail(GameObject go)
	{
		Fail(go, null);
	}

	/// <summary>The test run by this object has failed, for the given reason.</summary>
	public static void Fail(GameObject go, string reason)
	{
		Results.Add(new UnityTest.TestResult(go.name, UnityTest.TestResult.ResultType.Failed) { Message = reason });
		Debug.Log("IntegrationTest Fail: " + go.name + ": " + reason);
	}
}
