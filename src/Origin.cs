// ReSharper disable once CheckNamespace
namespace JetBrains.dotMemoryUnit
{
  public enum Origin
  {
    OldSnapshot,
    NewSnapshot
  }
}
