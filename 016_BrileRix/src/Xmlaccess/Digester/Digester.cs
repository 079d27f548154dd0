using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Xmlaccess.Digester
{
	/// <summary>Rules and patterns for digesting XML documents.<p>
	/// Digester will read XML documents and fire rule events when it encounters matching
    /// patterns within the documents.</p></summary>
	public interface Digester : RuleKeeper 
	{
		/// <summary>Digest the specified node.</summary>
		/// <returns>The object resulting in digesting the provided XML node, or <c>null</c></returns>
		object Digest(XmlNode node);

		/// <summary>
		/// Digests each child of the node in the given namespace and returns the resulting objects
		/// as a list.
		/// </summary>
		IJList DigestChildrenOf(XmlNode node, string ns);
  
		/// <summary>Get an attribute and optionally report an error if the attribute doesn't exist or is empty.</summary>
		string GetRequiredAttr(XmlElement el, string ns, string name, string desc);

        /// <summary>
        /// Like GetRequiredAttr, but the attribute value is returned as an integer.
        /// </summary>
        JInteger GetRequiredIntegerAttr(XmlElement el, string ns, string name, string desc);
        
		XmlNode GetRequiredChild(XmlNode node, string ns, string name, string desc);
    
        /// <summary>
        /// Checks that the element is a required child with the given namespace and name under the
        /// parent, and returns false when it is not.
        /// </summary>
        bool CheckRequiredChildElement(XmlNode parent, XmlElement elm, string ns, string name, string desc);
        bool IsRequiredNode(XmlNode parent, XmlNode node, string name, string desc);
        bool IsRequiredNode(XmlNode parent, XmlNode node, string ns, string name, string desc);
        /// <summary>
        /// Returns true when the node is unexpected content left over after the expected children
        /// of the parent.
        /// </summary>
        bool IsTrailingGarbage(XmlNode parent, XmlNode node, string ns, string desc);
        
        string GetRequiredText(XmlNode node, string desc);
		string GetText(XmlNode node);
		JBoolean GetRequiredTextAsBoolean(XmlNode node, string desc);

        /// <summary>
        /// Returns whether the value is a valid XML NCName, that is a name without a colon; the
        /// node and description give where an error is reported.
        /// </summary>
        bool CheckNCName(string value, XmlNode node, string desc);

        /// <summary>
        /// With required set, a missing attribute is expected to be reported as an error rather
        /// than silently yielding no value.
        /// </summary>
        JBoolean GetBooleanAttr(XmlElement node, string ns, string name, bool required);
        JInteger GetIntegerAttr(XmlElement node, string ns, string name, string desc, bool required);
        JInteger GetIntegerText(XmlElement node, string desc, bool required);
        
        /// <summary>
        /// The root cause may be null when no exception led to the error.
        /// </summary>
        void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, string msg, params object[] @params);
        /// <summary>
        /// The message is looked up by its ID through the text manager and then filled in with the
        /// parameters.
        /// </summary>
        void ReportError(ErrorList.Severity severity, XmlNode atNode, Exception rootCause, TextManager txtMgr, string msgID, params object[] @params);
        
        void ReportDuplicateChild(XmlNode node);
        void ReportInvalidChild(XmlNode node);
        void ReportMissingChild(XmlNode parent, string name, string desc);
        void ReportUnexpectedChild(XmlNode node, string name, string desc);

        /// <summary>Report the list of any errors.</summary>
		void ReportErrors(ErrorList errorList);
        
        /// <summary>Returns the list of errors.</summary>
		ErrorList GetErrorList();
        
        /// <summary>Returns <c>True</c> iff this Digester encountered one or more errors during digestion.</summary>
        bool HasErrors();
		
        /// <summary>Returns <c>True</c> iff this Digester encountered one or more warnings during digestion.</summary>
        bool HasWarnings();
    }
}
