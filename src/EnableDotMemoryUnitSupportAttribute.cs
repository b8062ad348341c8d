using System;

namespace JetBrains.dotMemoryUnit {
  /// <summary>
  /// Enables the dotMemory Unit support for all assembly.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public class EnableDotMemoryUnitSupportAttribute : Attribute {
  }
}
