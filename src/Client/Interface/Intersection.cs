/*
 * Query set shown as "&" in debug text; only this assembly can build one, through the internal
 * constructor.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace JetBrains.dotMemoryUnit.Client.Interface
{
  [DataContract(Name = "Intersection")]
  public class Intersection : QuerySet<Intersection>
  {
    internal Intersection(IEnumerable<Query> queries)
      : base(queries)
    {
    }
    
    protected override string DebugSign { get { return "&"; } }
  }
}
