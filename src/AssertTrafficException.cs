/*
 * An exception type whose static check matches an instance by full type name, not type identity,
 * so a same-named type from another loaded assembly also passes; null gives false.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class AssertTrafficException : Exception {
  protected AssertTrafficException(SerializationInfo info, StreamingContext context)
    : base(info, context) { }

  public AssertTrafficException(String message) : base(message) { }

  internal static bool VersionSafeIs(object instance) {
    return instance != null && instance.GetType().FullName == typeof(AssertTrafficException).FullName;
  }
}
