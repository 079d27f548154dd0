using System;

namespace BrileRix.Wsutility.Messaging.Service
{
  /// <summary>
  /// A listener whose messages a proxy agent handles itself instead of forwarding them.
  /// </summary>
  public interface NoProxyMessageListener : MessageListener {
  }
}
