/*
 * Object set rooted at a snapshot query for one id. Id -1 marks the invalid snapshot returned when
 * profiling is unavailable.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Kernel
{
  [Serializable]
  public class Snapshot : ObjectSetBase
  {
    internal const int InvalidId = -1;

    internal static readonly Snapshot Invalid = new Snapshot(InvalidId);

    private readonly int myID;

    internal Snapshot(int id) : base(QueryBuilder.CreateSnapshotQuery(id))
    {
      myID = id;
    }

    internal int Id
    {
      get { return myID; }
    }
  }
}
