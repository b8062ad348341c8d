using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.dotMemoryUnit.Client;
using Xunit;
using Xunit.Abstractions;

[assembly: JetBrains.dotMemoryUnit.EnableDotMemoryUnitSupport]
// dotMemory Unit refuses tests that run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.dotMemoryUnit.Host.Tests {
  public interface IItem {
  }

  public class Item : IItem {
    public Item Next;
  }

  // The roots of the objects that the tests measure: the profiler stand-in walks from static fields.
  public static class Heap {
    public static readonly List<object> Roots = new List<object>();
    public static event EventHandler Changed;

    public static void Reset() {
      Roots.Clear();
      Changed = null;
    }
  }

  // Does the host's part: sets the profiler stand-in, the test output, and marks each test's start and end.
  public abstract class HostedTest {
    static HostedTest() {
      // Runs once before any test, so the proxy type is set before the first TestStart.
      Contract.SetDotMemoryUnitFrameworkProxyType(typeof(DotMemoryUnitClient));
    }

    protected HostedTest(ITestOutputHelper output) {
      // Clears roots and event subscribers so objects from an earlier test are not counted.
      Heap.Reset();
      DotMemoryUnitTestOutput.SetOutputMethod(output.WriteLine);
    }

    protected static void RunTest(MethodBase testMethod, Action body) {
      try {
        DotMemoryUnitController.TestStart(testMethod);
        body();
      } catch (Exception) {
        // The failure is reported before TestEnd runs in finally, so the saving strategy sees a
        // failed test.
        DotMemoryUnitController.TestFailed(false);
        throw;
      } finally {
        DotMemoryUnitController.TestEnd();
      }
    }

    protected static List<Item> AddItems(int count) {
      var items = new List<Item>();
      for (var i = 0; i < count; i++)
        items.Add(new Item());
      // Rooting the items keeps them reachable for the checks.
      Heap.Roots.AddRange(items);
      return items;
    }
  }
}
