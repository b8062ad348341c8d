/*
 * Holds an array of query expressions and evaluates it through the proxy only when a result is
 * first read. GetObjects never changes this set: it returns a new ObjectSet whose array is this
 * set's expressions followed by the extra ones, so filters can be chained.
 */
using System;
using JetBrains.dotMemoryUnit.Client;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;
using JetBrains.dotMemoryUnit.Util;

namespace JetBrains.dotMemoryUnit {
#pragma warning disable 1591 // disable xml documentation
  [Serializable]
  public abstract class ObjectSetBase {
    #region Properties

    public ObjectSet GetObjects(Func<ObjectProperty, Query> query) {
      // The builder turns the lambda into an ObjectSetQuery, which the next overload then appends.
      return GetObjects(QueryBuilder.GetObjects(query));
    }

    public ObjectSet GetObjects(ObjectSetQuery objectSetQuery) {
      return new ObjectSet(myExpressions.Concat(objectSetQuery.Expressions));
    }

    public int ObjectsCount {
      get { return Result.ObjectsCount; }
    }

    public Int64 SizeInBytes {
      get { return Result.SizeInBytes; }
    }

    internal Query[] Expressions {
      get { return myExpressions; }
    }

    private MemoryInfo Result {
      get {
        // The nullable field marks whether evaluation has run, so ObjectsCount, SizeInBytes and
        // ToString share one proxy call per set.
        if (myResult == null) {
          myResult = DotMemoryUnitProxy.EvaluateObjectSet(myExpressions);
        }
        return myResult.Value;
      }
    }

    #endregion

    #region ctors

    internal ObjectSetBase(params Query[] expressions) {
      myExpressions = expressions;
    }

    #endregion

    #region Implementation

    private readonly Query[] myExpressions;
    private MemoryInfo? myResult;

    #endregion

    #region Overrides of Object

    public override string ToString() {
      return Result.ToString();
    }

    #endregion
  }
#pragma warning restore 1591
}
