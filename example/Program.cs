/*
 * Runs a leak check by hand: Main installs the stub client as host, then the test method
 * subscribes three Subscriber objects to the static Tick event, removes one, and prints counts
 * from a second check against the first.
 */
using System;
using System.Reflection;
using JetBrains.dotMemoryUnit;
using JetBrains.dotMemoryUnit.Client;

[assembly: EnableDotMemoryUnitSupport]

namespace JetBrains.dotMemoryUnit.Example {
  public class Subscriber {
    public void OnTick(object sender, EventArgs e) {
    }
  }

  // A leak check, written as a test is written for a test framework that dotMemory Unit doesn't support.
  public static class Program {
    public static event EventHandler Tick;

    public static void Main() {
      // The host's part: here the profiler stand-in from stubs/.
      Contract.SetDotMemoryUnitFrameworkProxyType(typeof(DotMemoryUnitClient));
      SubscribersLeakOnTheEvent();
    }

    [AssertTraffic(AllocatedObjectsCount = 3, Types = new[] { typeof(Subscriber) })]
    private static void SubscribersLeakOnTheEvent() {
      // Must run before the first check: it records this method and, because of AssertTraffic,
      // takes the traffic start snapshot.
      DotMemoryUnitController.TestStart(MethodBase.GetCurrentMethod());
      var checkPoint = dotMemory.Check();

      var subscribers = new[] { new Subscriber(), new Subscriber(), new Subscriber() };
      foreach (var subscriber in subscribers)
        Tick += subscriber.OnTick;
      // Leaves Tick holding two handlers, whose targets subscribers[1] and [2] stay reachable from
      // the static field.
      Tick -= subscribers[0].OnTick;
      Console.WriteLine("Created {0} subscribers; 1 unsubscribed.", subscribers.Length);

      dotMemory.Check(memory => {
        Console.WriteLine("Subscribers still held: {0}", memory.GetObjects(where => where.Type.Is<Subscriber>()).ObjectsCount);
        Console.WriteLine("Leaked on an event handler: {0}", memory.GetObjects(where => where.LeakedOnEventHandler()).ObjectsCount);
        Console.WriteLine("New subscribers since the first check: {0}",
                          memory.GetDifference(checkPoint).GetNewObjects(where => where.Type.Is<Subscriber>()).ObjectsCount);
      });

      // Throws when a measured allocation exceeds the limit, so the next line runs only if it
      // held.
      DotMemoryUnitController.TestEnd();
      Console.WriteLine("AssertTraffic held: at most 3 subscribers allocated.");
    }
  }
}
