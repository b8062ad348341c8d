using System;
using JetBrains.dotMemoryUnit.Client;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit.Kernel {
  public static class dotMemoryApi {
    /// <summary>Returns true if profiler is enabled.</summary>
    public static bool IsEnabled {
      get { return DotMemoryUnitProxy.IsEnabled; }
    }

    /// <summary>
    /// True: get allocation-related information
    /// False: get full memory information
    /// </summary>
    public static bool CollectAllocations {
      get { return DotMemoryUnitProxy.CollectAllocations; }
      set { DotMemoryUnitProxy.CollectAllocations = value; }
    }

    /// <summary>Get memory snapshot and return id.</summary>
    /// <returns>Snapshot object starting from 0, this value is incremented with each snapshot.</returns>
    public static Snapshot GetSnapshot() {
      // Without the profiler the id is Snapshot.InvalidId, so an invalid Snapshot is returned
      // instead of an exception.
      var snapshotId = DotMemoryUnitProxy.GetSnapshot();
      return new Snapshot(snapshotId);
    }

    /// <summary>
    /// Compares two snapshots and returns difference between them.
    /// </summary>
    /// <param name="snapshot1">Snapshot object.</param>
    /// <param name="snapshot2">Snapshot object to compare with.</param>
    /// <returns>Result of the comparison
    ///          null if there is no profiler or snapshots are invalid.</returns>
    public static SnapshotDifference GetDifference(Snapshot snapshot1, Snapshot snapshot2) {
      // Two invalid snapshots both have id -1 and pass. Only a real snapshot compared with itself
      // is rejected.
      if (snapshot1.Id != Snapshot.InvalidId && snapshot1.Id == snapshot2.Id) {
        throw new ArgumentException("You are trying to compare the snapshot with itself.");
      }

      return new SnapshotDifference(snapshot1, snapshot2);
    }

    /// <summary>
    /// Calculates amount of memory traffic between specified snapshots
    /// </summary>
    /// <returns>Traffic object; null if snapshots are not valid.</returns>
    public static Traffic GetTrafficBetween(Snapshot snapshot1, Snapshot snapshot2) {
      // Same rule as in GetDifference.
      if (snapshot1.Id != Snapshot.InvalidId && snapshot1.Id == snapshot2.Id) {
        throw new ArgumentException("You are trying to compare the snapshot with itself.");
      }
      return QueryBuilder.CreateTrafficQuery(snapshot1.Id, snapshot2.Id);
    }

    /// <summary>
    /// Saves snapshots cached by API to the specified folder.
    /// If folder is not specified then folder specified in environment variable will be used.
    /// If there is no such variable the application folder will be used.
    /// </summary>
    /// <param name="directoryPath">Folder to save snapshots.</param>
    public static void SaveCollectedData(string directoryPath = null) {
      DotMemoryUnitProxy.SaveWorkspace(directoryPath);
    }

    /// <summary>
    /// Feeds the "not run under the profiler" message. If IsEnabled were renamed, reading Name on
    /// the null lookup would make type initialization fail.
    /// </summary>
    internal static readonly string IsEnabledPropertyName = typeof(dotMemoryApi).Name + "." + typeof(dotMemoryApi).GetProperty("IsEnabled").Name;
  }
}
