using System;
using System.Xml;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Util;
using BrileRix.DOM;
using BrileRix.Framework.Lang;

namespace BrileRix.Xmlaccess.Xml
{
	/// <summary>
	/// This class provides the necessary methods to set and get
	/// a serial number for an xml document. Can be combined with
	/// digital signatures if a signature is desired.
	/// </summary>
	public class SerialNumberHelper
	{
		/// <summary>Constant for the a salting string.</summary>
		public const System.String Salt = "SERIAL_NUMBER_SALT_PLACEHOLDER";
		/// <summary>Constant for the serial number attribute</summary>
		public const System.String AP_SERIAL_NUMBER = "apSerialNumber";

		
		/// <summary>
		/// This method takes an Element node and generates a serial number as
		/// a digest. A constant <code>salt</code> is added to the begining before
		/// the hash procedure is used. The resulting string representing the hash
		/// is then returned.
		/// </summary>
		/// <param name="n">Node to generate sn for.</param>
		/// <returns>The serial number.</returns>
		public static System.String GenerateSerialNumber(XmlElement n)
		{
			// The salt goes first, so the same content always yields the same serial, and the
			// serial differs from a plain digest of the content.
			ByteBuffer buff = new ByteBuffer();
			buff.Append(StringSupport.GetBytes(Salt));
			NodeToByteBuffer(n, buff);
			return DigestHelper.Digest(buff.GetBytes());
		}
		

		/// <summary>
		/// This method is used to determine if a serial number
		/// has been set previously. First we generate a serial
		/// number, and then look at the node's attribute list
		/// for a serial number attribute. If the attribute value
		/// is the same as the computed serial number, return true
		/// else false.
		/// </summary>
		/// <param name="n">Node to <code>get</code> serial number from.</param>
		/// <returns>If serial number has been set.</returns>
		public static System.Boolean IsSerialNumberSame(XmlElement n)
		{
			System.Boolean aresame = false;
			// A missing attribute compares "" against a non-empty digest, so the result is false.
			XmlAttribute sna = n.GetAttributeNode(AP_SERIAL_NUMBER);
			System.String stored;
			System.String computed;
			computed = "";
			stored = "";

			if (sna != null)
			{
				stored = sna.Value;
			}

			// The serial attribute is excluded from the byte stream, so recomputing it with the
			// attribute present gives the same value as when it was set.
			computed = GenerateSerialNumber(n);

			aresame = computed.Equals(stored);

			return aresame;
		}


		/// <summary>
		/// This method sets the serial number into the node as an attribute,
		/// the value is the generated serial number, the name is
		/// <code>apSerialNumber</code> as specified globally in the class.
		/// </summary>
		/// <param name="n">Node to <code>set</code> serial number to.</param>
		public static void SetSerialNumber(XmlElement n)
		{
			// Computed before the attribute is written; this is consistent because the attribute
			// is skipped during hashing anyway.
			System.String sn= GenerateSerialNumber(n);
			XmlAttribute sna = n.GetAttributeNode(AP_SERIAL_NUMBER);
			if (sna != null)
			{
				sna.Value = sn;
			}
			else
			{
				n.SetAttribute(AP_SERIAL_NUMBER, sn);
			}
		}


		/// <summary>
		/// This method recursively traverses nodes and appends
		/// node information to a buffer.
		/// </summary>
		/// <param name="n">Node to travese.</param>
		/// <param name="b">Buffer to append node information to.</param>
		private static void NodeToByteBuffer(XmlNode n, ByteBuffer b)
		{
			if (n == null)
			{
				return;
			}
			if (n.NodeType == XmlNodeType.Text)
			{
				System.String v = ((XmlCharacterData)n).Data;
				if (v != null)
				{
					System.Boolean hasValue = true;
					// Whitespace-only text adds nothing, so indentation changes do not alter the
					// serial. Concatenation has no separators, so moving text between adjacent
					// nodes can give the same bytes.
					v = v.Trim();
					hasValue = v.Length > 0;
					if (hasValue)
					{
						b.Append(StringSupport.GetBytes(v));
					}
				}
			}
			else if (n.NodeType == XmlNodeType.Comment)
			{
				// comments do not contribute to the serial number
			}
			else if (n.NodeType == XmlNodeType.CDATA)
			{
				System.String v = ((XmlCharacterData)n).Data;
				if (v != null)
				{
					System.Boolean hasValue = true;
					v = v.Trim();
					hasValue = v.Length > 0;
					if (hasValue)
					{
						b.Append(StringSupport.GetBytes(v));
					}
				}
			}
			else
			{
				// The document node has no name of its own, so only its children are hashed.
				if (n.NodeType != XmlNodeType.Document)
				{
					b.Append(GetFullName(n));
					
					//append the attributes
					if (NodeSupport.HasAttributes(n))
					{
						//append every attribute except the serial number itself
						XmlNamedNodeMap AttrMap = n.Attributes;
						// Attributes are hashed in the order of the map; a reordered attribute
						// list changes the serial.
						for (System.Int32 i = 0; i < AttrMap.Count; i ++)
						{
							XmlNode attr = AttrMap.Item(i);
							System.String nsUri = NodeSupport.GetNamespaceURI(attr);
							System.String attrName = "";
							if (nsUri != null)
							{
								attrName = attr.LocalName;
							}
							else
							{
								attrName = attr.Name;
							}
							if (attrName != null)
							{
								// Matches the unprefixed attribute name, or the local name of a
								// namespaced one, so a namespaced attribute with local name
								// apSerialNumber is skipped too.
								if (!attrName.Equals(AP_SERIAL_NUMBER))
								{
									b.Append(GetFullName(attr));
									System.String v = attr.Value;
									System.Boolean hasValue = true;
									// Unlike the text branches there is no null check here;
									// attribute values are taken to be non-null.
									v = v.Trim();
									hasValue = v.Length > 0;
									if (hasValue)
									{
										b.Append(StringSupport.GetBytes(v));
									}
								}
							}
						}
					}
				}
				
				//recurse real nodes
				for (XmlNode child = n.FirstChild; child != null; child = child.NextSibling)
				{
					NodeToByteBuffer(child, b);
				}
			}
		}


		private static System.Byte[] GetFullName(XmlNode n)
		{
			System.String fullName;
			System.String nsUri = NodeSupport.GetNamespaceURI(n);
			if (nsUri != null)
			{
				// The URI and local name are joined with no separator, so "urn:a" + "b" and "urn:"
				// + "ab" give the same bytes.
				fullName = nsUri + n.LocalName;
			}
			else
			{
				fullName = n.Name;
			}
			return StringSupport.GetBytes(fullName);
			
		}
	}
}
