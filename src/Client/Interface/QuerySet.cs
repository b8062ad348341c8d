/*
 * The base for composite queries, where T is the derived set type itself. The constructor flattens
 * any member that is a set of the same T into its parts, and ToString joins the members' texts
 * with the derived type's sign, caching the result after the first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit.Client.Interface {
  [DataContract(Name = "QuerySet")]
  public abstract class QuerySet<T> : Query where T : QuerySet<T> {
    [DataMember(Name = "Queries")]
    public readonly IEnumerable<Query> Queries;

    private string myStringPresentation;

    protected QuerySet(IEnumerable<Query> queries) {
      if (queries == null)
        throw new ArgumentNullException("queries");

      var resultQueries = new List<Query>();
      foreach (Query query in queries) {
        if (query == null) {
          throw new ArgumentNullException("queries", Resources.QuerySet_Exception);
        }
        // Only sets of the same T are flattened. For example, building from [A, Set(B, C)] yields
        // [A, B, C], while a set of another kind stays one member.
        var querySet = query as QuerySet<T>;
        if (querySet != null) {
          resultQueries.AddRange(querySet.Queries);
        }
        else {
          resultQueries.Add(query);
        }
      }

      // Nulls were rejected above, so an empty result means the input sequence was empty.
      if (resultQueries.Count == 0) {
        throw new ArgumentNullException("queries");
      }

      Queries = resultQueries;
    }

    protected abstract string DebugSign { get; }

    public override string ToString() {
      // The cached string is built once, so later changes to the sequence behind Queries would not
      // show.
      return myStringPresentation ?? (myStringPresentation = string.Join(DebugSign, Queries.Select(query => query.ToString()).ToArray()));
    }
  }
}
