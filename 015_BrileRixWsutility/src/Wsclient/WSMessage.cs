using System;
using BrileRix.Xmlaccess;
using System.Xml;
using BrileRix.Protocol;
using BrileRix.Framework.IO;

namespace BrileRix.Wsutility.Wsclient
{
	/// <exclude>Internal; not part of the public API, may be removed from future releases.
	/// Do not use.</exclude>
	public interface WSMessage {		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		WSSender GetSender() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		WSEndpoint GetEndpoint() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void Clear() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetFromFile(JFile filename) ;

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    Attachments GetAttachments();

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    void SetAttachments(Attachments attach);

    /// <exclude>Internal; not part of the public API, may be removed from future releases.
    /// Do not use.</exclude>
    void SetContentFromAttachments();
    
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    MessageException GetError();

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    void SetError(MessageException cause);

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    void ThrowSavedError();
    
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    DocumentInstance GetContentDocumentOrThrow();
    
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
    DocumentInstance GetContentDocumentOrFault();
    
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		bool HasContent() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		bool HasXMLContent() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		DocumentInstance GetContentDocument() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		XmlNode GetContentNode() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		String GetContentString() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		byte []  GetContentBytes(String encoding) ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		String GetContentEncoding() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetContentDocument(DocumentInstance content) ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetContentNode(XmlNode content) ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetContentString(String content) ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetContentBytes(byte [] content, String encoding) ;

		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetHasXMLContent(bool hasXML) ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		String GetRequestRelativeURL() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetRequestRelativeURL(String url) ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		String GetSOAPAction() ;
		
		/// <exclude>Internal; not part of the public API, may be removed from future releases.
		/// Do not use.</exclude>
		void SetSOAPAction(String soapAction) ;
	}
}
