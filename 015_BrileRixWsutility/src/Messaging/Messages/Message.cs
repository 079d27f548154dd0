using System;
using Microsoft.Web.Services;
using BrileRix.Protocol.Mime;
using BrileRix.Xmlaccess;
using BrileRix.Framework.Util;
using BrileRix.Protocol;

namespace BrileRix.Wsutility.Messaging.Messages
{
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface Message {
    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    MimeType GetMediaType();
        
    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void SetMediaType(MimeType type);
        
    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    String GetMessageTypeName();

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    String GetMessageHeader(String name);
        
    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void AddMessageHeader(String name, String value);
        
    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void SetMessageHeader(String name, String value);
        
    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    MessageHeaderIterator GetMessageHeaders();

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    bool IsMultiPart();
        
    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    MessagePartList GetPartList();

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void SetPartList(MessagePartList parts);

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    MessageContent GetMessageContent();

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void FlushChanges();

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void DumpProperties(MessageFormatter fmt);
  }
}
