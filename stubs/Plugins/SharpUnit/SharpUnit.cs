// Stand-in for SharpUnit, the unit-test kit the game's *Test.cs cases are written for: TestCase,
// the [UnitTest] attribute, Assert, and a runner that runs each [UnitTest] method of a case between
// SetUp and TearDown and prints "Case.Method: passed" or "Case.Method: FAILED message".
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SharpUnit
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class UnitTest : Attribute
	{
	}

	public class TestCase
	{
		public virtual void SetUp() { }
		public virtual void TearDown() { }
	}

	public class TestException : Exception
	{
		public TestException(string message) : base(message) { }
	}

	public static class Assert
	{
		public static void True(bool condition, string message = "expected true")
		{
			if (!condition) throw new TestException(message);
		}

		/// <summary>Numbers of different types are equal when their values are.</summary>
		public static void Equal(object wanted, object got)
		{
			bool same = IsNumber(wanted) && IsNumber(got)
				? Convert.ToDecimal(wanted) == Convert.ToDecimal(got)
				: Equals(wanted, got);
			if (!same) throw new TestException("expected " + Show(wanted) + " but got " + Show(got));
		}

		static bool IsNumber(object o)
		{
			return o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long
				|| o is ulong || o is float || o is double || o is decimal;
		}

		static string Show(object o)
		{
			return o == null ? "null" : o is string ? "\"" + o + "\"" : o.ToString();
		}
	}

	public struct TestCounts
	{
		public int Passed;
		public int Failed;
	}

	public static class TestRunner
	{
		public static TestCounts Run(params TestCase[] cases)
		{
			TestCounts counts = new TestCounts();
			foreach (TestCase testCase in cases)
			{
				var tests = testCase.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
					.Where(m => m.IsDefined(typeof(UnitTest), true) && m.GetParameters().Length == 0)
					.OrderBy(m => m.MetadataToken);
				foreach (MethodInfo test in tests)
				{
					string name = testCase.GetType().Name + "." + test.Name;
					string failure = RunOne(testCase, test);
					if (failure == null) counts.Passed++; else counts.Failed++;
					Debug.Log(failure == null ? name + ": passed" : name + ": FAILED " + failure);
				}
			}
			Debug.Log(string.Format("SharpUnit: {0} passed, {1} failed", counts.Passed, counts.Failed));
			return counts;
		}

		/// <summary>Null when the test passed, else why it failed; TearDown runs even after a failure.</summary>
		static string RunOne(TestCase testCase, MethodInfo test)
		{
			string failure = null;
			try
			{
				testCase.SetUp();
				test.Invoke(testCase, null);
			}
			catch (Exception e)
			{
				failure = Describe(e);
			}
			try
			{
				testCase.TearDown();
			}
			catch (Exception e)
			{
				failure = failure ?? "in TearDown: " + Describe(e);
			}
			return failure;
		}

		static string Describe(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			return e is TestException ? e.Message : e.GetType().Name + ": " + e.Message;
		}
	}
}
