/*
 * Special-folder placeholders, each "<" followed by a name and ">", such as "<User>".
 */
namespace JetBrains.dotMemoryUnit
{
  public static class SpecialDirectory
  {
    internal const string SpecialFolderSign = "<";

    public const string User = SpecialFolderSign + "User>";
    public const string LocalAppData = SpecialFolderSign + "LocalAppData>";
    public const string CommonAppData = SpecialFolderSign + "CommonAppData>";
  }
}
