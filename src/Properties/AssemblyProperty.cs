/*
 * Builds assembly filter expressions for queries. The == and != operators are overloaded to return
 * a Query instead of a bool, so a lambda comparing the property with an assembly yields a filter.
 * Is and IsNot match on full assembly names by delegating to Like and NotLike.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties
{
  public class AssemblyProperty
  {
    private AssemblyProperty()
    {
    }

    public static Query operator ==(AssemblyProperty property, Assembly assembly)
    {
      // The operators throw when the property operand is null, rather than building a query.
      if (ReferenceEquals(property, null))
      {
        throw new ArgumentNullException();
      }

      return property.Is(assembly);
    }

    public static Query operator !=(AssemblyProperty property, Assembly assembly)
    {
      if (ReferenceEquals(property, null))
      {
        throw new ArgumentNullException();
      }

      return property.IsNot(assembly);
    }

    public Query Is(params Assembly[] assemblies)
    {
      return Like(assemblies.Select(assembly => assembly.FullName).ToArray());
    }

    public Query IsNot(params Assembly[] assemblies)
    {
      return NotLike(assemblies.Select(assembly => assembly.FullName).ToArray());
    }

    public Query Like(params string[] assemblyPattern)
    {
      if (assemblyPattern.Length == 0)
      {
        throw new ArgumentException();
      }

      // Sorts the passed array in place, so the same set of patterns yields the same argument
      // order. Because of params, a caller's own array is the one reordered.
      Array.Sort(assemblyPattern);
      return new QueryExpression(assemblyPattern, Operation.Equal, ExpressionType.Assembly);
    }

    public Query NotLike(params string[] assemblyPattern)
    {
      if (assemblyPattern.Length == 0)
      {
        throw new ArgumentException();
      }

      Array.Sort(assemblyPattern);
      return new QueryExpression(assemblyPattern, Operation.NotEqual, ExpressionType.Assembly);
    }

    /// <summary>
    /// Single shared instance; the private constructor keeps any others from being created.
    /// </summary>
    public static readonly AssemblyProperty Instance = new AssemblyProperty();
  }
}
