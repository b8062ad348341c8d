using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.dotMemoryUnit;
using JetBrains.dotMemoryUnit.Controller;
using JetBrains.dotMemoryUnit.Properties;
using Xunit;

// The framework links to its host once per AppDomain: these tests run with none, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.dotMemoryUnit.Tests {
  public class WithoutHostTests {
    private static readonly string IgnoredLine =
      Environment.NewLine + Resources.TestOutput_Prefix + string.Format(Resources.CheckIsIgnored_Template, "dotMemory.Check");

    internal static List<string> CaptureOutput(Action action) {
      var lines = new List<string>();
      DotMemoryUnitTestOutput.SetOutputMethod(lines.Add);
      try {
        action();
      } finally {
        DotMemoryUnitTestOutput.SetOutputMethod(null);
      }
      return lines;
    }

    internal static void AssertNotRunUnderDotMemoryUnit(Action check) {
      var exception = Assert.Throws<DotMemoryUnitException>(() => check());
      Assert.Equal(string.Format(Resources.RunNotUnderDmu_Exception_Template, "DotMemoryUnitAttribute.FailIfRunWithoutSupport",
                                 false, "dotMemory.Check", "dotMemoryApi", "dotMemoryApi.IsEnabled"), exception.Message);
    }

    [Fact]
    public void CheckWithoutHostFails() {
      AssertNotRunUnderDotMemoryUnit(() => dotMemory.Check());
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
      Assert.Equal(new[] { IgnoredLine, IgnoredLine }, lines);
      Assert.False(checkRun);
    }

    [Fact]
    [DotMemoryUnit]
    public void AttributeThatSetsNothingIsRefused() {
      var exception = Assert.Throws<DotMemoryUnitException>(() => dotMemory.Check());
      Assert.Equal(string.Format(Resources.DotMemoryUnitAttribute_Invalid_Template, MethodBase.GetCurrentMethod()), exception.Message);
    }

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
        AssertNotRunUnderDotMemoryUnit(() => dotMemory.Check());
      }
    }
  }
}
