/*
 * Interface filter for queries. It specializes TypePropertyBase with interface-specific expression
 * kinds and a check that every given type is an interface. As with AssemblyProperty, the == and !=
 * operators build queries instead of comparing. The remaining behaviour comes from the base class
 * through the overridden members.
 */
using System;
using System.Linq;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties
{
  public class InterfaceProperty : TypePropertyBase
  {
    private InterfaceProperty()
    {
    }

    public static Query operator ==(InterfaceProperty property, Type type)
    {
      if (ReferenceEquals(property, null))
      {
        throw new ArgumentNullException();
      }

      return property.Is(type);
    }

    public static Query operator !=(InterfaceProperty property, Type type)
    {
      if (ReferenceEquals(property, null))
      {
        throw new ArgumentNullException();
      }

      return property.IsNot(type);
    }

    protected override TypePropertyBase PropertyInstance
    {
      get { return Instance; }
    }

    protected override void AssertArguments(Type[] typeList)
    {
      // A single non-interface entry, such as typeof(string), rejects the whole list.
      if (typeList.Any(type => !type.IsInterface))
      {
        throw new ArgumentException(Resources.InterfaceProperty_InvalidTypeException);
      }
    }

    /// <summary>
    /// These are the expression kinds that AssertTrafficAttribute.InterfaceNames looks for,
    /// alongside the kind from ExpressionType.
    /// </summary>
    protected override ExpressionType OpenGenericExpressionType
    {
      get { return ExpressionType.OpenGenericInterface; }
    }

    protected override ExpressionType LikeExpressionType
    {
      get { return ExpressionType.InterfaceLike; }
    }

    protected override ExpressionType ExpressionType
    {
      get { return ExpressionType.Interface; }
    }

    public static readonly InterfaceProperty Instance = new InterfaceProperty();
  }
}
