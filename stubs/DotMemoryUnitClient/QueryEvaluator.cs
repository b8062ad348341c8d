// Stand-in for the dotMemory profiler: answers the framework's queries (a Query[] read left to right)
// over the snapshots that HeapSnapshot takes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit.Client {
  internal class Selection {
    public readonly HeapSnapshot Graph;
    public readonly List<ObjectRecord> Objects;

    public Selection(HeapSnapshot graph, IEnumerable<ObjectRecord> objects) {
      Graph = graph;
      Objects = objects.ToList();
    }

    public MemoryInfo Info {
      get { return new MemoryInfo(Objects.Sum(record => record.Size), Objects.Count); }
    }
  }

  internal static class QueryEvaluator {
    private static readonly XNamespace ourSerialization = "http://schemas.microsoft.com/2003/10/Serialization/";
    private static readonly XNamespace ourSchemaInstance = "http://www.w3.org/2001/XMLSchema-instance";
    private const string ContractNamespace = "http://schemas.datacontract.org/2004/07/";
    private const string ArrayPrefix = "ArrayOf";
    private static readonly Dictionary<string, Type> ourSchemaTypes = new Dictionary<string, Type> {
      { "string", typeof(string) }, { "int", typeof(int) }, { "long", typeof(long) }, { "boolean", typeof(bool) }
    };

    private static readonly Func<Type, string> ourGetTypeName = (Func<Type, string>)Delegate.CreateDelegate(
      typeof(Func<Type, string>), typeof(TypePropertyBase).GetMethod("GetTypeName", BindingFlags.NonPublic | BindingFlags.Static));
    private static readonly Dictionary<Type, string> ourTypeNames = new Dictionary<Type, string>();

    // Mono's NetDataContractSerializer writes a member declared as object (QueryExpression's Argument)
    // with xsi:type alone, and its own reader then refuses that element ("cannot have child contents to be
    // deserialized as an object"): give each such element the z:Type and z:Assembly that the reader expects.
    public static Query[] ReadQueries(byte[] data) {
      var document = XDocument.Load(new MemoryStream(data));
      var untyped = document.Descendants()
                            .Where(element => element.Attribute(ourSchemaInstance + "type") != null &&
                                              element.Attribute(ourSerialization + "Type") == null);
      foreach (var element in untyped.ToList()) {
        var name = (string)element.Attribute(ourSchemaInstance + "type");
        var colon = name.IndexOf(':');
        var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(name.Substring(0, colon));
        var local = name.Substring(colon + 1);
        var isArray = local.StartsWith(ArrayPrefix);
        if (isArray) local = local.Substring(ArrayPrefix.Length);
        var type = ns.NamespaceName.StartsWith(ContractNamespace)
          ? AppDomain.CurrentDomain.GetAssemblies()
                     .Select(assembly => assembly.GetType(ns.NamespaceName.Substring(ContractNamespace.Length) + "." + local))
                     .First(found => found != null)
          : ourSchemaTypes[local];
        if (isArray) type = type.MakeArrayType();
        element.SetAttributeValue(ourSerialization + "Type", type.FullName);
        element.SetAttributeValue(ourSerialization + "Assembly", type.Assembly.FullName);
      }
      var stream = new MemoryStream();
      document.Save(stream, SaveOptions.DisableFormatting);
      return Serializer.Deserialize<Query[]>(stream.ToArray());
    }

    public static List<Selection> Evaluate(IList<HeapSnapshot> snapshots, IEnumerable<Query> queries) {
      var selections = new List<Selection>();
      var pair = new SnapshotPair();
      foreach (var query in queries) {
        var expression = query as QueryExpression;
        var expressionType = expression == null ? (ExpressionType?)null : expression.ExpressionType;
        switch (expressionType) {
          case ExpressionType.Snapshot:
            var snapshot = snapshots[(int)expression.Argument];
            selections = new List<Selection> { new Selection(snapshot, snapshot.Objects.Values) };
            break;
          case ExpressionType.Comparison:
            pair = (SnapshotPair)expression.Argument;
            break;
          case ExpressionType.NewMemory:
            selections = new List<Selection> { Difference(snapshots[pair.Snapshot2Id], snapshots[pair.Snapshot1Id]) };
            break;
          case ExpressionType.DeadMemory:
            selections = new List<Selection> { Difference(snapshots[pair.Snapshot1Id], snapshots[pair.Snapshot2Id]) };
            break;
          case ExpressionType.SurvivedMemory:
            var old = (Origin)expression.Argument == Origin.OldSnapshot;
            var origin = snapshots[old ? pair.Snapshot1Id : pair.Snapshot2Id];
            var other = snapshots[old ? pair.Snapshot2Id : pair.Snapshot1Id];
            selections = new List<Selection> { new Selection(origin, origin.Objects.Values.Where(record => other.Objects.ContainsKey(record.Id))) };
            break;
          case ExpressionType.Traffic:
            pair = (SnapshotPair)expression.Argument;
            selections = new List<Selection> {
              Difference(snapshots[pair.Snapshot2Id], snapshots[pair.Snapshot1Id]),
              Difference(snapshots[pair.Snapshot1Id], snapshots[pair.Snapshot2Id])
            };
            break;
          case ExpressionType.RetainedObjectSet:
            selections = selections.Select(Retained).ToList();
            break;
          default:
            selections = selections.Select(selection => new Selection(
              selection.Graph, selection.Objects.Where(record => Matches(query, record, selection.Graph)))).ToList();
            break;
        }
      }
      return selections;
    }

    private static Selection Difference(HeapSnapshot snapshot, HeapSnapshot without) {
      return new Selection(snapshot, snapshot.Objects.Values.Where(record => !without.Objects.ContainsKey(record.Id)));
    }

    // The set, and every object that it alone keeps alive.
    private static Selection Retained(Selection selection) {
      var retained = new HashSet<long>(selection.Objects.Select(record => record.Id));
      var changed = true;
      while (changed) {
        changed = false;
        foreach (var record in selection.Graph.Objects.Values) {
          // An object joins only once every referrer is already in the set, so a cycle reachable
          // only through the set is never added, whereas dotMemory counts as retained everything
          // the set dominates, cycles included.
          if (!retained.Contains(record.Id) && !record.HeldByStatic && record.Referrers.All(retained.Contains)) {
            retained.Add(record.Id);
            changed = true;
          }
        }
      }
      return new Selection(selection.Graph, selection.Graph.Objects.Values.Where(record => retained.Contains(record.Id)));
    }

    private static bool Matches(Query query, ObjectRecord record, HeapSnapshot graph) {
      var union = query as Union;
      if (union != null) return union.Queries.Any(part => Matches(part, record, graph));
      var intersection = query as Intersection;
      if (intersection != null) return intersection.Queries.All(part => Matches(part, record, graph));

      var expression = (QueryExpression)query;
      var matches = Test(expression, record, graph);
      return expression.Operation == Operation.NotEqual ? !matches : matches;
    }

    private static bool Test(QueryExpression expression, ObjectRecord record, HeapSnapshot graph) {
      var type = record.Type;
      switch (expression.ExpressionType) {
        case ExpressionType.Type:
          return Names(expression).Contains(TypeName(type));
        case ExpressionType.OpenGenericType:
          return type.IsGenericType && Names(expression).Contains(TypeName(type.GetGenericTypeDefinition()));
        case ExpressionType.TypeLike:
          return IsLike(expression, TypeName(type).Replace(" ", string.Empty));
        case ExpressionType.Interface:
          return type.GetInterfaces().Any(face => Names(expression).Contains(TypeName(face)));
        case ExpressionType.OpenGenericInterface:
          return type.GetInterfaces().Any(face => face.IsGenericType && Names(expression).Contains(TypeName(face.GetGenericTypeDefinition())));
        case ExpressionType.InterfaceLike:
          return type.GetInterfaces().Any(face => IsLike(expression, TypeName(face).Replace(" ", string.Empty)));
        case ExpressionType.Namespace:
          return IsLike(expression, type.Namespace ?? string.Empty);
        case ExpressionType.Assembly:
          return IsLike(expression, type.Assembly.FullName);
        case ExpressionType.Generation:
          return ((Generation[])expression.Argument).Contains(record.Generation);
        case ExpressionType.EventHandlerAutoInspection:
          // kept alive only as the target of event handlers
          return !record.HeldByStatic && record.Referrers.Count > 0 &&
                 record.Referrers.All(id => typeof(Delegate).IsAssignableFrom(graph.Objects[id].Type));
        case ExpressionType.Dominated:
          return !record.HeldByStatic && record.Referrers.Count == 1;
        default:
          throw new NotSupportedException(expression.ToString());
      }
    }

    private static string[] Names(QueryExpression expression) {
      return (string[])expression.Argument;
    }

    private static string TypeName(Type type) {
      string name;
      if (!ourTypeNames.TryGetValue(type, out name))
        ourTypeNames[type] = name = ourGetTypeName(type);
      return name;
    }

    private static bool IsLike(QueryExpression expression, string value) {
      return Names(expression).Any(pattern => Regex.IsMatch(
        value, "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$"));
    }
  }
}
