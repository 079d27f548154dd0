/*
 * Converts application/x-www-form-urlencoded text into an XML document and back. GenDoc builds a
 * urlEncoded root with one child element per name. It keeps the raw name in an actualName
 * attribute, because the element name is altered into a legal XML name, and stores the decoded
 * value as text. EncodeDoc walks those child elements and rebuilds the query string from
 * actualName and the URL-encoded text. It also collects the encoded values per name into the
 * caller's map.
 */
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using System;
using System.Text;
using System.Xml;
using XmlNodeMapping = BrileRix.System_Mappings.Xml_Mappings.XmlNode;
using XmlElementMapping = BrileRix.System_Mappings.Xml_Mappings.XmlElement;
using StringBuilderMapping = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.AgentNS.BackplaneNS.Servlet
{
	/// <summary>
	/// Utility class for generating and decoding documents from/for
	/// application/x-www-form-urlencoded data.
	/// </summary>
	public class URLEncoding
	{
		/// <summary>
		/// Reads at most length bytes in chunks of up to 8192 and stops early at end of stream, so
		/// a short stream gives a shorter string. Length is expected to be non-negative, since it
		/// also sizes the buffer.
		/// </summary>
		public static DocumentInstance GenDoc(JInputStream strm, int length)
		{
			byte[] chunk = new byte[Math.Min(length, 8192)];
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			int remaining = length;
			while (remaining > 0)
			{
				int n = strm.Read(chunk, 0, Math.Min(remaining, chunk.Length));
				if (n <= 0)
					break;
				data.Write(chunk, 0, n);
				remaining -= n;
			}
			return GenDoc(StringSupport.CreateString(data.ToArray()));
		}

		public static DocumentInstance GenDoc(string line)
		{
			if (line == null)
				line = "";

			XmlDocument doc = DocumentInstanceFactory.NewDocument();
			// Delimiters come back as tokens, so "a=1&b" yields name, '=', value, '&', name.
			// Element a gets the text 1, and b gets a text node created from a null value.
			JStringTokenizer parser = new JStringTokenizer(line, "=&", true);

			XmlElement wsc = doc.CreateElement("urlEncoded");
			XmlNodeMapping.appendChild(doc, wsc);
			
			while (parser.HasMoreTokens())
			{
				string name = parser.NextToken();
				string val = null;

				// Stray or repeated '&' separators are skipped.
				if (name.Equals("&"))
				{
					continue;
				}
				else
				{
					string cname = Normalize(name);
					XmlElement elm = doc.CreateElement(cname);
					XmlNodeMapping.appendChild(wsc, elm);
					XmlElementMapping.setAttribute(elm, "actualName", name);

					if (parser.HasMoreTokens())
					{
						// This reads the separator after the name, because the tokenizer returns
						// delimiters as tokens; a "&" there means the name has no value.
						string sep = parser.NextToken();

						// With "a=&b" the token after '=' is '&', so the loop continues and
						// element a gets no text node at all.
						if (!sep.Equals("&") && parser.HasMoreTokens())
						{
							val = parser.NextToken();
							if (val.Equals("&"))
							{
								continue;
							}
						}
					}

					if (val != null)
					{
						val = JURLDecoder.Decode(val);
					}
					XmlText text = doc.CreateTextNode(val);
					XmlNodeMapping.appendChild(elm, text);
				}
			}
            return DocumentInstanceFactory.Create(doc, false);
		}

		/// <summary>
		/// Replaces with an underscore every character not allowed in an XML NCName, and a first
		/// character that cannot start one. For example, "1st name" becomes "_st_name". The builder
		/// is created only on the first replacement, so valid names are returned as the same
		/// string.
		/// </summary>
		private static string Normalize(string name)
		{
			int len = name.Length;
			StringBuilder buf = null;

			for (int i = 0 ; i < len; i++) {
				char c = name[i];
				if (!XMLChar.IsNCName(c) || (i == 0 &&
					!XMLChar.IsNCNameStart(c))) {

					if (buf == null) buf = new StringBuilder(name);

					buf[i] = '_';
				}
			}

			return buf == null ? name : buf.ToString();
		}

		/// <summary>
		/// Only element children of the document element are written, joined by '&amp;'. The name
		/// comes from actualName without encoding, and it is an empty string when the attribute is
		/// missing. Each encoded value is also added to a list under that name in paramMap, so a
		/// repeated name collects several values.
		/// </summary>
		public static JInputStream EncodeDoc(DocumentInstance doc, IJMap paramMap)
		{
			XmlDocument xmlDoc = doc.GetDOM();
			XmlNode node;
			StringBuilder strbuf = new StringBuilder();
			bool first = true;

			for (node = xmlDoc.DocumentElement.FirstChild;
				node != null;
				node = node.NextSibling)
			{
				if (BrileRix.DOM.NodeSupport.GetNodeType(node) != (int)XmlNodeType.Element) continue;
				XmlElement elm = (XmlElement)node;

				if (first)
					first=false;
				else
					StringBuilderMapping.append(strbuf, "&");

				string name = elm.GetAttribute("actualName");
				StringBuilderMapping.append(strbuf, name);
				StringBuilderMapping.append(strbuf, "=");
				
				string val = JURLEncoder.Encode(XMLUtils.GetNodeString(elm));
                StringBuilderMapping.append(strbuf, val);

                JArrayList list = (JArrayList)paramMap.Get(name);
                if (list == null)
                {
                    list = new JArrayList();
                    paramMap.Put(name, list);
                }
                list.Add(val);
			}

            // After all elements are read, every list in the map is replaced by a string array of
            // the same values, kept in document order.
            IJIterator iter = paramMap.KeySet().Iterator();
            while(iter.HasNext())
            {
                string name = (string)iter.Next();
                JArrayList list = (JArrayList)paramMap.Get(name);
                if (list != null)
                {
                    string[] ar = new string[list.Size()];
                    paramMap.Put(name, list.ToArray(ar));
                }
            }

			// A document with no child elements yields an empty stream.
			return new JByteArrayInputStream(StringSupport.GetBytes(strbuf.ToString()));
		}
	}
}
