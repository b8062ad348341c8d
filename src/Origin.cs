/*
 * Two values telling the older snapshot from the newer one.
 */
namespace JetBrains.dotMemoryUnit
{
  public enum Origin
  {
    OldSnapshot,
    NewSnapshot
  }
}
