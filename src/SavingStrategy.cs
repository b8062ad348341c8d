/*
 * Four saving options; NotSet is zero, so it is the type's default value.
 */
namespace JetBrains.dotMemoryUnit
{
  public enum SavingStrategy
  {
    NotSet,
    OnCheckFail,
    OnAnyFail,
    Never
  }
}
