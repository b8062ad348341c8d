/*
 * Memory is a snapshot that compares itself with an earlier checkpoint, yielding either an object
 * difference or the allocation traffic between the two. MemoryCheckPoint only wraps the snapshot
 * taken at a Check call.
 */
using System;
using JetBrains.dotMemoryUnit.Kernel;

namespace JetBrains.dotMemoryUnit
{
  [Serializable]
  public class Memory : Snapshot
  {
    internal Memory(int id) : base(id)
    {
    }

    public SnapshotDifference GetDifference(MemoryCheckPoint memoryCheckPoint)
    {
      // The checkpoint's snapshot is passed first as the older side, and this snapshot second.
      return dotMemoryApi.GetDifference(memoryCheckPoint.Snapshot, this);
    }

    public Traffic GetTrafficFrom(MemoryCheckPoint memoryCheckPoint)
    {
      return dotMemoryApi.GetTrafficBetween(memoryCheckPoint.Snapshot, this);
    }
  }

  public struct MemoryCheckPoint
  {
    internal readonly Snapshot Snapshot;

    internal MemoryCheckPoint(Snapshot snapshot)
    {
      Snapshot = snapshot;
    }

    internal static MemoryCheckPoint Invalid = new MemoryCheckPoint(Snapshot.Invalid);
  }
}
