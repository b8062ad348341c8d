/*
 * Serializable pair of snapshot ids, built only inside this assembly, with read-only accessors and
 * a compact text form.
 */
using System.Runtime.Serialization;

namespace JetBrains.dotMemoryUnit.Client.Interface
{
  [DataContract(Name="SnapshotPair")]
  public struct SnapshotPair
  {
    [DataMember(Name = "Snapshot1Id")]
    private readonly int mySnapshot1Id;
    [DataMember(Name = "Snapshot2Id")]
    private readonly int mySnapshot2Id;

    internal SnapshotPair(int snapshot1Id, int snapshot2Id)
    {
      mySnapshot1Id = snapshot1Id;
      mySnapshot2Id = snapshot2Id;
    }
    public int Snapshot1Id { get { return mySnapshot1Id; } }

    public int Snapshot2Id { get { return mySnapshot2Id; } }

    public override string ToString()
    {
      // For example, ids 3 and 7 give "[3,7]"; N0 adds the current culture's group separators to
      // larger ids.
      return "[" + mySnapshot1Id.ToString("N0") + "," + mySnapshot2Id.ToString("N0") + "]";
    }
  }
}
