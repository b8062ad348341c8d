/*
 * Array helpers that return a new array with one element or a whole array added at either end; the
 * input arrays are only read.
 */
using System;

namespace JetBrains.dotMemoryUnit.Util
{
    internal static class Array
  {
    /// <summary>
    /// A null head counts as empty: null plus x gives [x], and [a, b] plus x gives [a, b, x]. With
    /// one element as the argument, C# picks this overload over the params one.
    /// </summary>
    public static T[] Concat<T>(this T[] head, T tail)
    {
      var headLength = (head == null) ? 0 : head.Length;
      var result = new T[headLength + 1];
      if (head != null)
      {
        global::System.Array.Copy(head, result, headLength);
      }

      result[headLength] = tail;

      return result;
    }

    /// <summary>
    /// The tail must not be null; head goes to index 0, so a plus [b, c] gives [a, b, c].
    /// </summary>
    public static T[] Concat<T>(T head, T[] tail)
    {
      if (tail == null)
      {
        throw new ArgumentNullException("tail");
      }

      var result = new T[tail.Length + 1];
      result[0] = head;
      global::System.Array.Copy(tail, 0, result, 1, tail.Length);

      return result;
    }

    /// <summary>
    /// Unlike the single-element version, this rejects an empty tail. A null head still counts as
    /// empty, so [a] plus [b, c] gives [a, b, c].
    /// </summary>
    public static T[] Concat<T>(this T[] head, params T[] tail)
    {
      if (tail == null)
      {
        throw new ArgumentNullException("tail");
      }

      if (tail.Length == 0)
      {
        throw new ArgumentException("tail");
      }
      var headLength = (head == null) ? 0 : head.Length;
      var result = new T[headLength + tail.Length];
      if (head != null)
      {
        global::System.Array.Copy(head, result, headLength);
      }

      global::System.Array.Copy(tail, 0, result, headLength, tail.Length);

      return result;
    }
  }
}
