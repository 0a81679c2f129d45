using System;

namespace GARSAREX
{
  /// <summary>
  /// This class defines the exception type returned on a Server error
  /// </summary>
  public class ServerException : ApplicationException
  {
    /// <summary> The Server error type encountered. </summary>
    public ServerError error;
    /// <summary> The Desired Error Message </summary>
    public string customMessage;
    /// <summary>
    /// Sets the Server specific error encountered.
    /// </summary>
    /// <param name="ServerError">The Server error type encountered.</param>
    public ServerException(ServerError ServerError) : this(ServerError, "") { }
    /// <summary>
    /// Sets the Server specific error encountered.
    /// </summary>
    /// <param name="ServerError">The Server error type encountered.</param>
    /// <param name="msg">Custom message to be shown</param>
    public ServerException(ServerError ServerError, string msg) : base(msg == "" ? Localizer.GetLocalizedEnumString(ServerError) : msg)
    {
      // An empty msg is replaced by the localized text of the error, which also becomes
      // customMessage.
      this.error = ServerError;
      this.customMessage = this.Message;
    }

  }
}
