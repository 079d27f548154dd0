using System;
using Microsoft.Web.Services;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface RequestMessage : TransportMessage {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    WebMethod GetWebMethod();
  
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void SetWebMethod(WebMethod method);
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    String GetSoapAction();
  
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void SetSoapAction(String action);

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    String GetRequestPath();

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void SetRequestPath(String path);

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	String GetRequestUri();
  	
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	String GetClientAddress();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    RequestIdentity GetRequestIdentity();
  
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    long GetStartTimeMillis();
  }
}
