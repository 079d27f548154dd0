/*
 * Writes XML text into a StringBuilder through a streaming begin, attribute, text and end
 * interface. A begun element is held as pending in M_current so attributes can still be added. The
 * next write of any kind calls Flush, which emits the start tag and pushes the element on
 * M_openElements; EndElement pops it and writes the matching end tag. BeginElement returns the
 * depth the element will have, which EndElement(int) uses to close several levels at once.
 * WroteText and WroteNL decide whether a newline goes before a start tag, and the static helpers
 * escape text and attribute values.
 */
using System;
using System.Text;
using System.Xml;

using BrileRix.Framework.Util;
using BrileRix.Framework;
using BrileRix.Xmlaccess.Utils;
using BrileRix.DOM;
using BrileRix.Framework.Lang;

namespace BrileRix.Xmlaccess.Xml;

public class XMLCreator {
	public XMLCreator() : this(true) {
	}

	/// <summary>
	/// _AP_Init must run first so the element stack exists; WroteNL starts true, so the first start
	/// tag follows the declaration's own newline without another.
	/// </summary>
	public XMLCreator(bool writeHeader) {
		
		_AP_Init();
		M_buffer = new StringBuilder();
		if (writeHeader)
			M_buffer.Append("<?xml version='1.0' encoding='UTF-8'?>\n");

	WroteText = false;
	WroteNL = true;
	}

	public virtual void Flush() {
		if (M_current != null) {
			// A newline goes before the start tag only when neither text nor a newline came just
			// before, which keeps text content free of added whitespace; e.g. Body begun right
			// after Envelope gets its own line.
			if (!WroteNL && !WroteText)
				M_buffer.Append('\n');

			M_buffer.Append('<');
			M_buffer.Append(M_current.M_name);
			// The space after the name is written even with no attributes, and each attribute
			// appends its own trailing space, so tags look like <a x="1" >.
			M_buffer.Append(' ');
			if (M_current.M_attrs != null)
			for (int i = 0; i < M_current.M_attrs.Size(); i++)
				((XMLAttr)M_current.M_attrs.Get(i)).Append(M_buffer);

			M_buffer.Append('>');
			// Only after this push does the element count toward depth and become closable by
			// EndElement.
			M_openElements.Push(M_current);
			M_current = null;
			WroteText = false;
			WroteNL = false;
		}
	}

	public override String ToString() {
		Flush();
		return M_buffer.ToString();
	}

	public virtual byte[] ToBytes() {
		return Util.StringUtil.GetUTF8Bytes(ToString());
	}

	/// <summary>
	/// Returns the live builder after flushing, so later writes through this creator show up in it.
	/// </summary>
	public virtual StringBuilder GetBuffer() {
		Flush();
		return M_buffer;
	}

	public virtual void Reset() {
		Reset(true);
	}

	public virtual void Reset(bool writeXMLHeader) {
        // Open and pending elements are dropped too, so depths returned by BeginElement before the
        // reset no longer apply.
        StringBufferSupport.SetLength(M_buffer, 0);

		if (writeXMLHeader)
			M_buffer.Append("<?xml version='1.0' encoding='UTF-8'?>\n");

		M_openElements.Clear();
		M_current = null;
		WroteText = false;
		WroteNL = true;
	}

	public virtual int BeginElement(XMLElm elm) {
		Flush();
		M_current = elm;
		// Flush has already pushed the previous pending element, so this is the depth this element
		// will have; e.g. a document's first element returns 1, and a child begun right after it
		// returns 2.
		return M_openElements.Size() + 1;
	}

	public virtual int BeginElement(String elmName) {
		return BeginElement(new XMLElm(elmName));
	}

	public virtual int BeginElement(String elmName, String defaultNamespace) {
		return BeginElement(new XMLElm(elmName, defaultNamespace));
	}

	public virtual void EndElement() {
		Flush();
		// An element that was only just flushed is popped here, so BeginElement followed by
		// EndElement writes an empty <name ></name> pair.
		XMLElm elm = (XMLElm)M_openElements.Pop();
		if (elm == null)
            throw new SystemException("There is no element to end");

		M_buffer.Append("</");
		M_buffer.Append(elm.M_name);
		// Each end tag is followed by a newline, so WroteNL becomes true and the next start tag
		// gets no second one.
		M_buffer.Append(">\n");
		WroteText = false;
		WroteNL = true;
	}

	/// <summary>
	/// Closes every open element at depth or deeper, including one still pending; a depth above the
	/// open count throws instead. Example: with three open, EndElement(2) writes two end tags and
	/// leaves one open.
	/// </summary>
	public virtual void EndElement(int depth) {
		Flush();
        if (M_openElements.Size() < depth)
            throw new SystemException("Invalid element depth: " + depth);

        while (M_openElements.Size() >= depth)
			EndElement();
	}

	public virtual void WriteElement(XMLElm elm) {
		BeginElement(elm);
		EndElement();
	}

	public virtual void WriteElement(String elmName, String s) {
		BeginElement(elmName);
        // A null s yields an empty element rather than an error.
        if (s != null)
    		WriteText(s);
		EndElement();
	}

	public virtual void WriteNode(XmlNode n) {
		// Serialises n with an identity transform, without an XML declaration, and inserts the
		// result unescaped through WriteRaw.
		IdentityTransformer it = XSLTFactory.NewIdentityTransformer();
		it.SetOutputProperty("omit-xml-declaration", "yes");
		it.SetOutputProperty("encoding", "UTF-8");
        byte[] bstr = it.TransformToBytes(n);
        WriteRaw(StringSupport.CreateString(bstr));
    }

	public virtual void WriteText(String s) {
		Flush();
		// Only <, & and > are escaped in text; quote characters pass through.
		AppendString(M_buffer, s, "<&>");
		// WroteText keeps a following child tag on the same line, so mixed content gains no
		// whitespace.
		WroteText = true;
		WroteNL = true;
	}

	public virtual void WriteCDATA(String s) {
		Flush();
		XMLUtils.CreateCDATA(s, M_buffer);
		WroteText = true;
		WroteNL = true;
	}

	public virtual void WriteRaw(String s) {
		Flush();
		M_buffer.Append(s);
		// After raw output nothing is known about how the buffer ends, so the next start tag gets
		// a leading newline.
		WroteText = false;
		WroteNL = false;
	}

	/// <summary>
	/// Attributes can only go on the pending element, that is, after BeginElement and before any
	/// other write flushes it; otherwise CheckCurrentElement throws.
	/// </summary>
	public virtual void AddAttr(XMLAttr attr) {
		CheckCurrentElement();
		M_current.AddAttr(attr);
	}

	public virtual void AddAttr(String name, String value) {
		CheckCurrentElement();
		M_current.AddAttr(name, value);
	}

	public virtual void AddNamespaceAttr(String prefix, String uri) {
		AddAttr(new XMLNamespace(prefix, uri));
	}

	/// <summary>
	/// M_current is the begun element whose start tag is not yet written; M_openElements holds
	/// elements whose start tags are written but which are not yet closed.
	/// </summary>
	internal bool WroteNL, WroteText;
	internal JStack M_openElements;
	internal XMLElm M_current;
	private StringBuilder M_buffer;

	public static void AppendText(StringBuilder buffer, String @string) {
		AppendString(buffer, @string, "<&>");
	}

	public static void AppendAttributeValue(StringBuilder buffer, String value, char quote) {
		buffer.Append(quote);
		// Only the chosen quote character is escaped, along with < and &; > is left as is in
		// attribute values.
		AppendString(buffer, value, quote == '"' ? "\"<&" : "'<&");
		buffer.Append(quote);
	}

	/// <summary>
	/// A null string appends nothing. Characters missing from charsToQuote pass through unchanged,
	/// even special ones: e.g. "a&lt;b" with "&amp;" stays "a&lt;b", while with "&lt;&amp;&gt;" it
	/// becomes "a&amp;lt;b".
	/// </summary>
	public static void AppendString(StringBuilder buffer, String @string, String charsToQuote) {
        if (@string == null)
            return;

        int len = @string.Length;
        for (int i = 0; i < len; i++) {
            char c = @string[i];
            if (charsToQuote.IndexOf(c) < 0) {
				buffer.Append(c);
				continue;
			}

            // A listed character without an entity case here is appended unchanged by the default
            // branch.
            switch (c) {
                case '<':
                    buffer.Append("&lt;");
                    break;
                case '&':
                    buffer.Append("&amp;");
                    break;
                case '>':
                    buffer.Append("&gt;");
                    break;
                case '"':
                    buffer.Append("&quot;");
                    break;
                case '\'':
                    buffer.Append("&apos;");
                    break;
                default:
                    buffer.Append(c);
                    break;
            }
        }
	}

	private void CheckCurrentElement() {
		if (M_current == null)
			throw new SystemException("There is no current element");
	}

    /**
     * Write an element whose content is a QName, taking its namespace URI
     * into account.
     */
    public virtual void WriteQNameElement(String tagName,
                                      String uri,
                                      QName qname) {
        // We need the elements name (without a :prefix), and the namespace
        // URI.  We don't need the prefix itself - we always use "tns" and
        // "ap".

        String nsUri    = qname.GetNamespace();
        String localName = qname.GetLocalname();

        if (uri != null)
            BeginElement(tagName, uri);
        else
            BeginElement(tagName);

        // Without a namespace the local name is written bare with no declaration; with one, the
        // prefix is declared on this element, e.g. namespace N and local name Server give
        // <faultcode xmlns:tns="N" >tns:Server</faultcode>.
        if (nsUri != null) {
            String prefix = "tns";

            if ("http://namespace.brilerix.com/amf".Equals(nsUri))
                prefix = "ap";

            // The declaration must be added before WriteText flushes the element, since AddAttr
            // needs it pending.
            AddNamespaceAttr(prefix, nsUri);
            localName = prefix + ":" + localName;
        }

        WriteText(localName);
        EndElement();
    }

    /**
     * Add a QName valued attribute to this element.  If supplied a prefix for
     * the namespace URI is used.  If no prefix is supplied then "tns" is used.
     */
    public virtual void WriteQNameAttr(String attrName,
                                   QName qname,
                                   String prefix) {

        // Both the declaration and the attribute go on the pending element, so this too must run
        // before that element is flushed; a supplied prefix is declared as given.
        String nsUri    = qname.GetNamespace();
        String localName = qname.GetLocalname();

        if (nsUri != null) {
            if (prefix == null)
                prefix = "tns";

            AddNamespaceAttr(prefix, nsUri);
            localName = prefix + ":" + localName;
        }

        AddAttr(attrName, localName);
    }

    // inner classes

    public class XMLElm {
		public XMLElm(String name) {
			M_name = name;
			M_attrs = null;
		}

		/// <summary>
		/// The namespace becomes an unprefixed xmlns attribute on this element.
		/// </summary>
		public XMLElm(String name, String defaultNamespace) {
			M_name = name;
            XMLNamespace defaultNS = new XMLNamespace(defaultNamespace);
			M_attrs = new JArrayList();
			M_attrs.Add(defaultNS);
		}

		public XMLElm(String name, XMLAttr[] attrs) {
			M_name = name;
            M_attrs = new JArrayList(Arrays.AsList(attrs));
		}

		public virtual void AddAttr(XMLAttr attr) {
			// M_attrs stays null until the first attribute is added, and Flush checks for that;
			// GetAttrIterator needs at least one attribute.
			if (M_attrs == null)
                M_attrs = new JArrayList();

            M_attrs.Add(attr);
		}

		public virtual void AddAttr(String name, String value) {
            AddAttr(new XMLAttr(name, value));
		}

        public virtual String GetName() {
            return M_name;
        }

        public virtual IJIterator GetAttrIterator() {
            return M_attrs.Iterator();
        }

        internal String M_name;
        internal IJList M_attrs;
    }

    public class XMLAttr {
        public XMLAttr(String name, String value) {
            if (name == null)
                throw new ArgumentException("Null value passed to \"name\" parameter of XMLAttr constructor.");

            M_name = name;
            M_value = value;
        }

        internal virtual void Append(StringBuilder buffer) {
            // A null value drops the attribute from the output entirely, name included.
            if (M_value == null)
                return;

            char quote;
            String charsToQuote;
            // Double quotes are used unless the value contains one; then single quotes are used
            // and both quote kinds are escaped, e.g. say "hi" is written as 'say &quot;hi&quot;'.
            if (M_value.IndexOf('"') < 0) {
                quote = '"';
                charsToQuote = "<&\x0027";
            } else {
                quote = '\'';
                charsToQuote = "<&\"'";
			}

			buffer.Append(M_name);
			buffer.Append('=');
			buffer.Append(quote);
			AppendString(buffer, M_value, charsToQuote);
			buffer.Append(quote);
			buffer.Append(" ");
        }

        internal String M_name;
        internal String M_value;
    }

    public class XMLNamespace : XMLAttr {
		/// <summary>
		/// The one-argument form writes a default namespace declaration, xmlns=uri.
		/// </summary>
		public XMLNamespace(String uri) : base("xmlns", uri) {
		}

		public XMLNamespace(String prefix, String uri) : base("xmlns:" + prefix, uri) {
		}
    }

	/// <summary>
	/// Creates the element stack; the constructor runs this before anything else.
	/// </summary>
	private void _AP_Init() {
	M_openElements = new JStack();
	}

}
