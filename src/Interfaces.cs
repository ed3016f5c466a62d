using UnityEngine;
using UnityTest;

public interface IRarity
{
    RarityLevel rarity { get; set; }
}
public interface ITestResult
{
    TestResultState ResultState { get; }
    string Message { get; }
    string Logs { get; }
    bool Executed { get; }
    string Name { get; }
    string FullName { get; }
    string Id { get; }

    bool IsSuccess { get; }
    double Duration { get; }
    string StackTrace { get; }
    bool IsIgnored { get; }
}
public interface IValidator
{
    bool Validate (string name = "");
}
#if DEBUG
public interface IUnitTestLauncher {
	void LoadLevelForUnitTesting ();
}
#endif
