/*
 * Comparison a QueryExpression applies; builders emit Equal or NotEqual.
 */
namespace JetBrains.dotMemoryUnit.Client.Interface
{
  public enum Operation
  {
    None,
    Equal,
    NotEqual
  }
}
