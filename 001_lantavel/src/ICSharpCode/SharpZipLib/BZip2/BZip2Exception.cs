/*
 * Exception type for BZip2 errors that adds no members to SharpZipBaseException. Every constructor
 * passes its arguments straight to the matching base constructor, so message and inner-exception
 * handling come entirely from the base.
 */
using System;
using System.Runtime.Serialization;

namespace ICSharpCode.SharpZipLib.BZip2
{
  /// <summary>
  /// BZip2 exception class.
  /// </summary>
  [Serializable]
  public class BZip2Exception : SharpZipBaseException
  {
    #region Constructors

    /// <summary>
    /// Serialization calls this protected constructor to rebuild the exception from stored data.
    /// The [Serializable] attribute relies on it to restore the exception.
    /// </summary>
    protected BZip2Exception(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {

    }

    /// <summary>
    /// Initialise a new instance of BZip2Exception.
    /// </summary>
    public BZip2Exception()
    {
    }

    /// <summary>
    /// Initialise a new instance of BZip2Exception with its message string.
    /// </summary>
    /// <param name="message">A <see cref="string"/> that describes the error.</param>
    public BZip2Exception(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Initialise a new instance of <see cref="BZip2Exception"></see>.
    /// </summary>
    /// <param name="message">A <see cref="string"/> that describes the error.</param>
    /// <param name="exception">The <see cref="Exception"/> that caused this exception.</param>
    public BZip2Exception(string message, Exception exception)
      : base(message, exception)
    {
    }
    #endregion
  }
}
