// Stand-in for the dotMemory profiler, which can't run here. It is the host's client that the framework
// creates through Contract (SetDotMemoryUnitFrameworkProxyType, then the static Create) and calls by
// reflection: the members that IDotMemoryUnit lists. Snapshots are taken from the process's own objects
// (HeapSnapshot) and queries are answered over them (QueryEvaluator); no figure is made up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit.Client {
  public class DotMemoryUnitClient {
    private const string WorkspaceExtension = ".dmw";
    private const int LimitNotSet = -1; // DotMemoryUnitAttribute.LimitNotSet
    private const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    private readonly List<HeapSnapshot> mySnapshots = new List<HeapSnapshot>();
    private MethodBase myTestMethod;
    private int myFirstTestSnapshot;
    private int myTrafficStart;
    private DotMemoryUnitAttribute[] mySettings = new DotMemoryUnitAttribute[0];
    private bool myFailed;
    private bool myFailedOnMemoryAssert;

    private DotMemoryUnitClient() {
    }

    public static DotMemoryUnitClient Create() {
      var supported = AppDomain.CurrentDomain.GetAssemblies()
                               .Any(assembly => assembly.IsDefined(typeof(EnableDotMemoryUnitSupportAttribute), false));
      return supported ? new DotMemoryUnitClient() : null;
    }

    public void AssertIsActive() {
      // the stand-in is always active: nothing to check
    }

    public bool CollectAllocations { get; set; }

    public int GetSnapshot() {
      var assembly = myTestMethod != null ? myTestMethod.DeclaringType.Assembly : Assembly.GetEntryAssembly();
      mySnapshots.Add(HeapSnapshot.Take(assembly));
      return mySnapshots.Count - 1;
    }

    public byte[] EvaluateObjectSet(byte[] queryLine) {
      return Serializer.Serialize(QueryEvaluator.Evaluate(mySnapshots, QueryEvaluator.ReadQueries(queryLine))[0].Info);
    }

    public byte[] EvaluateTraffic(byte[] queryLine) {
      var selections = QueryEvaluator.Evaluate(mySnapshots, QueryEvaluator.ReadQueries(queryLine));
      return Serializer.Serialize(new TrafficInfo(selections[0].Info, selections[1].Info));
    }

    public void TestStart(MethodBase testMethod) {
      myTestMethod = testMethod;
      myFailed = myFailedOnMemoryAssert = false;
      myFirstTestSnapshot = mySnapshots.Count;
      mySettings = testMethod == null ? new DotMemoryUnitAttribute[0] : SettingsChain(testMethod);
      CollectAllocations = Setting(attribute => ReadInternal<bool?>(attribute, "GetCollectAllocations"), value => value.HasValue).Value;
      if (testMethod == null) return;

      AssertXUnitOutputIsShown(testMethod);
      if (testMethod.IsDefined(typeof(AssertTrafficAttribute), true))
        myTrafficStart = GetSnapshot();
    }

    public void SetTestFailed() {
      myFailed = true;
    }

    public void SetTestFailedOnMemoryAssert() {
      myFailedOnMemoryAssert = true;
    }

    public void TestEnd() {
      try {
        if (myTestMethod != null)
          AssertTraffic(myTestMethod);
      } catch (AssertTrafficException) {
        myFailedOnMemoryAssert = true;
        throw;
      } finally {
        var strategy = Setting(attribute => attribute.SavingStrategy, value => value != SavingStrategy.NotSet);
        if (myFailedOnMemoryAssert && strategy != SavingStrategy.Never || myFailed && strategy == SavingStrategy.OnAnyFail)
          SaveWorkspace(null);
        myTestMethod = null;
      }
    }

    public void SaveWorkspace(string directoryFullPath) {
      var directory = ExpandSpecialDirectory(directoryFullPath ?? Setting(attribute => attribute.Directory, value => value != null)
                                             ?? AppDomain.CurrentDomain.BaseDirectory);
      Directory.CreateDirectory(directory);
      var name = myTestMethod == null ? DotMemoryUnitConstants.ProductTechnicalName : myTestMethod.DeclaringType.Name + "." + myTestMethod.Name;
      var lines = new List<string> { "Test: " + name };
      for (var id = myFirstTestSnapshot; id < mySnapshots.Count; id++) {
        var objects = mySnapshots[id].Objects.Values;
        lines.Add(string.Format("Snapshot {0}: {1} objects, {2} bytes", id, objects.Count, objects.Sum(record => record.Size)));
      }
      // The file written here is a text summary, one line per snapshot of this test with its
      // object count and byte total, whereas dotMemory saves a workspace holding the snapshots
      // themselves, which dotMemory can open.
      File.WriteAllLines(Path.Combine(directory, name + "." + DateTime.UtcNow.Ticks + WorkspaceExtension), lines);

      var numberLimit = Setting(attribute => attribute.WorkspaceNumberLimit, value => value != LimitNotSet);
      var spaceLimit = Setting(attribute => attribute.DiskSpaceLimit, value => value != LimitNotSet);
      var workspaces = new DirectoryInfo(directory).GetFiles("*" + WorkspaceExtension)
                                                   .OrderBy(file => file.LastWriteTimeUtc).ThenBy(file => file.Name).ToList();
      while (workspaces.Count > numberLimit || workspaces.Count > 0 && workspaces.Sum(file => file.Length) > spaceLimit) {
        workspaces[0].Delete();
        workspaces.RemoveAt(0);
      }
    }

    private void AssertTraffic(MethodBase testMethod) {
      var attributes = testMethod.GetCustomAttributes(typeof(AssertTrafficAttribute), true).Cast<AssertTrafficAttribute>().ToList();
      if (attributes.Count == 0) return;

      var end = GetSnapshot();
      foreach (var attribute in attributes) {
        if (!attribute.Valid)
          throw new DotMemoryUnitException("The AssertTraffic attribute on " + testMethod + " sets no limit, or one below zero.");
        var allocated = attribute.CreateQuery(myTrafficStart, end).AllocatedMemory;
        AssertLimit("AllocatedObjectsCount", attribute.AllocatedObjectsCount, int.MinValue, allocated.ObjectsCount);
        AssertLimit("AllocatedSizeInBytes", attribute.AllocatedSizeInBytes, long.MinValue, allocated.SizeInBytes);
      }
    }

    private static void AssertLimit(string name, long limit, long notSet, long measured) {
      if (limit != notSet && measured > limit)
        throw new AssertTrafficException(string.Format("{0}: {1} allocated, over the limit of {2}.", name, measured, limit));
    }

    private static void AssertXUnitOutputIsShown(MethodBase testMethod) {
      var isFact = testMethod.GetCustomAttributes(true).Any(attribute => IsFact(attribute.GetType()));
      if (!isFact || ReadInternal<bool>(typeof(DotMemoryUnitTestOutput), "IsOverrided") ||
          testMethod.DeclaringType.Assembly.IsDefined(typeof(SuppressXUnitOutputExceptionAttribute), false))
        return;
      throw new DotMemoryUnitException(string.Format(Resources.xUnitOutput_Exception_Template,
        ReadInternal<string>(typeof(DotMemoryUnitTestOutput), "SetOutputMethodName"), typeof(SuppressXUnitOutputExceptionAttribute).Name));
    }

    private static bool IsFact(Type attributeType) {
      for (var type = attributeType; type != null; type = type.BaseType) {
        if (type.FullName == "Xunit.FactAttribute") return true;
      }
      return false;
    }

    // The nearest [DotMemoryUnit] first: the method's, its class's, its assembly's.
    private static DotMemoryUnitAttribute[] SettingsChain(MethodBase testMethod) {
      var providers = new ICustomAttributeProvider[] { testMethod, testMethod.DeclaringType, testMethod.DeclaringType.Assembly };
      var chain = providers.SelectMany(provider => provider.GetCustomAttributes(typeof(DotMemoryUnitAttribute), true))
                           .Cast<DotMemoryUnitAttribute>().ToArray();
      if (chain.Any(attribute => !ReadInternal<bool>(attribute, "Valid")))
        throw new DotMemoryUnitException(string.Format(Resources.DotMemoryUnitAttribute_Invalid_Template, testMethod));
      return chain;
    }

    private T Setting<T>(Func<DotMemoryUnitAttribute, T> read, Predicate<T> isSet) {
      foreach (var attribute in mySettings) {
        var value = read(attribute);
        if (isSet(value)) return value;
      }
      return read(DotMemoryUnitAttribute.Default);
    }

    private static string ExpandSpecialDirectory(string directory) {
      var folders = new Dictionary<string, Environment.SpecialFolder> {
        { SpecialDirectory.User, Environment.SpecialFolder.UserProfile },
        { SpecialDirectory.LocalAppData, Environment.SpecialFolder.LocalApplicationData },
        { SpecialDirectory.CommonAppData, Environment.SpecialFolder.CommonApplicationData }
      };
      foreach (var folder in folders.Where(folder => directory.StartsWith(folder.Key)))
        return Environment.GetFolderPath(folder.Value) + directory.Substring(folder.Key.Length);
      return directory;
    }

    // The framework's internal members, read as the profiler reads them: by reflection.
    private static T ReadInternal<T>(object target, string name) {
      var type = target as Type ?? target.GetType();
      var instance = target is Type ? null : target;
      var property = type.GetProperty(name, Internal);
      if (property != null) return (T)property.GetValue(instance, null);
      var field = type.GetField(name, Internal);
      if (field != null) return (T)field.GetValue(instance);
      return (T)type.GetMethod(name, Internal).Invoke(instance, null);
    }
  }
}
