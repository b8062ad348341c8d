/*
 * Leaf query holding an argument, an Operation and an ExpressionType, all data-contract members so
 * a query can be serialized for the client. It is created only inside this assembly, by the
 * property builders. Its ToString renders the three parts for debug text.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;

namespace JetBrains.dotMemoryUnit.Client.Interface
{
  [DataContract(Name = "QueryExpression")]
  public class QueryExpression : Query
  {
    [DataMember(Name = "Argument")]
    private readonly object myArgument;
    [DataMember(Name = "Operation")]
    private readonly Operation myOperation;
    [DataMember(Name = "ExpressionType")]
    private readonly ExpressionType myExpressionType;

    internal QueryExpression(object argument, Operation operation, ExpressionType expressionType)
    {
      myArgument = argument;
      myOperation = operation;
      myExpressionType = expressionType;
    }

    public object Argument{get{return myArgument;}}

    public Operation Operation{get{return myOperation;}}

    public ExpressionType ExpressionType{get{return myExpressionType;}}

    public override string ToString()
    {
      string argString;
      // Arrays are copied into object[] so that value-type elements such as Generation are boxed
      // and can be joined; for example, Generation[]{Gen1, LOH} with Equal prints "Generation
      // Equal Gen1,LOH", and a null argument prints "null".
      var list = Argument as Array;
      if (list == null)
        argString = Argument == null ? "null" : Argument.ToString();
      else
      {
        var copy = new object[list.Length];
        Array.Copy(list, copy, list.Length);
        argString = string.Join(",", copy.Select(_ => _.ToString()).ToArray());
      }
      return this.ExpressionType + " " + this.Operation + " " + argString;
    }
  }
}
