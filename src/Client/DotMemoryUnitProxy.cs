/*
 * Wraps a client object obtained once from Contract.CreateDotMemoryUnitClient and calls its
 * members through reflection, after first invoking AssertIsActive to confirm the expected API is
 * present. A single static instance is built by the type's static initializer. When there is no
 * client or construction throws, that instance stays null and the cause is kept in one of two
 * exception fields, which Instance and AssertWithSupport rethrow. Test lifetime is tracked in
 * static state: TestStart records the thread and raises a running count, TestEnd lowers it, and
 * most operations require a running test. Some static wrappers quietly do nothing when no client
 * exists, while query evaluation throws.
 */
using System;
using System.Reflection;
using System.Threading;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Kernel;
using JetBrains.dotMemoryUnit.Util;
using Resources = JetBrains.dotMemoryUnit.Properties.Resources;

namespace JetBrains.dotMemoryUnit.Client
{
  internal class DotMemoryUnitProxy
  {
    public const string AssertIsActiveMethodName = "AssertIsActive";
    public const string CollectAllocationsPropertyName = "CollectAllocations";
    public const string TestStartMethodName = "TestStart";
    public const string TestEndMethodName = "TestEnd";
    public const string GetSnapshotMethodName = "GetSnapshot";
    public const string SaveWorkspaceMethodName = "SaveWorkspace";
    public const string SetTestFailedMethodName = "SetTestFailed";
    public const string SetTestFailedOnMemoryAssertMethodName = "SetTestFailedOnMemoryAssert";
    public const string EvaluateObjectSetMethodName = "EvaluateObjectSet";
    public const string EvaluateTrafficMethodName = "EvaluateTraffic";

    /// <summary>
    /// -1 means no test has started yet; only TestStart assigns it and TestEnd does not reset it,
    /// so AssertSingleThread compares against the thread of the latest TestStart.
    /// </summary>
    private static int ourTestThreadId = -1;

    /// <summary>
    /// Counts TestStart calls not yet matched by TestEnd; IsInsideTest is simply this count being
    /// above zero.
    /// </summary>
    private static volatile int ourRunningTestCount;

    /// <summary>
    /// Null exactly when Create recorded NotUnderDmuException or InitializationIsFailedException.
    /// </summary>
    private static readonly DotMemoryUnitProxy ourInstance = Create();

    private readonly object myClient;

    private readonly PropertyInfo myCollectAllocations;
    private readonly MethodInfo myTestStart;
    private readonly MethodInfo mySetTestFailed;
    private readonly MethodInfo myTestEnd;
    private readonly MethodInfo myGetSnapshot;
    private readonly MethodInfo mySaveWorkspace;
    private readonly MethodInfo mySetTestFailedOnMemoryAssert;
    private readonly MethodInfo myEvaluateObjectSet;
    private readonly MethodInfo myEvaluateTraffic;

    /// <summary>
    /// These two fields must keep having no initializers: static initializers run in textual order,
    /// so an initializer here would run after Create and erase the value it set.
    /// </summary>
    private static DotMemoryUnitException InitializationIsFailedException;
    private static DotMemoryUnitException NotUnderDmuException;

    private static DotMemoryUnitProxy Create()
    {
      try
      {
        var instance = Contract.CreateDotMemoryUnitClient();

        if (instance == null)
        {
          // A null client is recorded as NotUnderDmuException, whose message is built from the
          // attribute property name and the dotMemory and dotMemoryApi member names.
          NotUnderDmuException = new DotMemoryUnitException(string.Format(Resources.RunNotUnderDmu_Exception_Template,
            typeof(DotMemoryUnitAttribute).Name + "." +
            @nameof<DotMemoryUnitAttribute>.Property(_ => _.FailIfRunWithoutSupport),
            false, dotMemory.CheckMethodName,
            typeof(dotMemoryApi).Name, dotMemoryApi.IsEnabledPropertyName));
          return null;
        }
        return new DotMemoryUnitProxy(instance);
      }
      catch (TargetInvocationException ex)
      {
        // Unwraps a TargetInvocationException so the recorded cause is the real failure rather
        // than the reflection wrapper.
        InitializationIsFailedException = new DotMemoryUnitException(Resources.InProcessServer_InitializationFailed,
          ex.InnerException ?? ex);
      }
      catch (Exception ex)
      {
        // Any other failure is kept for later rethrow, including the ApplicationException that
        // GetMethodChecked raises when the client lacks a member.
        InitializationIsFailedException = new DotMemoryUnitException(Resources.InProcessServer_InitializationFailed,
          ex);
      }
      return null;
    }

    private DotMemoryUnitProxy(object client)
    {
      myClient = client;
      // Members are looked up by name on the client's runtime type, so the client needs no
      // compile-time type shared with this class.
      var type = client.GetType();

      // Check for compatible API version. Should be the first invocation to protect API when
      //   API has been changed. Make sure that there is no changes in this method
      myClient.Invoke(type.GetMethodChecked(AssertIsActiveMethodName));

      // Each lookup needs the exact parameter types; a missing or differently typed member throws
      // and fails the whole construction.
      myCollectAllocations = type.GetPropertyChecked(CollectAllocationsPropertyName);
      myTestStart = type.GetMethodChecked(TestStartMethodName, typeof(MethodBase));
      mySetTestFailed = type.GetMethodChecked(SetTestFailedMethodName);
      myTestEnd = type.GetMethodChecked(TestEndMethodName);
      myGetSnapshot = type.GetMethodChecked(GetSnapshotMethodName);
      mySaveWorkspace = type.GetMethodChecked(SaveWorkspaceMethodName, typeof(string));
      mySetTestFailedOnMemoryAssert = type.GetMethodChecked(SetTestFailedOnMemoryAssertMethodName);
      myEvaluateObjectSet = type.GetMethodChecked(EvaluateObjectSetMethodName, typeof(byte[]));
      myEvaluateTraffic = type.GetMethodChecked(EvaluateTrafficMethodName, typeof(byte[]));
      // Subscribed only once, because the private constructor is reached only through Create from
      // the static initializer.
      AppDomain.CurrentDomain.AssemblyResolve += TypeVersionBinder.ResolveAssemblyEventHandler;
    }

    /// <summary>
    /// Checks availability with no test-state check, for callers that only want to skip work.
    /// </summary>
    public static bool IsEnabledSilent
    {
      get { return ourInstance != null; }
    }

    public static bool IsEnabled
    {
      get
      {
        // Unlike IsEnabledSilent, this throws when a client exists but no test is running.
        var hasValue = ourInstance != null;
        if (hasValue)
          AssertIsInsideTest();
        return hasValue;
      }
    }

    /// <summary>
    /// Never returns null: Create returns null only after setting one of the two exception fields,
    /// and one of them is thrown here.
    /// </summary>
    public static DotMemoryUnitProxy Instance
    {
      get
      {
        // Exception was thrown in ctor
        if (InitializationIsFailedException != null)
          throw InitializationIsFailedException;
        AssertWithSupport();
        return ourInstance;
      }
    }

    public void TestStart(MethodBase testMethod)
    {
      // A nested TestStart is allowed only on the running test's thread; for example, a test
      // started on thread 5 followed by TestStart on thread 7 before TestEnd throws
      // ParallelRunning_Error.
      if (IsInsideTest)
        AssertSingleThread();
      ourTestThreadId = Thread.CurrentThread.ManagedThreadId;
      ourRunningTestCount++;
      myClient.Invoke(myTestStart, testMethod);
    }

    public void SetTestFailed()
    {
      AssertIsInsideTest();
      myClient.Invoke(mySetTestFailed);
    }

    public void SetTestFailedOnMemoryAssert()
    {
      AssertIsInsideTest();
      myClient.Invoke(mySetTestFailedOnMemoryAssert);
    }

    public void TestEnd()
    {
      // Both checks run before the count changes, so a rejected TestEnd leaves the state
      // untouched.
      AssertSingleThread();
      AssertIsInsideTest();
      try
      {
        myClient.Invoke(myTestEnd);
      }
      finally
      {
        // Decremented in finally so a throwing client TestEnd still closes the test; IsInsideTest
        // turns false once every started test has ended.
        ourRunningTestCount--;
      }
    }

    public static bool CollectAllocations
    {
      // Reads false and ignores writes when no client exists, instead of throwing.
      get { return IsEnabledSilent && Instance.CollectAllocationsInternal; }
      set
      {
        if (IsEnabledSilent)
          Instance.CollectAllocationsInternal = value;
      }
    }

    private bool CollectAllocationsInternal
    {
      get { return myClient.InvokeGetProperty<bool>(myCollectAllocations); }
      set { myClient.InvokeSetProperty(myCollectAllocations, value); }
    }

    public static int GetSnapshot()
    {
      // Without a client this returns Snapshot.InvalidId rather than throwing.
      if (!IsEnabledSilent)
        return Snapshot.InvalidId;
      return Instance.GetSnapshotInternal();
    }

    private int GetSnapshotInternal()
    {
      AssertIsInsideTest();
      return myClient.Invoke<int>(myGetSnapshot);
    }

    public static void SaveWorkspace(string directory)
    {
      // Does nothing when no client exists.
      if (IsEnabledSilent)
        Instance.SaveWorkspaceInternal(directory);
    }

    private void SaveWorkspaceInternal(string directory)
    {
      AssertIsInsideTest();
      myClient.Invoke(mySaveWorkspace, directory);
    }

    public static MemoryInfo EvaluateObjectSet(Query[] queryLine)
    {
      // Unlike GetSnapshot and SaveWorkspace, query evaluation throws the recorded failure when no
      // client exists.
      AssertWithSupport();
      return Instance.EvaluateObjectSetInternal(queryLine);
    }

    private MemoryInfo EvaluateObjectSetInternal(Query[] queryLine)
    {
      AssertIsInsideTest();
      // The client method takes and returns only byte arrays, matching the byte[] lookup in the
      // constructor; Serializer.Call converts the query array into bytes and the returned bytes
      // into the result.
      return
        Serializer.Call<Query[], MemoryInfo>(queryLine, bytes => myClient.Invoke<byte[]>(myEvaluateObjectSet, bytes));
    }

    public static TrafficInfo EvaluateTraffic(Query[] queryLine)
    {
      AssertWithSupport();
      return Instance.EvaluateTrafficInternal(queryLine);
    }

    private TrafficInfo EvaluateTrafficInternal(Query[] queryLine)
    {
      AssertWithSupport();
      AssertIsInsideTest();
      return
        Serializer.Call<Query[], TrafficInfo>(queryLine, bytes => myClient.Invoke<byte[]>(myEvaluateTraffic, bytes));
    }

    public static void AssertWithSupport()
    {
      if (NotUnderDmuException != null)
        throw NotUnderDmuException;
      if (InitializationIsFailedException != null)
        throw InitializationIsFailedException;
    }

    private static void AssertSingleThread()
    {
      // While the id is still -1 any thread passes; after that, only the thread of the latest
      // TestStart does.
      if (ourTestThreadId != -1 && ourTestThreadId != Thread.CurrentThread.ManagedThreadId)
        throw new DotMemoryUnitException(Resources.ParallelRunning_Error);
    }

    private static bool IsInsideTest
    {
      get { return ourRunningTestCount > 0; }
    }

    private static void AssertIsInsideTest()
    {
      // The message names EnableDotMemoryUnitSupportAttribute and adds a help link about
      // unsupported test frameworks.
      if (!IsInsideTest)
        throw new DotMemoryUnitException(
          string.Format(Resources.NotInsideTest_Error_Template, typeof (EnableDotMemoryUnitSupportAttribute).Name,
                        DotMemoryUnitConstants.CreateHelpLink("Working_with_Unsupported_Unit_Testing_Frameworks.html")));
    }
  }
}
