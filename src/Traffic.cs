/*
 * Filtered allocation-traffic query: Where appends query expressions to a new value. The first
 * read of AllocatedMemory, CollectedMemory or ToString sends the whole expression list to
 * DotMemoryUnitProxy.EvaluateTraffic, which throws when no client exists.
 */
using System;
using System.Linq;
using JetBrains.dotMemoryUnit.Client;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;
using JetBrains.dotMemoryUnit.Util;

namespace JetBrains.dotMemoryUnit
{
  public struct Traffic
  {
    private readonly Query[] myExpressions;
    private TrafficInfo? myResult;

    internal Traffic(params Query[] expressions)
    {
      myExpressions = expressions;
      myResult = null;
    }

    /// <summary>
    /// Each Where returns a new value whose result is not yet evaluated.
    /// </summary>
    public Traffic Where(Func<TrafficProperty, Query> query)
    {
      return new Traffic(Util.Array.Concat(Expressions, query(TrafficProperty.Instance)));
    }

    public Traffic Where(TrafficQuery predicate)
    {
      return new Traffic(Util.Array.Concat(Expressions, predicate.Expressions));
    }

    public MemoryInfo AllocatedMemory { get { return Result.Allocated; } }

    public MemoryInfo CollectedMemory { get { return Result.Collected; } }

    internal Query[] Expressions { get { return myExpressions; } }

    private TrafficInfo Result
    {
      get
      {
        // Evaluated on first access and cached in this struct value; a copy taken before
        // evaluation evaluates again by itself.
        return myResult ?? (myResult = DotMemoryUnitProxy.EvaluateTraffic(myExpressions)).Value;
      }
    }

    public override string ToString()
    {
      return Result.ToString();
    }
  }
}
