/*
 * Singleton grouping the type, interface, namespace and assembly property singletons for traffic
 * queries; unlike ObjectProperty it has no Generation member or extra queries.
 */
using System.Reflection;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties
{
  public class TrafficProperty
  {
    public static readonly TrafficProperty Instance = new TrafficProperty();

    public readonly TypeProperty Type = TypeProperty.Instance;
    public readonly InterfaceProperty Interface = InterfaceProperty.Instance;
    public readonly NamespaceProperty Namespace = NamespaceProperty.Instance;
    public readonly AssemblyProperty Assembly = AssemblyProperty.Instance;
    
    TrafficProperty()
    {
    }
  }
}
