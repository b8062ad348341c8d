/*
 * Builds generation-filter queries. The Generation enum names heap areas, and the
 * GenerationProperty singleton turns one or more of them into a Generation QueryExpression, using
 * Equal for Is and NotEqual for IsNot. The overloaded == and != operators build these queries too.
 */
using System;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties
{
  public enum Generation : int
  {
    Gen1,
    Gen2,
    LOH
  }

  public class GenerationProperty
  {
    public static readonly GenerationProperty Instance = new GenerationProperty();

    GenerationProperty()
    {
    }

    /// <summary>
    /// Returns a query rather than a bool, so Generation == Generation.LOH means Is(LOH); a null
    /// property throws ArgumentNullException.
    /// </summary>
    public static Query operator ==(GenerationProperty self, Generation generation)
    {
      if(ReferenceEquals(self, null))
        throw new ArgumentNullException();
      return self.Is(generation);
    }

    public static Query operator !=(GenerationProperty self, Generation generation)
    {
      if(ReferenceEquals(self, null))
        throw new ArgumentNullException();
      return self.IsNot(generation);
    }

    public Query Is(params Generation[] generations)
    {
      // A null or empty list throws ArgumentNullException; the array itself becomes the query
      // argument.
      if(generations == null || generations.Length == 0)
        throw new ArgumentNullException();
      return new QueryExpression(generations, Operation.Equal, ExpressionType.Generation);
    }

    public Query IsNot(params Generation[] generations)
    {
      if(generations == null || generations.Length == 0)
        throw new ArgumentNullException();
      return new QueryExpression(generations, Operation.NotEqual, ExpressionType.Generation);
    }
  }
}
