/*
 * Comparison between two snapshots. Each getter starts an ObjectSet from the comparison expression
 * plus a marker for new, dead or survived objects. If a filter is given, it is appended as one
 * further expression.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;
using JetBrains.dotMemoryUnit.Util;

namespace JetBrains.dotMemoryUnit
{
  public struct SnapshotDifference
  {
    private readonly Query myComparisonExpression;

    internal SnapshotDifference(Kernel.Snapshot snapshot1, Kernel.Snapshot snapshot2)
    {
      // The ids are stored in the order given; Memory.GetDifference passes the checkpoint's
      // snapshot first.
      myComparisonExpression = QueryBuilder.CreateComparisonQuery(new SnapshotPair(snapshot1.Id, snapshot2.Id));
    }

    public ObjectSet GetNewObjects(Func<ObjectProperty, Query> query = null)
    {
      var objectSet = new ObjectSet(myComparisonExpression, new QueryExpression(null, Operation.None, ExpressionType.NewMemory));
      if (query != null)
      {
        // Concat returns a new array with the filter at the end, so the comparison and marker
        // expressions stay ahead of it.
        return new ObjectSet(Util.Array.Concat(objectSet.Expressions, query(ObjectProperty.Instance)));
      }

      return objectSet;
    }

    public ObjectSet GetDeadObjects(Func<ObjectProperty, Query> query = null)
    {
      var objectSet = new ObjectSet(myComparisonExpression, new QueryExpression(null, Operation.None, ExpressionType.DeadMemory));
      if (query != null)
      {
        return new ObjectSet(Util.Array.Concat(objectSet.Expressions, query(ObjectProperty.Instance)));
      }

      return objectSet;
    }

    /// <summary>
    /// Lets a filter be passed without naming an origin, using Origin.NewSnapshot.
    /// </summary>
    public ObjectSet GetSurvivedObjects(Func<ObjectProperty, Query> query)
    {
      return GetSurvivedObjects(Origin.NewSnapshot, query);
    }

    public ObjectSet GetSurvivedObjects(Origin from = Origin.NewSnapshot, Func<ObjectProperty, Query> query = null)
    {
      // The chosen origin becomes the argument of the survived-memory expression.
      var objectSet = new ObjectSet(myComparisonExpression, new QueryExpression(from, Operation.None, ExpressionType.SurvivedMemory));
      if (query != null)
      {
        return new ObjectSet(Util.Array.Concat(objectSet.Expressions, query(ObjectProperty.Instance)));
      }

      return objectSet;
    }
  }
}
