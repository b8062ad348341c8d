/*
 * Exercises the memory API end to end under the hosted setup. Each test wraps its body in RunTest
 * so the controller sees a start and an end. The body roots objects in Heap.Roots and then queries
 * them through dotMemory.Check. A checkpoint returned by an empty Check is passed to a later check
 * so two moments can be compared. Attributes on the test methods (AssertTraffic, DotMemoryUnit)
 * set limits and saving rules that take effect when the test ends. Heap is static and is cleared
 * by the base constructor, so each test starts with no roots.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.dotMemoryUnit.Controller;
using JetBrains.dotMemoryUnit.Kernel;
using JetBrains.dotMemoryUnit.Properties;
using Xunit;
using Xunit.Abstractions;

namespace JetBrains.dotMemoryUnit.Host.Tests {
  public class JobTests : HostedTest {
    /// <summary>
    /// The base constructor clears Heap and sends framework output to the per-test xUnit output, so
    /// the counts below see only what this test roots.
    /// </summary>
    public JobTests(ITestOutputHelper output) : base(output) {
    }

    [Fact]
    public void CheckCountsTheObjectsOfAType() {
      // GetCurrentMethod is evaluated as an argument to RunTest, outside the lambda, so the
      // controller receives this test method and reads its attributes rather than those of the
      // lambda.
      RunTest(MethodBase.GetCurrentMethod(), () => {
        AddItems(3);
        // AddItems rooted three Items and nothing else in the body makes one, so the count is
        // exactly 3.
        dotMemory.Check(memory => Assert.Equal(3, memory.GetObjects(where => where.Type.Is<Item>()).ObjectsCount));
      });
    }

    [Fact]
    public void DifferenceHoldsNewDeadAndSurvivedObjects() {
      RunTest(MethodBase.GetCurrentMethod(), () => {
        var items = AddItems(3);
        // Check with no delegate returns a checkpoint, used below as the older side of the
        // comparison.
        var checkPoint = dotMemory.Check();
        Heap.Roots.Remove(items[0]);
        AddItems(2);
        dotMemory.Check(memory => {
          var difference = memory.GetDifference(checkPoint);
          // Worked through: 3 Items at the checkpoint, one unrooted and 2 added, gives 2 new, 1
          // dead and 2 survived, counted on the old snapshot's side.
          Assert.Equal(2, difference.GetNewObjects(where => where.Type.Is<Item>()).ObjectsCount);
          Assert.Equal(1, difference.GetDeadObjects(where => where.Type.Is<Item>()).ObjectsCount);
          Assert.Equal(2, difference.GetSurvivedObjects(Origin.OldSnapshot, where => where.Type.Is<Item>()).ObjectsCount);
        });
      });
    }

    [Fact]
    public void TrafficCountsAllocatedAndCollectedObjects() {
      RunTest(MethodBase.GetCurrentMethod(), () => {
        var items = AddItems(1);
        var checkPoint = dotMemory.Check();
        Heap.Roots.Remove(items[0]);
        AddItems(2);
        // A plain object is allocated too; the Item filter keeps it out of the counts.
        Heap.Roots.Add(new object());
        dotMemory.Check(memory => {
          var traffic = memory.GetTrafficFrom(checkPoint).Where(where => where.Type.Is<Item>());
          Assert.Equal(2, traffic.AllocatedMemory.ObjectsCount);
          Assert.Equal(1, traffic.CollectedMemory.ObjectsCount);
          // The same kind of filter can be built as a reusable query; only Item implements IItem,
          // so it again counts the 2 allocated Items.
          var query = QueryBuilder.TrafficQuery(where => where.Interface.Is<IItem>());
          Assert.Equal(2, memory.GetTrafficFrom(checkPoint).Where(query).AllocatedMemory.ObjectsCount);
        });
      });
    }

    [Fact]
    [AssertTraffic(AllocatedObjectsCount = 2, Types = new[] { typeof(Item) })]
    public void AssertTrafficPassesWithinItsLimit() {
      // The limit is 2 allocated Items and the body allocates exactly 2, so the check made when
      // the test ends passes.
      RunTest(MethodBase.GetCurrentMethod(), () => AddItems(2));
    }

    [Fact]
    [AssertTraffic(AllocatedObjectsCount = 1, Types = new[] { typeof(Item) })]
    public void AssertTrafficFailsOverItsLimit() {
      var method = MethodBase.GetCurrentMethod();
      // Two Items against a limit of 1 make the end of the test throw, and the message reports the
      // observed count of 2.
      var exception = Assert.Throws<AssertTrafficException>(() => RunTest(method, () => AddItems(2)));
      Assert.Contains("AllocatedObjectsCount: 2", exception.Message);
    }

    [Fact]
    public void ObjectsKeptOnlyByAnEventHandlerAreLeaked() {
      RunTest(MethodBase.GetCurrentMethod(), () => {
        var holders = new[] { new Holder(), new Holder(), new Holder() };
        foreach (var holder in holders)
          Heap.Changed += holder.OnChanged;
        Heap.Roots.Add(holders[0]);
        dotMemory.Check(memory => {
          Assert.Equal(3, memory.GetObjects(where => where.Type.Is<Holder>()).ObjectsCount);
          // All three holders stay reachable through the Changed delegate, but only holders[0] is
          // also in Roots, so the other two count as kept only by an event handler.
          Assert.Equal(2, memory.GetObjects(where => where.LeakedOnEventHandler()).ObjectsCount);
        });
      });
    }

    /// <summary>
    /// A type with a method that can be subscribed to an event and a field that can hold an Item.
    /// </summary>
    private class Holder {
      public Item Item;

      public void OnChanged(object sender, EventArgs e) {
      }
    }

    [Fact]
    public void RetainedObjectsAreThoseTheSetAloneKeeps() {
      RunTest(MethodBase.GetCurrentMethod(), () => {
        var shared = new Item();
        // The Holder owns an Item whose Next is shared, while shared is also rooted directly;
        // Roots is a static field, so its objects are reachable.
        Heap.Roots.Add(new Holder { Item = new Item { Next = shared } });
        Heap.Roots.Add(shared);
        dotMemory.Check(memory => {
          Assert.Equal(1, memory.GetObjects(where => where.Type.Is<Item>()).GetObjects(where => where.IsNotDominated()).ObjectsCount);
          // Of the two Items only shared is expected to be undominated, since it is reachable two
          // ways. The Holder alone keeps itself and its own Item (2 objects), but not shared.
          Assert.Equal(2, memory.GetObjects(where => where.Type.Is<Holder>()).GetExclusivelyRetainedObjects().ObjectsCount);
        });
      });
    }

    [Fact]
    public void LargeArraysAreInTheLargeObjectHeap() {
      RunTest(MethodBase.GetCurrentMethod(), () => {
        // 100000 bytes is above the runtime's 85000-byte large object threshold and 10 bytes is
        // below it, so each filter matches one array.
        Heap.Roots.Add(new byte[100000]);
        Heap.Roots.Add(new byte[10]);
        dotMemory.Check(memory => {
          Assert.Equal(1, memory.GetObjects(where => where.Type.Is<byte[]>() & where.Generation.Is(Generation.LOH)).ObjectsCount);
          Assert.Equal(1, memory.GetObjects(where => where.Type.Is<byte[]>() & where.Generation != Generation.LOH).ObjectsCount);
        });
      });
    }

    [Fact]
    [DotMemoryUnit(WorkspaceNumberLimit = 1)]
    public void WorkspaceIsSavedAfterAFailedCheck() {
      var method = MethodBase.GetCurrentMethod();
      var folder = AppDomain.CurrentDomain.BaseDirectory;
      // Old workspace files are deleted first so the single-file assertion sees only what this
      // test writes.
      foreach (var file in Directory.GetFiles(folder, "*.dmw"))
        File.Delete(file);
      // Two failing runs: the heap is never empty, so the check fails. With WorkspaceNumberLimit
      // set to 1, only one saved workspace may remain.
      for (var run = 0; run < 2; run++)
        Assert.ThrowsAny<Exception>(() => RunTest(method, () => dotMemory.Check(memory => Assert.Equal(0, memory.ObjectsCount))));
      var workspace = Assert.Single(Directory.GetFiles(folder, "*.dmw"));
      Assert.StartsWith("JobTests.WorkspaceIsSavedAfterAFailedCheck.", Path.GetFileName(workspace));
      Assert.Contains("Snapshot ", File.ReadAllText(workspace));
    }

    [Fact]
    [AssertTraffic(AllocatedObjectsCount = 1, Types = new[] { typeof(Item) })]
    public void ControllerGivenNoMethodMarksTheCallingTest() {
      // TestStart with no argument is expected to find the calling test method, which is why this
      // method's limit of 1 applies and the 2 Items make TestEnd throw.
      DotMemoryUnitController.TestStart();
      AddItems(2);
      Assert.Throws<AssertTrafficException>(() => DotMemoryUnitController.TestEnd());
    }

    [Fact]
    public void TestControllerMarksTheCallingTest() {
      // A second entry point for the same start and end pair; the finally ensures the end is
      // reported even if the check fails.
      TestController.TestStart();
      try {
        dotMemory.Check(memory => Assert.Equal(0, memory.GetObjects(where => where.Type.Is<Item>()).ObjectsCount));
      } finally {
        TestController.TestEnd();
      }
    }

    [Fact]
    [DotMemoryUnit(CollectAllocations = true)]
    public void LowLevelApiTakesSnapshotsAndSavesThem() {
      // A new folder under the temp path keeps other files out of the single-file assertion, and
      // it is deleted afterwards.
      var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      RunTest(MethodBase.GetCurrentMethod(), () => {
        Assert.True(dotMemoryApi.IsEnabled);
        // CollectAllocations starts true because of the attribute and can then be switched off
        // while the test runs.
        Assert.True(dotMemoryApi.CollectAllocations);
        dotMemoryApi.CollectAllocations = false;
        Assert.False(dotMemoryApi.CollectAllocations);
        AddItems(1);
        Assert.Equal(1, dotMemoryApi.GetSnapshot().GetObjects(where => where.Type.Is<Item>()).ObjectsCount);
        dotMemoryApi.SaveCollectedData(folder);
      });
      Assert.Single(Directory.GetFiles(folder, "*.dmw"));
      Directory.Delete(folder, true);
    }
  }
}
