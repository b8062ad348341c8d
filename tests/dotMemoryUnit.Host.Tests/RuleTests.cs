/*
 * Checks the rules the hosted framework enforces around its API. It covers the object properties
 * that queries can select on. It covers when calls are refused: outside a test, from a second
 * thread, comparing a snapshot with itself, or an xUnit test with no output. It also checks how
 * DotMemoryUnit and AssertTraffic attributes are validated and taken from the method or its class.
 * Several tests hand RunTest a method other than the running one, from the nested Settings class
 * or built with Reflection.Emit, so the controller reads that method's attributes instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using JetBrains.dotMemoryUnit.Kernel;
using JetBrains.dotMemoryUnit.Properties;
using Xunit;
using Xunit.Abstractions;

namespace JetBrains.dotMemoryUnit.Host.Tests {
  public class RuleTests : HostedTest {
    public RuleTests(ITestOutputHelper output) : base(output) {
    }

    [Fact]
    public void QueriesSelectByEveryProperty() {
      RunTest(MethodBase.GetCurrentMethod(), () => {
        AddItems(2);
        // Next to the two Items, the roots get a List<Item> and a dictionary's KeyCollection,
        // whose type names exercise generic and array-rank patterns.
        Heap.Roots.Add(new List<Item>());
        Heap.Roots.Add(new Dictionary<string, Item[,]>().Keys);
        dotMemory.Check(memory => {
          // Runs one query against the current check and returns the number of matching objects,
          // so each assertion below fits on one line.
          Func<Func<ObjectProperty, Client.Interface.Query>, int> count = query => memory.GetObjects(query).ObjectsCount;
          Assert.Equal(2, count(where => where.Interface == typeof(IItem)));
          Assert.Equal(2, count(where => where.Type.Like("JetBrains.*.Item") & where.Type != typeof(List<Item>)));
          Assert.Equal(2, count(where => where.Type.Is(typeof(List<>))));
          // Only Keys was rooted, but the KeyCollection refers to its dictionary, so the
          // dictionary is still found; the wildcard may stand inside a generic argument.
          Assert.Equal(1, count(where => where.Type.Like("System.Collections.Generic.Dictionary<System.String, *.Item[,]>")));
          Assert.Equal(1, count(where => where.Type.Is(typeof(Dictionary<string, Item[,]>.KeyCollection))));
          // An open generic interface matches the dictionary whatever its type arguments.
          Assert.Equal(1, count(where => where.Interface.Is(typeof(IDictionary<,>))));
          Assert.Equal(2, count(where => where.Interface.Like("*.IList*") & where.Type.NotLike("*Object*")));
          Assert.Equal(2, count(where => where.Type.Is<Item>() & where.Namespace.Like("JetBrains.dotMemoryUnit.Host.*") & where.Assembly == typeof(Item).Assembly));
          // Item is in the test assembly, so also requiring an mscorlib assembly matches nothing.
          Assert.Equal(0, count(where => where.Type.Is<Item>() & where.Assembly.Like("mscorlib*")));
          // The second filter narrows the result of the first: the Items and the List<Item> match
          // first, then List<Item>, in a System namespace, is dropped, leaving the 2 Items.
          Assert.Equal(2, memory.GetObjects(QueryBuilder.GetObjects(where => where.Type.Is<Item>() | where.Type.Is<List<Item>>())
                                                        .GetObjects(where => where.Namespace.NotLike("System*"))).ObjectsCount);
        });
      });
    }

    [Fact]
    public void ApiIsRefusedOutsideATestAndFromASecondThread() {
      // No RunTest surrounds this call, so no test is running and Check is refused with a message
      // naming the assembly attribute and a help link.
      var exception = Assert.Throws<DotMemoryUnitException>(() => dotMemory.Check());
      Assert.Equal(string.Format(Resources.NotInsideTest_Error_Template, "EnableDotMemoryUnitSupportAttribute",
                                 DotMemoryUnitConstants.CreateHelpLink("Working_with_Unsupported_Unit_Testing_Frameworks.html")), exception.Message);

      var method = MethodBase.GetCurrentMethod();
      Exception fromSecondThread = null;
      RunTest(method, () => {
        // While a test runs, TestStart from another thread is refused; Record.Exception keeps that
        // thread's exception so it can be asserted after Join.
        var thread = new Thread(() => fromSecondThread = Record.Exception(() => DotMemoryUnitController.TestStart(method)));
        thread.Start();
        thread.Join();
      });
      Assert.Equal(Resources.ParallelRunning_Error, Assert.IsType<DotMemoryUnitException>(fromSecondThread).Message);
    }

    [Fact]
    public void SnapshotIsNotComparedWithItself() {
      RunTest(MethodBase.GetCurrentMethod(), () => {
        var snapshot = dotMemoryApi.GetSnapshot();
        // Difference and traffic need two different snapshots; the same one twice is an
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => dotMemoryApi.GetDifference(snapshot, snapshot));
        Assert.Throws<ArgumentException>(() => dotMemoryApi.GetTrafficBetween(snapshot, snapshot));
      });
    }

    [Fact]
    public void XUnitTestIsRefusedWithoutOutputUnlessItsAssemblySuppressesTheCheck() {
      // Builds at run time an assembly carrying SuppressXUnitOutputExceptionAttribute, holding one
      // public static method marked Fact, to serve as a test from such an assembly.
      var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Suppressed"), AssemblyBuilderAccess.Run);
      assembly.SetCustomAttribute(new CustomAttributeBuilder(typeof(SuppressXUnitOutputExceptionAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
      var type = assembly.DefineDynamicModule("Suppressed").DefineType("SuppressedTests", TypeAttributes.Public);
      var fact = type.DefineMethod("Fact", MethodAttributes.Public | MethodAttributes.Static);
      fact.SetCustomAttribute(new CustomAttributeBuilder(typeof(FactAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
      fact.GetILGenerator().Emit(OpCodes.Ret);
      var suppressed = type.CreateType().GetMethod("Fact");
      var method = MethodBase.GetCurrentMethod();

      // With the output method cleared, an xUnit test from this assembly is refused at start, and
      // the message names SetOutputMethod and the suppressing attribute.
      DotMemoryUnitTestOutput.SetOutputMethod(null);
      var exception = Assert.Throws<DotMemoryUnitException>(() => RunTest(method, () => { }));
      Assert.StartsWith(string.Format(Resources.xUnitOutput_Exception_Template, "JetBrains.dotMemoryUnit.DotMemoryUnitTestOutput.SetOutputMethod",
                                      "SuppressXUnitOutputExceptionAttribute"), exception.Message);
      // The same missing output is accepted for the emitted method, because its assembly carries
      // the attribute.
      RunTest(suppressed, () => { });
    }

    [Fact]
    [DotMemoryUnit(SavingStrategy = SavingStrategy.OnAnyFail)]
    public void WorkspacesAreSavedAsTheNearestAttributeSays() {
      var folder = AppDomain.CurrentDomain.BaseDirectory;
      foreach (var file in Directory.GetFiles(folder, "*.dmw"))
        File.Delete(file);
      // Under OnCheckFail, a failure reported with false saves no workspace.
      RunTest(typeof(Settings).GetMethod("OnCheckFail"), () => DotMemoryUnitController.TestFailed(false));
      Assert.Empty(Directory.GetFiles(folder, "*.dmw"));
      // Never sets only WorkspaceNumberLimit, so the class's Never strategy applies and even this
      // failure saves nothing.
      RunTest(typeof(Settings).GetMethod("Never"), () => DotMemoryUnitController.TestFailed());
      Assert.Empty(Directory.GetFiles(folder, "*.dmw"));
      // This method's own OnAnyFail saves on the same failure that saved nothing above, giving
      // exactly one file.
      RunTest(MethodBase.GetCurrentMethod(), () => DotMemoryUnitController.TestFailed(false));
      Assert.Single(Directory.GetFiles(folder, "*.dmw"));
    }

    [Fact]
    public void AttributesThatSetNothingAreRefused() {
      // A DotMemoryUnit attribute that sets no property, and an AssertTraffic with types but no
      // limit, are each refused when run.
      Assert.Throws<DotMemoryUnitException>(() => RunTest(typeof(Settings).GetMethod("SetsNothing"), () => { }));
      Assert.Throws<DotMemoryUnitException>(() => RunTest(typeof(Settings).GetMethod("NoTrafficLimit"), () => { }));
    }

    /// <summary>
    /// Not run as tests: the methods only carry attribute combinations that RuleTests hands to
    /// RunTest. The class attribute fills in any value a method attribute leaves unset.
    /// </summary>
    [DotMemoryUnit(SavingStrategy = SavingStrategy.Never)]
    public static class Settings {
      [DotMemoryUnit(WorkspaceNumberLimit = 3)]
      public static void Never() {
      }

      [DotMemoryUnit(SavingStrategy = SavingStrategy.OnCheckFail)]
      public static void OnCheckFail() {
      }

      [DotMemoryUnit]
      public static void SetsNothing() {
      }

      [AssertTraffic(Types = new[] { typeof(Item) })]
      public static void NoTrafficLimit() {
      }
    }
  }
}
