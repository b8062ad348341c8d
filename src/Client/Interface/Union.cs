/*
 * Query set shown as "|" in debug text, built only through Create.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace JetBrains.dotMemoryUnit.Client.Interface
{
  [DataContract(Name = "Union")]
  public class Union : QuerySet<Union>
  {
    private Union(IEnumerable<Query> queries)
      : base(queries)
    {
    }

    protected override string DebugSign { get { return "|"; } }

    internal static Query Create(IList<Query> queries)
    {
      if (queries == null || queries.Count == 0)
        throw new ArgumentNullException("queries");
      // A single query is returned unwrapped, so the result is not always a Union; a null or empty
      // list throws ArgumentNullException.
      if (queries.Count == 1)
        return queries[0];
      return new Union(queries);
    }
  }
}
