/*
 * Sends library output through a replaceable line writer, Console.WriteLine by default; WriteLine
 * starts a new prefixed line, while AppendLine writes the text as given.
 */
using System;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit
{
  public static class DotMemoryUnitTestOutput
  {

    internal static readonly string SetOutputMethodName = typeof(DotMemoryUnitTestOutput).FullName + "." +
      typeof(DotMemoryUnitTestOutput).GetMethod("SetOutputMethod").Name;

    private static Action<string> ourWriteLine = Console.WriteLine;

    internal static void AppendLine(string message)
    {
      ourWriteLine(message);
    }

    internal static void WriteLine(string message)
    {
      ourWriteLine(Environment.NewLine + Resources.TestOutput_Prefix + message);
    }

    internal static bool IsOverrided { get; private set; }

    public static void SetOutputMethod(Action<string> writeLine)
    {
      // Passing null restores Console.WriteLine and clears IsOverrided.
      IsOverrided = writeLine != null;
      ourWriteLine = writeLine ?? Console.WriteLine;
    }
  }
}
