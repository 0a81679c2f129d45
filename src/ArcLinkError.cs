using System;

namespace GARSAREX
{
  /// <summary>
  /// This class defines the exception type returned on an ArcLink error
  /// </summary>
  public class ArcLinkError : ApplicationException
  {
    /// <summary> The error type encountered. </summary>
    public ArcLink.ErrorCode error;
    /// <summary> The object pertaining to the error encountered. </summary>
    public int Obj;
    /// <summary> The ArcLinkService that would have sent/recieved the error's data. </summary>
    public ArcLink.Service Service;
    /// <summary> The ArcLinkProperty that would have sent/recieved the error's data. </summary>
    public ArcLink.Property Property;
    /// <summary> The ArcLink Identifier that encountered the error .</summary>
    public ushort ALID;
    /// <summary> The desired Error Message </summary>
    public string customMessage;
    /// <summary>
    /// Sets the object, service, identifier, and the specific error encountered.
    /// </summary>
    /// <param name="ALError">The error type encountered.</param>
    /// <param name="obj">The object pertaining to the error encountered. </param>
    /// <param name="svc">The ArcLinkService that would have sent/recieved the error's data. </param>
    /// <param name="id"> The ArcLink Identifier identifier that encountered the error. </param>
    public ArcLinkError(ArcLink.ErrorCode ALError, int obj, ArcLink.Service svc, ArcLink.Property prop, ushort id) : this(ALError, obj, svc, prop, id, "") { }
    /// <summary>
    /// Sets the object, service, identifier, and the specific error encountered.
    /// </summary>
    /// <param name="ALError">The error type encountered.</param>
    /// <param name="obj">The object pertaining to the error encountered. </param>
    /// <param name="svc">The ArcLinkService that would have sent/recieved the error's data. </param>
    /// <param name="id"> The ArcLink Identifier identifier that encountered the error. </param>
    public ArcLinkError(ArcLink.ErrorCode ALError, int obj, ArcLink.Service svc, ArcLink.Property prop, ushort id, string msg) : base(string.Format("{0} (Obj: {1}, Service: {2}, Property: {3}, ID: {4}, ALError: {5})",
                                                                                                                               string.IsNullOrEmpty(msg) ? (string.IsNullOrEmpty(Localizer.GetLocalizedEnumString(ALError)) ? "Generic GARSAREX Error" : Localizer.GetLocalizedEnumString(ALError)) : msg, obj.ToString(), Localizer.GetLocalizedEnumString(svc), Localizer.GetLocalizedEnumString(prop), id.ToString(), ALError.ToString()))
    {
      // The base message already holds msg, or the localized error text, or "Generic GARSAREX
      // Error" when both are empty, followed by object, service, property, ID and raw code.
      this.error = ALError;
      this.Obj = obj;
      this.Service = svc;
      this.Property = prop;
      this.ALID = id;
      // customMessage is the full formatted message, not just the msg argument.
      this.customMessage = this.Message;
    }
  }
}
