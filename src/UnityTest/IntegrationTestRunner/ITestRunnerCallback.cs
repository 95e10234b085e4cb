/*
 * Defines the callbacks a test runner reports to: the run starting with its platform and planned
 * tests, each test starting and finishing, the run ending with results, and the tests left unrun
 * after an interruption.
 */
using System.Collections.Generic;

namespace UnityTest.IntegrationTestRunner
{
    public interface ITestRunnerCallback
    {
        void RunStarted(string platform, List<TestResult> testsToRun);
        void RunFinished(List<TestResult> testResults);
        void TestStarted(TestResult test);
        void TestFinished(TestResult test);
        void TestRunInterrupted(List<TestResult> testsNotRun);
    }
}
