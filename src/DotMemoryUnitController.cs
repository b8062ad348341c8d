/*
 * Lets test code report start, failure and end. Each call does nothing unless the proxy reports
 * that it is enabled.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.dotMemoryUnit.Client;

namespace JetBrains.dotMemoryUnit {
  public static class DotMemoryUnitController {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TestStart(MethodBase testMethod = null) {
      // With no method given, the stack lookup takes the method that called TestStart, so this
      // frame must not be inlined.
      if (DotMemoryUnitProxy.IsEnabledSilent)
        DotMemoryUnitProxy.Instance.TestStart(testMethod ?? Controller.TestController.GetTestMethod());
    }

    public static void TestFailed(bool onMemoryAssert = true) {
      if (DotMemoryUnitProxy.IsEnabledSilent) {
        // The default of true reports a memory-assertion failure, and false reports a plain test
        // failure.
        if (onMemoryAssert)
          DotMemoryUnitProxy.Instance.SetTestFailedOnMemoryAssert();

        else
          DotMemoryUnitProxy.Instance.SetTestFailed();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TestEnd() {
      if (DotMemoryUnitProxy.IsEnabledSilent)
        DotMemoryUnitProxy.Instance.TestEnd();
    }
  }
}
