/*
 * Runs the framework's entry points with no host attached. By default Check and
 * TestController.TestStart throw a DotMemoryUnitException that explains how to allow this. With
 * FailIfRunWithoutSupport set to false, each Check instead writes one ignored-check line to the
 * test output and never calls its delegate. CaptureOutput points the output at a list for one
 * action and resets it afterwards. The file also shows attribute validation and how a method
 * attribute takes precedence over its class without a host.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.dotMemoryUnit;
using JetBrains.dotMemoryUnit.Controller;
using JetBrains.dotMemoryUnit.Properties;
using Xunit;

// The framework links to its host once per AppDomain: these tests run with none, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.dotMemoryUnit.Tests {
  public class WithoutHostTests {
    /// <summary>
    /// The exact text one ignored Check writes: a newline, the output prefix, then the message
    /// naming dotMemory.Check.
    /// </summary>
    private static readonly string IgnoredLine =
      Environment.NewLine + Resources.TestOutput_Prefix + string.Format(Resources.CheckIsIgnored_Template, "dotMemory.Check");

    internal static List<string> CaptureOutput(Action action) {
      var lines = new List<string>();
      DotMemoryUnitTestOutput.SetOutputMethod(lines.Add);
      try {
        action();
      } finally {
        // Reset in finally so a throwing action leaves no later output going into this list.
        DotMemoryUnitTestOutput.SetOutputMethod(null);
      }
      return lines;
    }

    internal static void AssertNotRunUnderDotMemoryUnit(Action check) {
      var exception = Assert.Throws<DotMemoryUnitException>(() => check());
      // The message names FailIfRunWithoutSupport with the value false, and the members
      // dotMemory.Check, dotMemoryApi and dotMemoryApi.IsEnabled.
      Assert.Equal(string.Format(Resources.RunNotUnderDmu_Exception_Template, "DotMemoryUnitAttribute.FailIfRunWithoutSupport",
                                 false, "dotMemory.Check", "dotMemoryApi", "dotMemoryApi.IsEnabled"), exception.Message);
    }

    [Fact]
    public void CheckWithoutHostFails() {
      AssertNotRunUnderDotMemoryUnit(() => dotMemory.Check());
      // Both overloads of Check are refused.
      AssertNotRunUnderDotMemoryUnit(() => dotMemory.Check(memory => { }));
    }

    [Fact]
    public void TestControllerWithoutHostFails() {
      AssertNotRunUnderDotMemoryUnit(() => TestController.TestStart());
    }

    [Fact]
    [DotMemoryUnit(FailIfRunWithoutSupport = false)]
    public void CheckWithoutHostIsIgnoredWhenAllowed() {
      var checkRun = false;
      var lines = CaptureOutput(() => {
        dotMemory.Check();
        dotMemory.Check(memory => checkRun = true);
      });
      // Two calls give two identical lines, and the delegate is never run, so checkRun stays
      // false.
      Assert.Equal(new[] { IgnoredLine, IgnoredLine }, lines);
      Assert.False(checkRun);
    }

    [Fact]
    public void ChecksOfParallelTestsAreIgnoredWhenAllowed() {
      // Builds the attribute with FailIfRunWithoutSupport set to false through its named property.
      var allowed = new CustomAttributeBuilder(typeof(DotMemoryUnitAttribute).GetConstructor(Type.EmptyTypes), new object[0],
        new[] { typeof(DotMemoryUnitAttribute).GetProperty("FailIfRunWithoutSupport") }, new object[] { false });
      var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ParallelTests"), AssemblyBuilderAccess.Run)
                            .DefineDynamicModule("ParallelTests");
      var tests = new List<MethodInfo>();
      // 400 types, each with one static method that calls the parameterless Check and discards its
      // result, so every call comes from a method carrying the allowing attribute.
      for (var i = 0; i < 400; i++) {
        var type = module.DefineType("Tests" + i, TypeAttributes.Public);
        var test = type.DefineMethod("Test", MethodAttributes.Public | MethodAttributes.Static);
        test.SetCustomAttribute(allowed);
        var body = test.GetILGenerator();
        body.Emit(OpCodes.Call, typeof(dotMemory).GetMethod("Check", Type.EmptyTypes));
        body.Emit(OpCodes.Pop);
        body.Emit(OpCodes.Ret);
        tests.Add(type.CreateType().GetMethod("Test"));
      }
      var ignored = 0;
      // Interlocked keeps the count right when many threads write at once.
      DotMemoryUnitTestOutput.SetOutputMethod(line => Interlocked.Increment(ref ignored));
      try {
        Parallel.ForEach(tests, test => test.Invoke(null, null));
      } finally {
        DotMemoryUnitTestOutput.SetOutputMethod(null);
      }
      // Even when the tests run in parallel, each of the 400 checks must be ignored with exactly
      // one line.
      Assert.Equal(tests.Count, ignored);
    }

    [Fact]
    [DotMemoryUnit]
    public void AttributeThatSetsNothingIsRefused() {
      // An attribute that sets nothing is refused at Check even without a host, and the message
      // names this method.
      var exception = Assert.Throws<DotMemoryUnitException>(() => dotMemory.Check());
      Assert.Equal(string.Format(Resources.DotMemoryUnitAttribute_Invalid_Template, MethodBase.GetCurrentMethod()), exception.Message);
    }

    /// <summary>
    /// The class allows running without a host; the first test's method attribute sets only
    /// SavingStrategy, so the class value applies and Check is ignored.
    /// </summary>
    [DotMemoryUnit(FailIfRunWithoutSupport = false)]
    public class ClassAttribute {
      [Fact]
      [DotMemoryUnit(SavingStrategy = SavingStrategy.Never)]
      public void AppliesWhereTheMethodOneDoesNotSetTheValue() {
        Assert.Equal(new[] { IgnoredLine }, CaptureOutput(() => dotMemory.Check()));
      }

      [Fact]
      [DotMemoryUnit(FailIfRunWithoutSupport = true)]
      public void GivesWayToTheMethodOne() {
        // Here the method sets FailIfRunWithoutSupport itself, so its value wins and Check throws.
        AssertNotRunUnderDotMemoryUnit(() => dotMemory.Check());
      }
    }
  }
}
