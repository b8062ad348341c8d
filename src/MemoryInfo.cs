/*
 * Object count and byte size of a memory query result, data-contract serializable so it can be
 * returned from the client as bytes.
 */
using System.Runtime.Serialization;

namespace JetBrains.dotMemoryUnit
{
  [DataContract(Name = "MemoryInfo")]
  public struct MemoryInfo
  {
    [DataMember(Name = "ObjectsCount")]
    private readonly int myObjectsCount;
    [DataMember(Name = "SizeInBytes")]
    private readonly long mySizeInBytes;
    
    /// <summary>
    /// Arguments run size first, then count; ToString prints both with group separators.
    /// </summary>
    public MemoryInfo(long sizeInBytes, int objectsCount)
      : this()
    {
      myObjectsCount = objectsCount;
      mySizeInBytes = sizeInBytes;
    }
    
    public int ObjectsCount { get { return myObjectsCount; } }

    public long SizeInBytes { get { return mySizeInBytes; } }

    public override string ToString()
    {
      return "ObjectsCount: " + ObjectsCount.ToString("N0") +
        "; SizeInBytes: " + SizeInBytes.ToString("N0");
    }
  }
}
