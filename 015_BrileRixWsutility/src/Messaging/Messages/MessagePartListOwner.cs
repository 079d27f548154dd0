using Microsoft.Web.Services;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface MessagePartListOwner : Message {

  	/// <exclude>Internal; not part of the public API, may be removed from future releases.
  	/// Do not use.</exclude>
  	void PartListChanged();
  }
}
