/*
 * Tests how the framework finds its client. A client is only created when a proxy type is set and
 * that type has a fitting factory method; the setting is removed in a finally so later code sees
 * none. It also checks the help-link builder and how DotMemoryUnitException builds its message
 * from inner exceptions. Last, it checks that Serializer copies contract objects correctly across
 * threads and from an assembly version other than the loaded one.
 */
using System;
using System.Linq;
using JetBrains.dotMemoryUnit.Client;
using JetBrains.dotMemoryUnit.Properties;
using Xunit;

namespace JetBrains.dotMemoryUnit.Tests {
  public class ContractTests {
    /// <summary>
    /// Name of the environment variable that holds the proxy type name; the test writes it directly
    /// to feed a badly formed value.
    /// </summary>
    private const string ProxyFactoryVariable = "10F31377-DF85-49E3-BF46-3036735A8C2D";

    [Fact]
    public void ClientIsCreatedOnlyFromAWellFormedSettingWithAFactory() {
      try {
        // With nothing set, no client is created and null is returned.
        Assert.Null(Contract.CreateDotMemoryUnitClient());

        // A type name with no assembly part is refused as badly formed, both here and, wrapped in
        // DotMemoryUnitException, when a fresh AppDomain makes its first Check.
        Environment.SetEnvironmentVariable(ProxyFactoryVariable, typeof(ContractTests).FullName);
        Assert.Equal(Resources.InProcessServer_InvalidFormat,
                     Assert.Throws<ApplicationException>(() => Contract.CreateDotMemoryUnitClient()).Message);
        Assert.Contains(Resources.InProcessServer_InvalidFormat,
                        Assert.Throws<DotMemoryUnitException>(() => CheckInANewDomain()).Message);

        // A well-formed type that lacks the expected factory method gives a different error.
        Contract.SetDotMemoryUnitFrameworkProxyType(typeof(ContractTests));
        Assert.Equal(Resources.InProcessServer_InvalidFactoryMethod,
                     Assert.Throws<ApplicationException>(() => Contract.CreateDotMemoryUnitClient()).Message);

        // A private static Create returning an object is enough; its return value becomes the
        // client.
        Contract.SetDotMemoryUnitFrameworkProxyType(typeof(Factory));
        Assert.Equal("created", Contract.CreateDotMemoryUnitClient());
      } finally {
        // Removing the setting in finally keeps a failed assertion from leaving it behind;
        // afterwards the result is null again.
        Contract.RemoveDotMemoryUnitFrameworkProxyType();
      }
      Assert.Null(Contract.CreateDotMemoryUnitClient());
    }

    // The framework links to its host once per AppDomain: a new one reads the setting afresh.
    private static void CheckInANewDomain() {
      // The new domain reuses this domain's setup, so it loads the same assemblies and reads the
      // setting afresh.
      var domain = AppDomain.CreateDomain("Check", null, AppDomain.CurrentDomain.SetupInformation);
      try {
        // Check is static, so the callback delegate carries no target object into the other
        // domain.
        domain.DoCallBack(Check);
      } finally {
        AppDomain.Unload(domain);
      }
    }

    private static void Check() {
      dotMemory.Check();
    }

    private static class Factory {
      private static object Create() {
        return "created";
      }
    }

    [Fact]
    public void HelpLinkNamesTheVersionAndThePage() {
      var link = DotMemoryUnitConstants.CreateHelpLink("page.html");
      Assert.Contains("3.0", link);
      Assert.EndsWith("page.html", link);
      // The link holds the version and ends with the page name; a null page is refused.
      Assert.Throws<ArgumentNullException>(() => DotMemoryUnitConstants.CreateHelpLink(null));
    }

    [Fact]
    public void ExceptionMessagesCarryTheirInnerExceptions() {
      var inner = new InvalidOperationException("inner text");
      // With no message of its own, the exception uses the default message followed by the inner
      // exception's full text.
      var wrapped = new DotMemoryUnitException(inner);
      Assert.StartsWith(Resources.DotMemoryUnitException_DefaultMessage, wrapped.Message);
      Assert.Contains(inner.ToString(), wrapped.Message);

      // When the inner exception is itself a DotMemoryUnitException, its message is used and the
      // outer text is dropped.
      var rewrapped = new DotMemoryUnitException("outer text", new DotMemoryUnitException("own text", inner));
      Assert.StartsWith("own text", rewrapped.Message);
      Assert.Contains("inner text", rewrapped.Message);
      Assert.DoesNotContain("outer text", rewrapped.Message);
    }

    [Fact]
    public void SerializerBringsContractObjectsBackAcrossVersions() {
      var attribute = Serializer.Cast<DotMemoryUnitAttribute>(new DotMemoryUnitAttribute { WorkspaceNumberLimit = 3, Directory = "dir" });
      Assert.Equal(3, attribute.WorkspaceNumberLimit);
      Assert.Equal("dir", attribute.Directory);
      // 1000 copies made in parallel but kept in order must each keep their own limit, so
      // concurrent casts must not mix their data.
      var limits = Enumerable.Range(0, 1000).AsParallel().AsOrdered()
                             .Select(limit => Serializer.Cast<DotMemoryUnitAttribute>(new DotMemoryUnitAttribute { WorkspaceNumberLimit = limit }))
                             .Select(copy => copy.WorkspaceNumberLimit);
      Assert.Equal(Enumerable.Range(0, 1000), limits);

      // Call serializes the argument, passes the bytes to the delegate and deserializes its
      // result; here the delegate wraps the MemoryInfo as the allocated part of a TrafficInfo.
      var info = Serializer.Call<MemoryInfo, TrafficInfo>(new MemoryInfo(100, 2),
        bytes => Serializer.Serialize(new TrafficInfo(Serializer.Deserialize<MemoryInfo>(bytes), new MemoryInfo(0, 0))));
      Assert.Equal(100, info.Allocated.SizeInBytes);
      Assert.Equal(2, info.Allocated.ObjectsCount);

      Assert.Equal(typeof(MemoryInfo), new TypeVersionBinder().BindToType(
        "JetBrains.dotMemoryUnit, Version=9.9.9.9, Culture=neutral, PublicKeyToken=null", typeof(MemoryInfo).FullName));
    }
  }
}
