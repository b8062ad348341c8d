/*
 * Kinds of query expression that a QueryExpression carries; each property builder picks one, such
 * as Generation, Namespace or Type.
 */
namespace JetBrains.dotMemoryUnit.Client.Interface
{
  public enum ExpressionType
  {
    Snapshot,
    EventHandlerAutoInspection, 
    Comparison, 
    NewMemory, 
    DeadMemory,
    SurvivedMemory,
    Traffic,
    Assembly, 
    Type, 
    TypeLike, 
    OpenGenericType,
    Interface,
    OpenGenericInterface,
    InterfaceLike,
    Namespace,
    Generation,
    RetainedObjectSet,
    Dominated
  }
}
