/*
 * Forwards test start, failure and end to the proxy without an enabled check. It finds the test
 * method by walking the stack, which is why these methods are kept out of inlining.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.dotMemoryUnit.Client;

namespace JetBrains.dotMemoryUnit.Controller {
  public static class TestController {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TestStart() {
      DotMemoryUnitProxy.Instance.TestStart(GetTestMethod());
    }

    public static void TestFailed() {
      DotMemoryUnitProxy.Instance.SetTestFailed();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void TestEnd() {
      DotMemoryUnitProxy.Instance.TestEnd();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static MethodBase GetTestMethod() {
      // Frame 0 is this method, frame 1 is its caller (a TestStart), and frame 2 is whoever called
      // that, which is the test method.
      const int stackFrameIndex = 2;
      var trace = new StackTrace();
      var testMethodFrame = trace.GetFrame(stackFrameIndex);
      return testMethodFrame.GetMethod();
    }
  }
}
