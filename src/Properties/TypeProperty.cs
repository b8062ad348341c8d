/*
 * Type-filter property singleton. It supplies TypePropertyBase with its instance, its argument
 * check and the Type, TypeLike and OpenGenericType expression kinds. Its == and != operators
 * delegate to the inherited Is and IsNot.
 */
using System;
using System.Linq;
using JetBrains.dotMemoryUnit.Client.Interface;

namespace JetBrains.dotMemoryUnit.Properties
{
  public class TypeProperty : TypePropertyBase
  {
    public static readonly TypeProperty Instance = new TypeProperty();

    TypeProperty()
    {
    }

    /// <summary>
    /// Returns a query, so Type == typeof(Foo) means Is(typeof(Foo)); a null property throws
    /// ArgumentNullException.
    /// </summary>
    public static Query operator ==(TypeProperty self, Type type)
    {
      if(ReferenceEquals(self, null))
        throw new ArgumentNullException();
      return self.Is(type);
    }

    public static Query operator !=(TypeProperty self, Type type)
    {
      if(ReferenceEquals(self, null))
        throw new ArgumentNullException();
      return self.IsNot(type);
    }

    protected override TypePropertyBase PropertyInstance { get { return Instance; } }

    protected override void AssertArguments(Type[] typeList)
    {
      // Rejects interfaces and abstract classes, and so static classes too, such as
      // typeof(IDisposable) or typeof(Console).
      if (typeList.Any(type => type.IsInterface || type.IsAbstract))
        throw new ArgumentException(Resources.TypeProperty_NotTypeException);
    }

    protected override ExpressionType OpenGenericExpressionType { get { return ExpressionType.OpenGenericType; } }

    protected override ExpressionType LikeExpressionType { get { return ExpressionType.TypeLike; } }

    protected override ExpressionType ExpressionType { get { return ExpressionType.Type; } }
  }
}
