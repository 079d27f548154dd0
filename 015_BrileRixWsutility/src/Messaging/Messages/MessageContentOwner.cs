using BrileRix.Protocol.Mime;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface MessageContentOwner {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    MimeType GetMediaType();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    void ContentChanged();
    
  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
    byte[] CalculateBytes();
  }
}
