// Stand-in for Unity Test Tools' integration test verdicts (IntegrationTest, UnityTest.TestResultState), written for this build: see README.
// There is no test runner here: a verdict is logged.
using UnityEngine;

public static class IntegrationTest
{
	public static void Pass() { Debug.Log("IntegrationTest: pass"); }
	public static void Fail() { Debug.LogError("IntegrationTest: fail"); }
}

namespace UnityTest
{
	public enum TestResultState { }
}
