/*
 * Immutable list of traffic filter expressions. Where returns a new query with one more expression
 * appended and leaves the original unchanged.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;
using JetBrains.dotMemoryUnit.Util;

namespace JetBrains.dotMemoryUnit
{
  public struct TrafficQuery
  {
    private readonly Query[] myExpressions;

    internal TrafficQuery(params Query[] expressions)
    {
      myExpressions = expressions;
    }

    public TrafficQuery Where(Func<TrafficProperty, Query> query)
    {
      if (query == null)
      {
        throw new ArgumentNullException("query");
      }

      // Expressions is null for a default-constructed struct, and Concat treats that as empty.
      return new TrafficQuery(Util.Array.Concat(Expressions, query(TrafficProperty.Instance)));
    }

    internal Query[] Expressions
    {
      get { return myExpressions; }
    }
  }
}
