/*
 * Singleton that turns namespace wildcard strings into Namespace queries, Equal for Like and
 * NotEqual for NotLike, with the string array as the argument.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties
{
  public class NamespaceProperty
  {
    public static readonly NamespaceProperty Instance = new NamespaceProperty();

    NamespaceProperty()
    {
    }
    
    public Query Like(params string[] namespaceWildcard)
    {
      // A null or empty list throws ArgumentNullException.
      if(namespaceWildcard == null || namespaceWildcard.Length == 0)
        throw new ArgumentNullException();
      return new QueryExpression(namespaceWildcard, Operation.Equal, ExpressionType.Namespace);
    }

    public Query NotLike(params string[] namespaceWildcard)
    {
      if(namespaceWildcard == null || namespaceWildcard.Length == 0)
        throw new ArgumentNullException();
      return new QueryExpression(namespaceWildcard, Operation.NotEqual, ExpressionType.Namespace);
    }
  }
}
