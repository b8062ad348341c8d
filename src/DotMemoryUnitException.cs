/*
 * Serializable library exception that embeds causes in its message text: each inner exception's
 * ToString is appended under "Inner exception" headers. When the cause is already a
 * DotMemoryUnitException, its message and stack trace are reused instead of adding a new message
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

[Serializable]
public class DotMemoryUnitException : Exception, ISerializable
{
  protected DotMemoryUnitException(SerializationInfo info, StreamingContext context)
    : base(info, context)
  {
  }

  public DotMemoryUnitException(string message)
    : base(message)
  {
  }

  /// <summary>
  /// The cause goes only into the message text; base InnerException stays null because base(string)
  /// is called.
  /// </summary>
  public DotMemoryUnitException(Exception innerException)
    : base(FormatMessage(innerException))
  {
  }

  public DotMemoryUnitException(string message, Exception innerException)
    : base(FormatMessage(message, innerException))
  {
  }

  /// <summary>
  /// formatException shapes the message, while preserveException is kept unformatted for later use.
  /// </summary>
  internal DotMemoryUnitException(string message, Exception formatException, Exception preserveException)
    : base(FormatMessage(message, formatException))
  {
    this.PreservedException = preserveException;
  }

  internal Exception PreservedException { get; private set; }
    
  private static string FormatMessage(Exception innerException)
  {
    // A null or foreign cause gets the default message; a null cause adds nothing after it.
    if (!(innerException is DotMemoryUnitException))
      return FormatMessage(JetBrains.dotMemoryUnit.Properties.Resources.DotMemoryUnitException_DefaultMessage, innerException);
    var writer = new StringBuilder(innerException.Message);
    writer.AppendLine();
    writer.AppendLine();
    writer.AppendLine("Stack trace:");
    writer.AppendLine();

    writer.AppendLine(innerException.StackTrace);

    AppendInnerExceptions(innerException.InnerException, writer);
    
    return writer.ToString();
  }

  private static string FormatMessage(string message, Exception innerException)
  {
    // When the cause is already a DotMemoryUnitException, the given message is dropped and the
    // cause's own formatting is used.
    if (innerException is DotMemoryUnitException)
      return FormatMessage(innerException);
    var writer = new StringBuilder(message);
    writer.AppendLine();
    writer.AppendLine();
    
    AppendInnerExceptions(innerException, writer);
    
    return writer.ToString();
  }

  private static void AppendInnerExceptions(Exception innerException, StringBuilder sb)
  {
    var exception = innerException;
    // Follows InnerException links to the end of the chain.
    while (exception != null)
    {
      sb.AppendLine("Inner exception");
      sb.AppendLine();
      sb.AppendLine(exception.ToString());
      sb.AppendLine();
      sb.AppendLine();
      
      exception = exception.InnerException;
    }
  }
}
