/*
 * Builds type-filter queries from types or from wildcard strings, and renders types as names in C#
 * style. Is and IsNot let the derived class validate the types, then split them into open generic
 * definitions and all other types. Each group becomes one expression holding its sorted names, and
 * the groups are joined with Union.Create. Like and NotLike build a single expression from the
 * wildcards. The derived class supplies the instance, the validation and the expression kind for
 * each case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties {
#pragma warning disable 1591 // disable xml documentation

  public abstract class TypePropertyBase {
    #region Abstract

    protected abstract TypePropertyBase PropertyInstance { get; }

    protected abstract void AssertArguments(Type[] types);
    protected abstract ExpressionType OpenGenericExpressionType { get; }
    protected abstract ExpressionType LikeExpressionType { get; }
    protected abstract ExpressionType ExpressionType { get; }

    #endregion

    #region Properties

    public Query Is<T>() {
      return PropertyInstance.Is(typeof(T));
    }

    public Query IsNot<T>() {
      return PropertyInstance.IsNot(typeof(T));
    }

    public Query Is(params Type[] typeList) {
      return CreateQuery(Operation.Equal, typeList);
    }

    public Query IsNot(params Type[] typeList) {
      return CreateQuery(Operation.NotEqual, typeList);
    }

    public Query Like(params string[] typeWildcard) {
      return CreateLikeQuery(Operation.Equal, typeWildcard);
    }

    public Query NotLike(params string[] typeWildcard) {
      return CreateLikeQuery(Operation.NotEqual, typeWildcard);
    }

    private Query CreateLikeQuery(Operation operation, params string[] typeWildcard) {
      if (typeWildcard.Length == 0 || typeWildcard.Any(string.IsNullOrEmpty))
        throw new ArgumentException("Specify type");

      // Spaces are stripped from the caller's array in place, so "List< int >" and "List<int>"
      // give the same pattern.
      for (int i = 0; i < typeWildcard.Length; ++i)
        typeWildcard[i] = typeWildcard[i].Replace(" ", string.Empty);

      // Sorting makes argument order irrelevant: Like("B*", "A*") and Like("A*", "B*") produce the
      // same array.
      Array.Sort(typeWildcard);

      return new QueryExpression(typeWildcard, operation, LikeExpressionType);
    }

    #endregion

    #region Implementation

    private const string GenericDetailsSeparator = "`";
    private const string GenericOpenBrace = "<";
    private const string GenericCloseBrace = ">";
    private const string GenericArgumentDelimeter = ", ";

    public const string ArrayOpenBrace = "[";
    public const string ArrayCloseBrace = "]";
    public const string ArrayRankDelimiter = ",";

    private Query CreateQuery(Operation operation, Type[] typeList) {
      if (typeList == null) throw new ArgumentNullException("typeList");

      AssertArguments(typeList);

      // GroupBy yields at most two groups. For example, typeof(List<>) and typeof(string) become
      // two expressions: one of the open-generic kind and one of the plain kind.
      var query =
        typeList
          .GroupBy(type => type.IsGenericTypeDefinition)
          .Select(
            @group =>
            new QueryExpression(TypesToNames(@group), operation, @group.Key ? OpenGenericExpressionType : ExpressionType))
          .Cast<Query>()
          .ToArray();

      return Union.Create(query);
    }

    private static string[] TypesToNames(IEnumerable<Type> types) {
      var names = types.Select(GetTypeName).ToArray();
      Array.Sort(names);
      return names;
    }

    internal static string GetTypeName(Type type) {
      // An open definition keeps its raw full name, including the backtick arity, for example
      // System.Collections.Generic.List`1.
      if (type.IsGenericTypeDefinition) {
        return GetDefaultTypeName(type);
      }

      // An array is never a generic type, so arrays of generics still take the array path, and
      // their element type comes back here.
      if (!type.IsGenericType) {
        if (type.IsArray) {
          return GetArrayTypeName(type);
        }
        return GetDefaultTypeName(type);
      }

      return GetGenericTypeName(type);
    }

    private static string GetDefaultTypeName(Type type) {
      // A type with no namespace gets a prefix: class Foo becomes "global::Foo".
      return string.IsNullOrEmpty(type.Namespace) ? "global::" + type.FullName : type.FullName;
    }

    private static string GetGenericTypeName(Type type) {
      // For List<int>, the full name "System.Collections.Generic.List`1[[System.Int32, ...]]" is
      // reduced to "System.Collections.Generic.List", and the arguments are added back as
      // "<System.Int32>".
      var typeName = GetGenericTypeDefinition(type.FullName);
      return ComposeGenericTypeName(typeName, type.GetGenericArguments().Select(GetTypeName).ToArray());
    }

    public static string ComposeGenericTypeName(string typeName, string[] genericArgumentNames) {
      var builder = new StringBuilder(typeName);
      builder.Append(GenericOpenBrace);
      builder.Append(string.Join(GenericArgumentDelimeter, genericArgumentNames));
      builder.Append(GenericCloseBrace);
      return builder.ToString();
    }

    private static string GetArrayTypeName(Type type) {
      var brackets = new List<string>();
      // Each level adds rank minus one commas. A vector has rank 1 and gives "[]", while int[,]
      // gives "[,]" and then System.Int32, ending as "System.Int32[,]".
      while (type.IsArray) {
        StringBuilder sb = new StringBuilder();
        // Arrays can be multiple dimensions (ranks).
        // A rank of 3 will specify [,,] but 0 or 1 will not specify anything.
        for (int i = 1; i < type.GetArrayRank(); ++i) {
          sb.Append(ArrayRankDelimiter);
        }

        brackets.Add(ArrayOpenBrace + sb + ArrayCloseBrace);

        type = type.GetElementType(); // Note this is different from BaseType
      }

      var nameBuilder = new StringBuilder(GetTypeName(type));
      foreach (string bracket in brackets) {
        nameBuilder.Append(bracket);
      }
      return nameBuilder.ToString();
    }

    public static string GetGenericTypeDefinition(string typeName) {
      // a type nested in a generic one keeps its own name: Dictionary`2+KeyCollection[[...]] is Dictionary+KeyCollection
      return Regex.Replace(typeName.Split('[')[0], GenericDetailsSeparator + "[0-9]+", string.Empty);
    }

    #endregion
  }
#pragma warning restore 1591
}
