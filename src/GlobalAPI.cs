/*
 * Entry points for memory checks inside a test. When the proxy reports that profiling is enabled,
 * Check takes a snapshot and returns a checkpoint for later comparisons. The overload that takes a
 * delegate also runs the assertions and, if they throw, flags the test as failed on a memory
 * assert. Without profiling, Check returns the invalid checkpoint and either asserts support or
 * writes an "ignored" message. The nearest DotMemoryUnit attribute on the calling stack decides
 * which.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.dotMemoryUnit.Client;
using JetBrains.dotMemoryUnit.Kernel;
using JetBrains.dotMemoryUnit.Properties;
using JetBrains.dotMemoryUnit.Util;

namespace JetBrains.dotMemoryUnit
{
    public static class dotMemory
  {
    /// <summary>
    /// Evaluates to "dotMemory.Check" through reflection, so the message text follows the actual
    /// type and method names.
    /// </summary>
    internal static readonly string CheckMethodName = string.Concat(typeof(dotMemory).Name, ".", typeof(dotMemory).GetMethod("Check", new Type[0]).Name);
    public static MemoryCheckPoint Check()
    {
      var result = MemoryCheckPoint.Invalid;
      if (DotMemoryUnitProxy.IsEnabled)
      {
        result = new MemoryCheckPoint(dotMemoryApi.GetSnapshot());
      }
      else if (FailIfRunWithoutSupport())
      {
        DotMemoryUnitProxy.AssertWithSupport();
      }
      else
      {
        DotMemoryUnitTestOutput.WriteLine(string.Format(Resources.CheckIsIgnored_Template, CheckMethodName));
      }

      return result;
    }

    public static MemoryCheckPoint Check(Action<Memory> check)
    {
      var result = MemoryCheckPoint.Invalid;
      if (DotMemoryUnitProxy.IsEnabled)
      {
        int snapshotId = DotMemoryUnitProxy.GetSnapshot();
        var memory = new Memory(snapshotId);
        var memoryCheckPoint = new MemoryCheckPoint(memory);
        try
        {
          check(memory);
        }
        catch
        {
          DotMemoryUnitProxy.Instance.SetTestFailedOnMemoryAssert();
          throw;
        }

        result = memoryCheckPoint;
      }
      else if (FailIfRunWithoutSupport())
      {
        DotMemoryUnitProxy.AssertWithSupport();
      }
      else
      {
        DotMemoryUnitTestOutput.WriteLine(string.Format(Resources.CheckIsIgnored_Template, CheckMethodName));
      }

      return result;
    }

    /// <summary>
    /// NoInlining keeps this method as its own stack frame, which the Skip(2) below relies on to
    /// pass over this method and the calling Check.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool FailIfRunWithoutSupport()
    {
      bool? value = null;
      var stackTrace = new StackTrace();
      var frames = stackTrace.GetFrames();
      if (frames != null)
      {
        // Walks outward from the test code. The first frame for which AttributeHelper yields a
        // value decides the result.
        foreach (var frame in frames.Skip(2))
        {
          var method = frame.GetMethod();
          value = AttributeHelper.GetValue<bool?>(method, attribute => attribute.GetFailIfRunWithoutSupport(), v => v.HasValue);

          if (value.HasValue)
          {
            break;
          }
        }
      }

      // With no attribute value found, the Default setting (true) applies.
      return value ?? DotMemoryUnitAttribute.Default.FailIfRunWithoutSupport;
    }
  }
}
