/*
 * Extracts a member name from a lambda; for example, _ => _.FailIfRunWithoutSupport yields
 * "FailIfRunWithoutSupport", and any other body shape throws ArgumentException.
 */
using System;
using System.Linq.Expressions;

namespace JetBrains.dotMemoryUnit.Util
{
  public static class nameof<T>
  {
    public static string Property<TV>(Expression<Func<T, TV>> property)
    {
      var member = property.Body as MemberExpression;
      if (member == null)
        throw new ArgumentException("'expression' should be a member expression");
      return member.Member.Name;
    }
  }
}
