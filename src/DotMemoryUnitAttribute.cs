/*
 * Settings attribute for an assembly, class or method: saving strategy, workspace count and disk
 * space limits, output directory, allocation collection, and whether to fail when run without
 * support. Unset values are kept distinct from set ones (NotSet, LimitNotSet, null), so Valid can
 * tell whether the attribute carries any setting and the internal getters can report whether a
 * value was given. The static Default instance supplies fallbacks for the two boolean properties.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit
{
  [DataContract(Name = "DotMemoryUnitAttribute")]
  [AttributeUsage(
    AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method,
    AllowMultiple = false)]
  public class DotMemoryUnitAttribute : Attribute
  {
    /// <summary>
    /// Marks an unset limit. The setters reject negative values, so user code can never assign it.
    /// </summary>
    internal const int LimitNotSet = -1;

    [DataMember(Name = "SavingStrategy")]
    private SavingStrategy mySavingStrategy;

    [DataMember(Name = "WorkspaceNumberLimit")]
    private int myWorkspaceNumberLimit = LimitNotSet;

    [DataMember(Name = "DiskSpaceLimit")]
    private long myDiskSpaceLimit = LimitNotSet;

    [DataMember(Name = "Directory")]
    private string myDirectory;

    [DataMember(Name = "CollectAllocations")]
    private bool? myCollectAllocations;

    [DataMember(Name = "FailIfRunWithoutSupport")]
    private bool? myFailIfRunWithoutSupport;

    /// <summary>
    /// True if any one setting was given. An attribute applied with no named arguments is therefore
    /// invalid.
    /// </summary>
    internal bool Valid
    {
      get
      {
        return mySavingStrategy != SavingStrategy.NotSet
               || myWorkspaceNumberLimit != LimitNotSet
               || myDiskSpaceLimit != LimitNotSet
               || myDirectory != null
               || myCollectAllocations.HasValue
               || myFailIfRunWithoutSupport.HasValue;
      }
    }

    /// <summary>
    /// Returns the raw nullable value, unlike CollectAllocations, which substitutes the Default
    /// value.
    /// </summary>
    internal bool? GetCollectAllocations()
    {
      return myCollectAllocations;
    }

    internal bool? GetFailIfRunWithoutSupport()
    {
      return myFailIfRunWithoutSupport;
    }

    public SavingStrategy SavingStrategy
    {
      get { return mySavingStrategy; }
      set
      {
        // NotSet is reserved to mean "not given", so assigning it explicitly is rejected.
        if (value == SavingStrategy.NotSet)
        {
          throw new ArgumentOutOfRangeException("value", Resources.DotMemoryUnitAttribute_SavingStrategy_NotSet);
        }

        mySavingStrategy = value;
      }
    }

    public int WorkspaceNumberLimit
    {
      get { return myWorkspaceNumberLimit; }
      set
      {
        if (value < 0)
        {
          throw new ArgumentOutOfRangeException("value", "Should not be less than zero");
        }

        myWorkspaceNumberLimit = value;
      }
    }

    public long DiskSpaceLimit
    {
      get { return myDiskSpaceLimit; }
      set
      {
        if (value < 0)
        {
          throw new ArgumentOutOfRangeException("value", "Should not be less than zero");
        }

        myDiskSpaceLimit = value;
      }
    }

    public string Directory
    {
      get { return myDirectory; }
      set { myDirectory = value; }
    }

    public bool CollectAllocations
    {
      // An unset value falls back to Default. Default sets both booleans itself, so its own
      // getters never read Default while it is still null.
      get { return myCollectAllocations ?? Default.CollectAllocations; }
      set { myCollectAllocations = value; }
    }

    public bool FailIfRunWithoutSupport
    {
      get { return myFailIfRunWithoutSupport ?? Default.FailIfRunWithoutSupport; }
      set { myFailIfRunWithoutSupport = value; }
    }

    /// <summary>
    /// Built through the public setters, so the same validation applies. The disk limit works out
    /// to 209715200 bytes, which still fits in an int before widening to long.
    /// </summary>
    public static readonly DotMemoryUnitAttribute Default = new DotMemoryUnitAttribute
    {
      SavingStrategy = SavingStrategy.OnCheckFail,
      WorkspaceNumberLimit = 5,
      DiskSpaceLimit = 200 * 1024 * 1024,  // 200 Mb
      CollectAllocations = false,
      FailIfRunWithoutSupport = true
    };

    /// <summary>
    /// Reads through the getters, so unset booleans show the Default values and unset limits show
    /// -1.
    /// </summary>
    public override string ToString()
    {
      var result = new StringBuilder();
      result.AppendLine("Directory: " + Directory);
      result.AppendLine("Save on: " + SavingStrategy);
      result.AppendLine("Workspace number limit: " + WorkspaceNumberLimit);
      result.AppendLine("Disk space limit: " + DiskSpaceLimit);
      result.AppendLine("Collect allocations: " + CollectAllocations);
      result.AppendLine("FailIfRunWithoutSupport: " + FailIfRunWithoutSupport);

      return result.ToString();
    }
  }
}
