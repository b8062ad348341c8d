using System.Runtime.Serialization;

namespace JetBrains.dotMemoryUnit.Client.Interface {
  /// <summary>
  /// Describes base query instance.
  /// </summary>
  [DataContract(Name = "Query")]
  public abstract class Query {
    /// <summary>
    /// Binary and.
    /// </summary>
    /// <param name="left">The left argument.</param>
    /// <param name="right">The right argument.</param>
    /// <returns>Query that reflects conjunction of left and right.</returns>
    public static Query operator &(Query left, Query right) {
      // Unlike '|', null operands are not filtered out here.
      return new Intersection(new[] {
                                      left, right
                                    });
    }

    /// <summary>
    /// Binary or.
    /// </summary>
    /// <param name="left">The left argument.</param>
    /// <param name="right">The right argument.</param>
    /// <returns>Query that reflects disjunction of left and right.</returns>
    public static Query operator |(Query left, Query right) {
      // Null is the identity for '|', so starting from null and or-ing in x yields x itself.
      if (left == null) return right;
      if (right == null) return left;
      return Union.Create(new[] {
                                  left, right
                                });
    }
  }
}
