/*
 * Factory for query objects. The public entry points hand the singleton property objects to a user
 * lambda and wrap the resulting Query. The internal helpers build snapshot, comparison and traffic
 * expressions, each tagged by its ExpressionType and using Operation.None.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit
{
  public static class QueryBuilder
  {
    public static ObjectSetQuery GetObjects(Func<ObjectProperty, Query> query)
    {
      return new ObjectSetQuery(query(ObjectProperty.Instance));
    }

    public static TrafficQuery TrafficQuery(Func<TrafficProperty, Query> query)
    {
      return new TrafficQuery(query(TrafficProperty.Instance));
    }

    internal static Query CreateSnapshotQuery(int id)
    {
      return new QueryExpression(id, Operation.None, ExpressionType.Snapshot);
    }

    internal static Query CreateComparisonQuery(SnapshotPair snapshotPair)
    {
      return new QueryExpression(snapshotPair, Operation.None, ExpressionType.Comparison);
    }

    internal static Traffic CreateTrafficQuery(int from, int to)
    {
      // from and to are snapshot ids, paired in that order as the argument of the traffic
      // expression.
      return new Traffic(new QueryExpression(new SnapshotPair(from, to), Operation.None, ExpressionType.Traffic));
    }

    [Obsolete("Need for <= 2.2 where DotMemoryUnitClient calls this method to create query based on AssertTrafficAttribute")]
    internal static Traffic CreateTrafficQuery(int from, int to, AssertTrafficAttribute attribute)
    {
      // Simply delegates, so the result matches AssertTrafficAttribute.CreateQuery exactly.
      return attribute.CreateQuery(from, to);
    }
  }
}
