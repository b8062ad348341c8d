using System;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit {
  /// <summary>
  /// Everything about dotMemory Unit.
  /// </summary>
  public static class DotMemoryUnitConstants {
    /// <summary>
    /// This version is incremented with each dotMemory Unit breaking change.
    /// </summary>
    public static readonly Version Version = new Version(3, 0);

    /// <summary>The technical name of the product.</summary>
    public const string ProductTechnicalName = "dotMemoryUnit";

    /// <summary>The presentable name of the product.</summary>
    public const string ProductPresentableName = "dotMemory Unit";

    /// <summary>
    /// Creates the help link to the dotMemory Unit page of particular version.
    /// </summary>
    /// <param name="page">The name of the page (see download archive names.</param>
    /// <returns>The url to the web page.</returns>
    public static string CreateHelpLink(string page) {
      // A null page is rejected up front instead of being formatted as an empty segment.
      if (page == null) throw new ArgumentNullException("page");
      // ToString(2) keeps only major.minor, giving "3.0", so the link targets the help for this
      // breaking-change version.
      return String.Format(Resources.HelpLink_Template, Version.ToString(2), page);
    }
  }
}
