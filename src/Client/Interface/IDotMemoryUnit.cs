/*
 * Client surface whose member names and signatures match what DotMemoryUnitProxy looks up by
 * reflection; queries and results cross it as byte arrays.
 */
using System.Reflection;
using JetBrains.dotMemoryUnit;

namespace JetBrains.dotMemoryUnit.Client.Interface
{
  internal interface IDotMemoryUnit
  {
    void AssertIsActive();

    bool CollectAllocations { get; set; }

    int GetSnapshot();

    void SaveWorkspace(string directoryFullPath);

    byte[] EvaluateObjectSet(byte[] queryLine);

    byte[] EvaluateTraffic(byte[] queryLine);

    void TestStart(MethodBase testMethod);

    void TestEnd();

    void SetTestFailed();

    void SetTestFailedOnMemoryAssert();
  }
}
