/*
 * Entry point for object-set queries: it exposes the shared type, interface, namespace, assembly
 * and generation property singletons, and builds two argument-less queries.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties
{
  public sealed class ObjectProperty
  {
    public static readonly ObjectProperty Instance = new ObjectProperty();

    public readonly TypeProperty Type = TypeProperty.Instance;
    public readonly InterfaceProperty Interface = InterfaceProperty.Instance;
    public readonly NamespaceProperty Namespace = NamespaceProperty.Instance;
    public readonly AssemblyProperty Assembly = AssemblyProperty.Instance;
    public readonly GenerationProperty Generation = GenerationProperty.Instance;
    
    ObjectProperty()
    {
    }
    
    /// <summary>
    /// A null argument means the query is just a kind and an operation, printed as
    /// "EventHandlerAutoInspection Equal null".
    /// </summary>
    public Query LeakedOnEventHandler()
    {
      return new QueryExpression(null, Operation.Equal, ExpressionType.EventHandlerAutoInspection);
    }

    public Query IsNotDominated()
    {
      return new QueryExpression(null, Operation.NotEqual, ExpressionType.Dominated);
    }
  }
}
