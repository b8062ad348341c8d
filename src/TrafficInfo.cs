/*
 * Serializable pair of MemoryInfo values, allocated and collected, for a traffic query.
 */
using System;
using System.Runtime.Serialization;

namespace JetBrains.dotMemoryUnit
{
  [DataContract(Name="TrafficInfo")]
  public struct TrafficInfo
  {
    [DataMember(Name = "Allocated")]
    private readonly MemoryInfo myAllocated;
    [DataMember(Name = "Collected")]
    private readonly MemoryInfo myCollected;

    public TrafficInfo(MemoryInfo allocated, MemoryInfo collected)
    {
      myAllocated = allocated;
      myCollected = collected;
    }

    public MemoryInfo Allocated { get { return myAllocated; } }

    public MemoryInfo Collected { get { return myCollected; } }

    public override string ToString()
    {
      // Prints two lines, each a MemoryInfo text with counts and sizes.
      return "Allocated: " + myAllocated + Environment.NewLine + "Collected: " + myCollected;
    }
  }
}
