/*
 * Reflection helpers used by DotMemoryUnitProxy: checked member lookups that throw instead of
 * returning null, and invoke wrappers that strip the TargetInvocationException reflection adds
 * around a member's own exception.
 */
using System;
using System.Reflection;

namespace JetBrains.dotMemoryUnit.Client
{
  static class ReflectionExtension
  {
    /// <summary>
    /// Matches both the name and the exact parameter types among public methods; a miss throws
    /// ApplicationException.
    /// </summary>
    public static MethodInfo GetMethodChecked(this Type type, string name, params Type[] parameterTypes)
    {
      var method = type.GetMethod(name, parameterTypes);
      if (method == null)
        throw new ApplicationException("Inconsistent api. Framework is newer than the launcher.");
      return method;
    }

    public static PropertyInfo GetPropertyChecked(this Type type, string name, params Type[] parameterTypes)
    {
      var property = type.GetProperty(name, parameterTypes);
      if (property == null)
        throw new ApplicationException("Inconsistent api. Framework is newer than the launcher.");
      return property;
    }

    /// <summary>
    /// Each invoke wrapper passes a caught TargetInvocationException through GetException, so
    /// callers see the underlying exception or a DotMemoryUnitException built from it.
    /// </summary>
    public static void Invoke(this object instance, MethodBase method, params object[] args)
    {
      try
      {
        method.Invoke(instance, args);
      }
      catch (TargetInvocationException exception)
      {
        throw GetException(exception);
      }
    }

    public static T Invoke<T>(this object instance, MethodBase method, params object[] args)
    {
      try
      {
        return (T)method.Invoke(instance, args);
      }
      catch (TargetInvocationException exception)
      {
        throw GetException(exception);
      }
    }

    public static T InvokeGetProperty<T>(this object instance, PropertyInfo property, params object[] args)
    {
      try
      {
        return (T)property.GetValue(instance, args);
      }
      catch (TargetInvocationException exception)
      {
        throw GetException(exception);
      }
    }

    public static void InvokeSetProperty<T>(this object instance, PropertyInfo property, T value, params object[] args)
    {
      try
      {
        property.SetValue(instance, value, args);
      }
      catch (TargetInvocationException exception)
      {
        throw GetException(exception);
      }
    }

    private static Exception GetException(TargetInvocationException exception)
    {
      // An AssertTrafficException, identified through VersionSafeIs, is rethrown as is; anything
      // else becomes a DotMemoryUnitException wrapping the inner exception, or the wrapper itself
      // if it has none.
      return AssertTrafficException.VersionSafeIs(exception.InnerException) ? exception.InnerException : new DotMemoryUnitException(exception.InnerException ?? exception);
    }
  }
}
