/*
 * Checks, without any host, the text that ObjectProperty queries print for the host to match on,
 * and which arguments they refuse. It also covers how unions and sets of queries print and
 * flatten, and how AssertTraffic turns its types and namespaces into names and decides whether it
 * is valid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.dotMemoryUnit.Client.Interface;
using JetBrains.dotMemoryUnit.Properties;
using Xunit;

/// <summary>
/// Declared outside any namespace so its printed name carries the global:: prefix.
/// </summary>
public class GlobalType {
}

namespace JetBrains.dotMemoryUnit.Tests {
  public class QueryTests {
    private static readonly ObjectProperty Property = ObjectProperty.Instance;

    [Fact]
    public void TypeNamesAreTheOnesTheHostMatches() {
      // Closed types print with generic arguments in angle brackets and array ranks kept. Open
      // generics become a separate OpenGenericType part using the backtick arity, joined to the
      // first by a bar.
      var query = Property.Type.Is(typeof(Dictionary<string, int[,][]>), typeof(GlobalType), typeof(List<>));
      Assert.Equal("Type Equal global::GlobalType,System.Collections.Generic.Dictionary<System.String, System.Int32[,][]>" +
                   "|OpenGenericType Equal System.Collections.Generic.List`1", query.ToString());
      // In the printed form the pattern's space is gone and the two patterns appear in a different
      // order than given.
      Assert.Equal("TypeLike NotEqual *.Stream,System.*", Property.Type.NotLike("System.*", "* .Stream").ToString());
    }

    [Fact]
    public void TypeAndInterfaceRefuseTheOtherKind() {
      // Type refuses an interface and also Stream, an abstract class; Interface refuses a class
      // such as string.
      Assert.Equal(Resources.TypeProperty_NotTypeException,
                   Assert.Throws<ArgumentException>(() => Property.Type.Is<IDisposable>()).Message);
      Assert.Equal(Resources.TypeProperty_NotTypeException,
                   Assert.Throws<ArgumentException>(() => Property.Type.IsNot(typeof(Stream))).Message);
      Assert.Equal(Resources.InterfaceProperty_InvalidTypeException,
                   Assert.Throws<ArgumentException>(() => Property.Interface.Is<string>()).Message);
    }

    [Fact]
    public void EmptyPatternsAreRefused() {
      // A Like with no pattern, or with an empty one among others, is refused; AssertTraffic
      // refuses an empty namespace array and an empty name, each with its own message.
      Assert.Throws<ArgumentException>(() => Property.Type.Like());
      Assert.Throws<ArgumentException>(() => Property.Interface.Like("IDisposable", ""));
      Assert.Equal(Resources.AssertTraffic_Attribute_EmptyNamespacesArray,
                   Assert.Throws<ArgumentException>(() => new AssertTrafficAttribute { Namespaces = new string[0] }).Message);
      Assert.Equal(Resources.AssertTraffic_Attribute_EmptyNamespaceString,
                   Assert.Throws<ArgumentException>(() => new AssertTrafficAttribute { Namespaces = new[] { "" } }).Message);
    }

    [Fact]
    public void UnionsFlattenAndPrintTheirParts() {
      // A union joined with a third query flattens into three parts instead of nesting.
      var union = (Property.Type.Is<string>() | Property.Type.Is<int>()) | Property.Namespace.Like("System");
      Assert.Equal(3, ((Union)union).Queries.Count());
      // A Like with no wildcard prints as Equal.
      Assert.Equal("Type Equal System.String|Type Equal System.Int32|Namespace Equal System", union.ToString());
      // Combining with & appends the generation part after the union's text.
      Assert.Equal("Type Equal System.String|Type Equal System.Int32|Namespace Equal System&Generation Equal LOH",
                   (union & Property.Generation.Is(Generation.LOH)).ToString());
    }

    [Fact]
    public void NullQueryInASetIsRefused() {
      // The message of the refusal starts with the set's own error text.
      var exception = Assert.Throws<ArgumentNullException>(() => Property.Type.Is<string>() & null);
      Assert.StartsWith(Resources.QuerySet_Exception, exception.Message);
    }

    [Fact]
    public void AssertTrafficQueriesItsTypesInterfacesAndNamespaces() {
      var attribute = new AssertTrafficAttribute { Types = new[] { typeof(string) }, Namespaces = new[] { "System.IO" } };
      // Types print by full name, Namespaces stay as given, and InterfaceNames stays null when no
      // interfaces are set.
      Assert.Equal(new[] { "System.String" }, attribute.TypeNames);
      Assert.Equal(new[] { "System.IO" }, attribute.Namespaces);
      Assert.Null(attribute.InterfaceNames);
      // Types and namespaces alone don't make the attribute valid; setting a limit such as
      // AllocatedObjectsCount does.
      Assert.False(attribute.Valid);
      attribute.AllocatedObjectsCount = 1;
      Assert.True(attribute.Valid);
    }
  }
}
