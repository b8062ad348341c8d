/*
 * An immutable chain of query expressions. Each GetObjects call applies the lambda to the shared
 * ObjectProperty instance and returns a new value with that query appended, leaving this one
 * unchanged.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;
using JetBrains.dotMemoryUnit.Util;

namespace JetBrains.dotMemoryUnit {
#pragma warning disable 1591 // disable xml documentation

  public struct ObjectSetQuery {
    private readonly Query[] myExpressions;

    internal ObjectSetQuery(params Query[] expressions) {
      myExpressions = expressions;
    }

    public ObjectSetQuery GetObjects(Func<ObjectProperty, Query> query) {
      return new ObjectSetQuery(Expressions.Concat(query(ObjectProperty.Instance)));
    }

    internal Query[] Expressions {
      get { return myExpressions; }
    }
  }
#pragma warning restore 1591
}
