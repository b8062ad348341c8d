using System;
using System.Reflection;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit.Client {
  /// <summary>
  /// Contract between product and host.
  /// If you use host from a different version as product, then inconsistencies are possible.
  /// </summary>
  public static class Contract {
    private const string FactoryMethodName = "Create";
    private const char Separator = ';';

    /// <summary>
    /// The product constant. Should be updated with each product's version.
    /// </summary>
    private const string ProxyFactory = "10F31377-DF85-49E3-BF46-3036735A8C2D";

    /// <summary>
    /// Sets the proxy factory for host.
    /// </summary>
    /// <param name="type">The particular proxy type.</param>
    public static void SetDotMemoryUnitFrameworkProxyType(Type type) {
      // The value is "<code base>;<type full name>". The reader splits on the separator and needs
      // exactly two parts, so neither part may contain ';'.
      var proxyFactory = string.Join(Separator.ToString(), new [] { type.Assembly.CodeBase, type.FullName });
      // also we tried to use process  environment (pass variable explicitly to MSTest process),
      // but nUnit doesn't pass environment to its test run process.
      // We tried to use AppDomain.CurrentDomain.SetData, but it doesn't work as well.
      // Thus using the process environment variable.
      System.Environment.SetEnvironmentVariable(ProxyFactory, proxyFactory, EnvironmentVariableTarget.Process);
    }

    /// <summary>
    /// Removes the proxy factory for host.
    /// </summary>
    public static void RemoveDotMemoryUnitFrameworkProxyType() {
      System.Environment.SetEnvironmentVariable(ProxyFactory, null, EnvironmentVariableTarget.Process);
    }

    /// <summary>Creates dotMemoryUnit interface.</summary>
    public static object CreateDotMemoryUnitClient() {
      // If the variable is unset or empty, no proxy is registered, and the caller gets null rather
      // than an exception.
      var factoryEnvironmentVariable = System.Environment.GetEnvironmentVariable(ProxyFactory, EnvironmentVariableTarget.Process);
      if (string.IsNullOrEmpty(factoryEnvironmentVariable))
        return null;

      var split = factoryEnvironmentVariable.Split(new[] { Separator });
      // A separator inside the code base or type name also fails this check.
      if (split.Length != 2) {
        throw new ApplicationException(Resources.InProcessServer_InvalidFormat);
      }

      var assemblyPath = split[0];
      var typeName = split[1];

      var proxyFrameworkAssembly = Assembly.LoadFrom(assemblyPath);
      // throwOnError is true and ignoreCase is false, so a missing type throws, and the name must
      // match case exactly.
      var type = proxyFrameworkAssembly.GetType(typeName, true, false);
      // The factory must be static and parameterless, because it is invoked with a null target and
      // null arguments. Public and non-public methods are both accepted.
      var method = type.GetMethod(FactoryMethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
      if (method == null) {
        throw new ApplicationException(Resources.InProcessServer_InvalidFactoryMethod);
      }

      return method.Invoke(null, null);
    }
  }
}
