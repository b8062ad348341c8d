using System;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;
using JetBrains.dotMemoryUnit.Util;

namespace JetBrains.dotMemoryUnit {
  /// <summary>Represents a set of objects.</summary>
  [Serializable]
  public class ObjectSet : ObjectSetBase {
    #region Properties

    /// <summary>
    /// Transforms the object set into the exclusively retained objects set.
    /// </summary>
    /// <returns>The exclusively retained objects set.</returns>
    public ObjectSet GetExclusivelyRetainedObjects() {
      // Builds a new set whose chain ends with the retained-objects step. The new set is evaluated
      // on its own, the first time its results are read.
      return new ObjectSet(Expressions.Concat(new QueryExpression(
                                                null, Operation.None, ExpressionType.RetainedObjectSet)));
    }

    #endregion

    #region ctor

    internal ObjectSet(params Query[] expressions)
      : base(expressions) {
    }

    #endregion
  }
}
