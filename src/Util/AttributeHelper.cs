/*
 * Reads attributes by full type name and converts them into this assembly's types. It also
 * resolves a method's configuration attribute by checking the method first, then its reflected
 * type, then that type's assembly. Each lookup, including a missing attribute stored as null, is
 * cached in one dictionary keyed by the assembly, type or method object. An invalid attribute
 * throws before it is cached, so every later lookup throws again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using JetBrains.dotMemoryUnit.Client;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit.Util {
  internal static class AttributeHelper {
    private static readonly Dictionary<object, DotMemoryUnitAttribute> DotMemoryUnitAttributesCache =
      new Dictionary<object, DotMemoryUnitAttribute>();

    public static IEnumerable<T> GetCustomAttributes<T>(this ICustomAttributeProvider attributeProvider) {
      // Matching by full name and round-tripping through Serializer.Cast lets an attribute
      // compiled against another version of the assembly come back as this assembly's T.
      return attributeProvider.GetCustomAttributes(true)
                              .Where(attribute => attribute.GetType().FullName == typeof(T).FullName)
                              .Select(Serializer.Cast<T>);
    }

    public static TR GetValue<TR>(MethodBase method, Func<DotMemoryUnitAttribute, TR> getValue,
                                  Predicate<TR> predicate) {
      return GetValue(GetAttributesChain(method), getValue, predicate);
    }

    public static TR GetValue<TR>(IEnumerable<DotMemoryUnitAttribute> attributes, Func<DotMemoryUnitAttribute, TR> getValue,
                                  Predicate<TR> predicate) {
      // The first non-null attribute whose value passes the predicate wins. For example, if the
      // method's value fails and the class's value passes, the class value is returned. If none
      // pass, default(TR) is returned.
      foreach (var attribute in attributes) {
        if (attribute == null) continue;

        var v = getValue(attribute);
        if (predicate(v))
          return v;
      }
      return default(TR);
    }

    // the cache is shared by the checks of tests that run in parallel without dotMemory Unit
    [MethodImpl(MethodImplOptions.Synchronized)]
    private static DotMemoryUnitAttribute[] GetAttributesChain(MethodBase method) {
      var reflectedType = method.ReflectedType;
      DotMemoryUnitAttribute assemblyLevelAttribute = null;
      DotMemoryUnitAttribute classLevelAttribute = null;

      // A method with no reflected type gets only a method-level lookup, and the class and
      // assembly slots stay null.
      if (reflectedType != null) {
        var assembly = reflectedType.Assembly;
        if (!DotMemoryUnitAttributesCache.TryGetValue(assembly, out assemblyLevelAttribute)) {
          assemblyLevelAttribute = assembly.GetCustomAttributes<DotMemoryUnitAttribute>().FirstOrDefault();
          if (assemblyLevelAttribute != null && !assemblyLevelAttribute.Valid)
            throw new DotMemoryUnitException(
              String.Format(Resources.DotMemoryUnitAttribute_Invalid_Template, assembly));
          // A null is stored too, so an assembly without the attribute is not scanned again.
          DotMemoryUnitAttributesCache.Add(assembly, assemblyLevelAttribute);
        }

        if (!DotMemoryUnitAttributesCache.TryGetValue(reflectedType, out classLevelAttribute)) {
          classLevelAttribute = reflectedType.GetCustomAttributes<DotMemoryUnitAttribute>().FirstOrDefault();
          if (classLevelAttribute != null && !classLevelAttribute.Valid)
            throw new DotMemoryUnitException(
              String.Format(Resources.DotMemoryUnitAttribute_Invalid_Template, reflectedType));
          DotMemoryUnitAttributesCache.Add(reflectedType, classLevelAttribute);
        }
      }

      DotMemoryUnitAttribute methodLevelAttribute;
      if (!DotMemoryUnitAttributesCache.TryGetValue(method, out methodLevelAttribute)) {
        methodLevelAttribute = method.GetCustomAttributes<DotMemoryUnitAttribute>().FirstOrDefault();
        if (methodLevelAttribute != null && !methodLevelAttribute.Valid)
          throw new DotMemoryUnitException(
            String.Format(Resources.DotMemoryUnitAttribute_Invalid_Template, method));
        DotMemoryUnitAttributesCache.Add(method, methodLevelAttribute);
      }

      // The order is method, class, assembly, which makes the narrowest scope win in GetValue.
      return new[] { methodLevelAttribute, classLevelAttribute, assemblyLevelAttribute };
    }
  }
}
