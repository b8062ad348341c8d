/*
 * Method-level attribute that holds allocation limits (bytes and object count) plus an optional
 * filter on types, interfaces and namespaces for traffic checks. Each filter setter stores its
 * array and rebuilds one cached Query. That query is a single expression when one filter is set
 * and a Union when several are. The Namespaces, TypeNames and InterfaceNames getters read their
 * values back out of that cached query, not from the fields. CreateQuery starts a traffic query
 * over two snapshot ids and narrows it with the cached filter when there is one. Only the
 * DataMember fields are serialized, so after deserialization the raw filter arrays are null and
 * only the query remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;

namespace JetBrains.dotMemoryUnit
{
  [DataContract(Name = "AssertTrafficAttribute")]
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
  public class AssertTrafficAttribute : Attribute
  {
    /// <summary>
    /// Nullable so that "not set" stays distinct from zero; Valid and the sentinel getters below
    /// depend on that.
    /// </summary>
    [DataMember(Name = "AllocatedSizeInBytes")]
    private long? myAllocatedSizeInBytes;

    [DataMember(Name = "AllocatedObjectCount")]
    private int? myAllocatedObjectCount;

    [DataMember(Name = "TrafficQuery")]
    private Query myTrafficQuery;

    private string[] myNamespaces;
    private Type[] myTypes;
    private Type[] myInterfaces;

    /// <summary>
    /// True only when at least one limit is set and no set limit is negative; filters alone never
    /// make it valid. Example: count 0 with size unset gives true, while count -1 gives false.
    /// </summary>
    public bool Valid
    {
      get
      {
        if (myAllocatedObjectCount.HasValue || myAllocatedSizeInBytes.HasValue)
        {
          if (myAllocatedObjectCount.HasValue && myAllocatedObjectCount.Value < 0 ||
              myAllocatedSizeInBytes.HasValue && myAllocatedSizeInBytes.Value < 0)
          {
            return false;
          }

          return true;
        }

        return false;
      }
    }

    public long AllocatedSizeInBytes
    {
      // An unset limit reads as long.MinValue, because the property type cannot carry null.
      get { return myAllocatedSizeInBytes ?? long.MinValue; }
      set { myAllocatedSizeInBytes = value; }
    }

    public int AllocatedObjectsCount
    {
      get { return myAllocatedObjectCount ?? int.MinValue; }
      set { myAllocatedObjectCount = value; }
    }

    public Type[] Types
    {
      get { return myTypes; }
      set
      {
        // Filter setters reject null and empty arrays, so a stored filter array always has at
        // least one element.
        if (value == null)
        {
          throw new ArgumentNullException();
        }

        if (value.Length == 0)
        {
          throw new ArgumentException();
        }

        myTypes = value;
        // Rebuilds from all three arrays, so the cached query always reflects every filter set so
        // far, whatever order they were assigned in.
        myTrafficQuery = ReCreateQuery();
      }
    }

    public Type[] Interfaces
    {
      get { return myInterfaces; }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException();
        }

        if (value.Length == 0)
        {
          throw new ArgumentException();
        }

        myInterfaces = value;
        myTrafficQuery = ReCreateQuery();
      }
    }

    public string[] Namespaces
    {
      get 
      {
        // Returns null when the cached query holds no namespace expression.
        return GetQueryArguments(expressionType => expressionType == ExpressionType.Namespace);
      }

      set
      {
        if (value.Length == 0)
        {
          throw new ArgumentException(Resources.AssertTraffic_Attribute_EmptyNamespacesArray);
        }

        // One null or empty entry rejects the whole array, and the earlier state is kept.
        if (value.Any(string.IsNullOrEmpty))
        {
          throw new ArgumentException(Resources.AssertTraffic_Attribute_EmptyNamespaceString);
        }

        myNamespaces = value;
        myTrafficQuery = ReCreateQuery();
      }
    }

    public string[] TypeNames
    {
      get { return GetQueryArguments(expressionType => expressionType == ExpressionType.Type || expressionType == ExpressionType.OpenGenericType);}
    }

    public string[] InterfaceNames
    {
      get { return GetQueryArguments(expressionType => expressionType == ExpressionType.Interface || expressionType == ExpressionType.OpenGenericInterface); }
    }

    /// <summary>
    /// Looks in the cached query, either a Union or a single QueryExpression, for the first
    /// expression whose kind satisfies the predicate. It returns that expression's Argument only if
    /// the Argument is a string array, and null otherwise.
    /// </summary>
    private string[] GetQueryArguments(Predicate<ExpressionType> predicate)
    {
      if (myTrafficQuery == null)
      {
        return null;
      }

      // A query that is not a Union is cast directly to QueryExpression.
      var union = myTrafficQuery as Union;
      var queryExpression = union != null 
        ? union.Queries.Cast<QueryExpression>().FirstOrDefault(expression => predicate(expression.ExpressionType))
        : (predicate(((QueryExpression)myTrafficQuery).ExpressionType) ? ((QueryExpression)myTrafficQuery) : null);

      if (queryExpression != null)
      {
        return queryExpression.Argument as string[];
      }

      return null;
    }

    /// <summary>
    /// Adds one query per non-null filter, always in the order types, interfaces, namespaces. No
    /// filters gives null, one gives that query itself, and two or three give a Union.
    /// </summary>
    private Query ReCreateQuery()
    {
      var query = new List<Query>();
      if (myTypes != null)
      {
        query.Add(TrafficProperty.Instance.Type.Is(myTypes));
      }

      if (myInterfaces != null)
      {
        query.Add(TrafficProperty.Instance.Interface.Is(myInterfaces));
      }

      if (myNamespaces != null)
      {
        query.Add(TrafficProperty.Instance.Namespace.Like(myNamespaces));
      }

      if (query.Count == 0)
      {
        return null;
      }

      if (query.Count == 1)
      {
        return query[0];
      }

      return Union.Create(query);
    }

    /// <summary>
    /// from and to are snapshot ids. The cached filter is applied through Where only when some
    /// filter was set.
    /// </summary>
    public Traffic CreateQuery(int from, int to)
    {
      Traffic query = QueryBuilder.CreateTrafficQuery(from, to);
      if (myTrafficQuery != null)
      {
        return query.Where(_ => myTrafficQuery);
      }

      return query;
    }
  }
}
