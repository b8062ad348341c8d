/*
 * Marker attribute for an assembly; it has no members, so any effect comes from code that looks
 * for it.
 */
using System;

namespace JetBrains.dotMemoryUnit
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = true)]
    public class SuppressXUnitOutputExceptionAttribute : Attribute
  {
  }
}
