/*
 * Holds one record of an instrument change and turns it on demand into a SOAP message document.
 * The record covers its type, source, time, optional old and new XML fragments, and, for threshold
 * crossings, the threshold and set names. Instances are made only inside the assembly through the
 * two internal constructors; every other member reads. GetDocument builds the XML once under a
 * lock and caches it, which holds because no field except the cache is written after construction.
 */
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using Element = BrileRix.System_Mappings.Xml_Mappings.XmlElement;
using Node = BrileRix.System_Mappings.Xml_Mappings.XmlNode;
using XmlDocument = BrileRix.System_Mappings.Xml_Mappings.XmlDocument;
namespace BrileRix.Instruments
{
	/// <summary> <code>ChangeNotification</code> is a class which represents
	/// changes to instruments.
	/// </summary>
	/// <seealso cref="Instrument">
	/// </seealso>
	public class ChangeNotification
	{
		/// <summary> <code>SourceID</code> represents the source of an
		/// <code>ChangeNotification</code>.
		/// </summary>
		/* @preliminary */
		public interface SourceID
		{
            /// <summary> Gets the name of the <code>Instrument</code> that is the source.</summary>
			System.String GetSourceName();
			
			/// <summary> Adds sID information for this source to the given element.</summary>
			void GetSourceId(System.Xml.XmlElement parent);
		}

		/// <summary>
		/// Becomes the local name of the message element, so it must be a valid XML name such as
		/// "valueChange".
		/// </summary>
		private System.String M_changeType;
		private SourceID M_source;
		/// <summary>
		/// Formatted by JSystem.StringLocalDateSinceEpoch for the time element.
		/// </summary>
		private long M_changeTime;
		/// <summary>
		/// Optional; when null, the matching ap:old or ap:new element is left out.
		/// </summary>
		private System.Xml.XmlDocumentFragment M_oldStuff, M_newStuff;
 		/// <summary>
 		/// Cache for GetDocument, null until the first call.
 		/// </summary>
 		private BrileRix.Xmlaccess.DocumentInstance M_document;
		/// <summary>
		/// Filled only by the threshold constructor and written out only when the change type is
		/// THRESHOLD_CROSSING.
		/// </summary>
		private System.String M_crossingThreshold, M_thresholdSetName;
		
		internal ChangeNotification(System.String changeType, SourceID source, long changeTime, System.Xml.XmlDocumentFragment oldStuff, System.Xml.XmlDocumentFragment newStuff)
		{
			M_changeType = changeType;
			M_source = source;
			M_changeTime = changeTime;
			M_oldStuff = oldStuff;
			M_newStuff = newStuff;
		}
		
		/// <summary>
		/// Used for threshold crossings; the shared fields are set by chaining to the basic
		/// constructor.
		/// </summary>
		internal ChangeNotification(System.String changeType, SourceID source, long changeTime, System.Xml.XmlDocumentFragment oldStuff, System.Xml.XmlDocumentFragment newStuff, System.String crossingThreshold, System.String thresholdSetName):this(changeType, source, changeTime, oldStuff, newStuff)
		{
			M_crossingThreshold = crossingThreshold;
			M_thresholdSetName = thresholdSetName;
		}
		
		/* @preliminary */
		public virtual System.String GetChangeType()
		{
			return M_changeType;
		}
		
		/* @preliminary */
		public virtual SourceID GetSource()
		{
			return M_source;
		}
		
        /* @preliminary */
		public virtual System.String GetSourceName()
		{
			return M_source.GetSourceName();
		}
		
		/* @preliminary */
		public virtual long GetChangeTime()
		{
			return M_changeTime;
		}
		
		/* @preliminary */
		public virtual System.Xml.XmlDocumentFragment GetOldStuff()
		{
			return M_oldStuff;
		}
		
		/* @preliminary */
		public virtual System.Xml.XmlDocumentFragment GetNewStuff()
		{
			return M_newStuff;
		}
		
		/* @preliminary */
		public virtual System.String GetCrossingThreshold()
		{
			return M_crossingThreshold;
		}
		
		/* @preliminary */
		public virtual System.String GetThresholdSetName()
		{
			return M_thresholdSetName;
		}

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <preliminary/> 
		public virtual BrileRix.Xmlaccess.DocumentInstance GetDocument()
		{
			// The lock makes concurrent first calls build one document; later calls return the
			// cached instance.
			lock (this)
			{
				if (M_document == null)
				{
					System.Xml.XmlDocument doc = BrileRix.Xmlaccess.DocumentInstanceFactory.NewDocument();
					
					// Builds the envelope and its Body in the SOAP envelope namespace, then a
					// message element in the instrument namespace, named after the change type.
					System.Xml.XmlElement envelope = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc, "http://schemas.xmlsoap.org/soap/envelope/", "soap", "Envelope");
					BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(doc, envelope);
					System.Xml.XmlElement body = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "http://schemas.xmlsoap.org/soap/envelope/", "soap" + ":Body");
					BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(envelope, body);
					System.Xml.XmlElement message = BrileRix.Xmlaccess.Xml.DOM.CreateElementWithNamespaceDecl(doc, "http://namespace.brilerix.com/amf", "ap", M_changeType);
					if (M_changeType.Equals(ChangeListener_Constants.THRESHOLD_CROSSING))
					{
						BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(message, "thresholdSetName", M_thresholdSetName);
						BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(message, "thresholdName", M_crossingThreshold);
					}
					
					BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body, message);
					
					// The source adds its own identifying content to the message element.
					if (M_source != null)
						M_source.GetSourceId(message);
					
					// Each fragment is imported into the new document with deep set to true and
					// wrapped in ap:old; ap:new below follows the same pattern.
					if (M_oldStuff != null)
					{
						System.Xml.XmlElement oldChild = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "http://namespace.brilerix.com/amf", "ap" + ":old");
						BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(message, oldChild);
						BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(oldChild, BrileRix.System_Mappings.Xml_Mappings.XmlDocument.importNode(doc, M_oldStuff, true));
					}
					
					if (M_newStuff != null)
					{
						System.Xml.XmlElement newChild = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "http://namespace.brilerix.com/amf", "ap" + ":new");
						BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(message, newChild);
						BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(newChild, BrileRix.System_Mappings.Xml_Mappings.XmlDocument.importNode(doc, M_newStuff, true));
					}
					
					// The time element goes last, after any old and new content.
					System.Xml.XmlElement time = BrileRix.System_Mappings.Xml_Mappings.XmlDocument.createElementNS(doc, "http://namespace.brilerix.com/amf", "ap" + ":time");
					System.Xml.XmlText timeText = doc.CreateTextNode(BrileRix.Framework.Lang.JSystem.StringLocalDateSinceEpoch(M_changeTime));
					BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(time, timeText);
					BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(message, time);

                    M_document = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(doc, false);
				}
				return M_document;
			}
		}
	}
}
