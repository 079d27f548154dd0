using System;
using System.Xml;

using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;


namespace BrileRix.Xmlaccess.Xml
{
	#region Class QName

	/// <summary>
	/// Class to represent a compound Namespace URI and Local Name.
	/// </summary>
	public class QName : System.IComparable
	{

		#region Constructors

		/// <summary>The Namespace URI for this QName</summary>
		private System.String Namespace;
		/// <summary>The Local Name for this QName. Only the local name.</summary>
		private System.String Localname;
		/// <summary>The Original name, before converting to a QName.</summary>
		private System.String OriginalName;


		/// <summary>
		/// Create a QName with the specified Namespace URI and Local Name.
		/// </summary>
		/// <param name="namespaceURI">The namespace URI for this QName.</param>
		/// <param name="name">The local name for this QName.</param>
		/// <param name="qnameName"> name used in qname</param>
		public QName(System.String namespaceURI, System.String name, System.String qnameName)
		{
			// Only name is checked; namespaceURI and qnameName may be null, and a null namespace
			// means no namespace.
			if (name == null)
				throw new System.ArgumentException("Null value passed to \"name\" parameter of QName(String, String) constructor)");
			this.Namespace = namespaceURI;
			this.Localname = name;
			this.OriginalName = qnameName;
		}


		/// <summary>
		/// Create a QName with the specified Namespace URI and Local Name.
		/// </summary>
		/// <param name="namespaceURI">The namespace URI for this QName.</param>
		/// <param name="name">The local name for this QName.</param>
		public QName(System.String namespaceURI, System.String name) : this(namespaceURI, name, name)
		{
		}
		

		/// <summary>
		/// Create a QName with the name <code>qname</code>. If <code>qname</code>
		/// contains a namespace prefix component, the namespace prefix component is resolved
		/// using <code>context</code>, and the resulting prefix is stored as
		/// the namespace for this QName.  If the name of this QName
		/// does not contain a namespace prefix component, then the namespace
		/// for this QName is null.
		/// </summary>
		/// <param name="qname"> Qualified name to parse.</param>
		/// <param name="context"> Context node to use to resolve the namespace prefix
		/// of <code>qname</code> to a namespace URI.</param>
		public QName(System.String qname, XmlNode context) : this(qname, context, null, false)
		{
		}


		/// <summary>
		/// Create a QName with the name <code>qname</code>. If <code>qname</code>
		/// contains a namespace prefix component, the namespace prefix component is resolved
		/// using <code>context</code>, and the resulting prefix is stored as
		/// the namespace for this QName.  If the name of this QName
		/// does not contain a namespace prefix component, then
		/// <code>targetNamespace</code> is used.
		/// </summary>
		/// <param name="qname"> Qualified name to parse.</param>
		/// <param name="context"> Context node to use to resolve the namespace prefix
		/// of <code>qname</code> to a namespace URI.</param>
		/// <param name="targetNamespace"> targetnamespace to use when no prefix in use.</param>
		public QName(System.String qname, XmlNode context, System.String targetNamespace) : this(qname, context, targetNamespace, true)
		{
		}


		/// <summary> private constructor that implements both constructors using context</summary>
		private QName(System.String qname, XmlNode context, System.String targetNamespace, bool useTargetNamespace)
		{
			if (qname == null)
				throw new System.ArgumentException("Null value passed to \"qname\" parameter of QName(String, Node, String) constructor)");

			OriginalName = qname;
			
			int colon = qname.IndexOf(":");
			// Target namespace applies only when the caller asked for it and the name has no real
			// prefix; a colon at index 0 does not count as a prefix.
			bool useNamespaceContext = useTargetNamespace && (colon <= 0);

			if (!useNamespaceContext)
			{
				System.String prefix;
				if (colon > 0)
				{
					prefix = qname.Substring(0, colon);
					this.Localname = qname.Substring(colon + 1);
				}
				else
				{
					// An empty prefix looks up the default namespace in scope at context.
					prefix = "";
					this.Localname = qname;
				}

				Namespace = XMLUtils.GetNamespaceForNode(context, prefix);

				// An unresolved explicit prefix is an error, but an unresolved default namespace
				// means no namespace.
				if (Namespace == null)
				{
					if (colon > 0)
					{
						throw new UnknownNamespaceException(prefix, qname);
					}
					else
					{
						//assume a default namespace of no namespace when there's no specified prefix
						Namespace = null;
					}
				}
			}
			else
			{
				this.Localname = qname;
				// In this branch context is never consulted, so a default xmlns in scope is
				// ignored in favour of targetNamespace.
				Namespace = targetNamespace;
			}
		}


		/// <summary>
		/// Create a QName with the name <code>qname</code>. If <code>qname</code>
		/// contains a namespace prefix component, the namespace prefix component is resolved
		/// using <code>resolver</code>, and the resulting prefix is stored as
		/// the namespace for this QName.  If the name of this QName
		/// does not contain a namespace prefix component, then the namespace
		/// for this QName is <code>targetNamespace</code>.
		/// </summary>
		/// <param name="qname"> Qualified name to parse.</param>
		/// <param name="resolver"> Resolver to use to resolve the namespace prefix
		/// of <code>qname</code> to a namespace URI.</param>
		public QName(System.String qname, NamespaceResolver resolver, System.String targetNamespace)
		{
			if (qname == null)
				throw new System.ArgumentException("Null value passed to \"qname\" parameter of QName(String, Node, String) constructor)");

			OriginalName = qname;

			int colon;
			if ((colon = qname.IndexOf(":")) > 0)
			{
				System.String prefix = qname.Substring(0, colon);
				this.Localname = qname.Substring(colon+1);
				// The resolver must be non-null only when the name has a prefix; unprefixed names
				// never touch it.
				Namespace = resolver.GetNamespaceForPrefix(prefix);
				if (Namespace == null)
				{
					throw new UnknownNamespaceException(prefix, qname);
				}
			}
			else
			{
				this.Localname = qname;
				// An unprefixed name takes targetNamespace directly, which may be null.
				Namespace = targetNamespace;
			}
		}


		/// <summary>
		/// Create a QName from an XPath object that represents a string or
		/// nodeset.  If a string is passed, the qname string must be
		/// in form "(prefix:)localname" or "(namespace)localname".  If it is
		/// in prefix form, there must be an "xmlns:" declaration for the prefix.  This
		/// is needed because there is no node context passed into the XPathObject.
		/// <para>This applies to the string case only if it is not a literal value.  If the XPath isn't a literal,
		/// i.e. calls a function, then it has to have a nodeset in it to traverse.</para>.
		/// </summary>
		/// <param name="xp"> the XPathObject from which to creat the QName</param>
		/// <exception cref="ArgumentException">if the XPath returns an empty nodeset or cannot be read as a nodeset.</exception> 
		public QName(XPathObject xp)
		{
			// Type codes up to 9 are read as string-like values, and anything higher is read as a
			// node set. The exact split depends on XPathObject's numbering.
			if (xp.GetTypeCode() <= XPathObject.OBJECT)
			{
				OriginalName = xp.AsString();
				// Clark notation "{uri}local" is parsed without a context; any other string is
				// taken whole as a local name with a null namespace, even if it contains a colon.
				if (OriginalName.Length == 0 || OriginalName[0] != '{')
				{
					this.Localname = OriginalName;
				}
				else
				{
					int closebrace = OriginalName.IndexOf('}');
					if (closebrace < 0)
					{
						throw new System.ArgumentException("Invalid QName: " + OriginalName);
					}
					else
					{
						// For "{urn:a}b", closebrace is 6, so Namespace is "urn:a" and Localname
						// is "b".
						this.Namespace = OriginalName.Substring(1, closebrace - 1);
						this.Localname = OriginalName.Substring(closebrace + 1);
					}
				}
			}
			else
			{
				BrileRix.DOM.NodeIterator iter;
				try
				{
					iter = xp.AsNodeSet();
				}
				catch (System.Xml.Xsl.XsltException e)
				{
					// The XSLT error is rethrown as ArgumentException so callers handle a single
					// exception type; the stack trace is not carried over.
					throw new System.ArgumentException(e.Message);
				}

				// Only the first node in the set is used; the rest are ignored.
				XmlNode n = iter.NextNode();
				if (n == null)
				{
					throw new System.ArgumentException("empty nodeset");
				}

				OriginalName = XMLUtils.GetNodeString(n);

				// LastIndexOf is used here, unlike the other constructors, so "a:b:c" gives prefix
				// "a:b". A leading colon still counts as a prefix separator, which produces an
				// empty prefix.
				int colon = OriginalName.LastIndexOf(':');
				if (colon < 0)
				{
					this.Localname = OriginalName;
				}
				else
				{
					System.String prefix = OriginalName.Substring(0, colon);

					//Resolve namespace based on xmlns:prefix or the default namespace
					this.Namespace = XMLUtils.GetNamespaceForNode(n, prefix);
					if (this.Namespace == null)
					{
						throw new UnknownNamespaceException(prefix, OriginalName);
					}
					this.Localname = OriginalName.Substring(colon + 1);
				}
			}
		}


		/// <summary>
		/// Create a QName from an XPath object that represents a node.  The qname string must be
		/// in form "(prefix:)localname".  If it is in prefix form, there must be an "xmlns:" 
		/// declaration for the prefix.  This applies to the node
		/// case only if it is not a literal value.  LIteral nodesets are disallowed.  If the XPath isn't a literal,
		/// i.e. calls a function, then it has to have a nodeset in it to traverse.
		/// </summary>
		/// <param name="node"> XML node from which to create a QName.</param>
		/// <exception cref="ArgumentException">if the node provided has an error resolving the name</exception> 
		public QName(XmlNode node) : this (XMLUtils.GetNodeString(node), node)
		{
		}


		/// <summary>
		/// Create a QName with the name <code>qname</code>. If <code>qname</code>
		/// contains a namespace prefix component, the namespace prefix component is resolved
		/// using <code>context</code>, and the resulting prefix is stored as
		/// the namespace for this QName.  If the name of this QName
		/// does not contain a namespace prefix component, then the namespace
		/// for this QName is null. The error list is used to convert the exception
		/// to an error.
		/// </summary>
		/// <param name="qname"> Qualified name to parse.</param>
		/// <param name="context"> Context node to use to resolve the namespace prefix
		/// of <code>qname</code> to a namespace URI.</param>
		/// <param name="errs"> ErrorList where constructor errors are reported</param>
		public static QName Create(System.String qname, XmlNode context, ErrorList errs)
		{
			// Returns null instead of throwing when the prefix is unknown; other exceptions such
			// as ArgumentException still propagate.
			QName q = null;
			try
			{
				q = new QName(qname, context);
			}
			catch(UnknownNamespaceException unse)
			{
				// The report is tied to context so the error points at the node that held the
				// name.
				errs.ReportError(ErrorList.ERROR, context, null, "{0}", new object[] { unse.Message });
			}

			return q;
		}


		/// <summary>
		/// Create a QName with the name <code>qname</code>. If <code>qname</code>
		/// contains a namespace prefix component, the namespace prefix component is resolved
		/// using <code>context</code>, and the resulting prefix is stored as
		/// the namespace for this QName.  If the name of this QName
		/// does not contain a namespace prefix component, then
		/// <code>targetNamespace</code> is used.  The error list is used to 
		/// convert the exception to an error.
		/// </summary>
		/// <param name="qname"> Qualified name to parse.</param>
		/// <param name="context"> Context node to use to resolve the namespace prefix
		/// of <code>qname</code> to a namespace URI.</param>
		/// <param name="targetNamespace"> targetnamespace to use when no prefix in use.</param>
		public static QName Create(System.String qname, XmlNode context, System.String targetNamespace, ErrorList errs)
		{
			// Same contract as the overload above: null on an unknown prefix, after the error has
			// been reported.
			QName q = null;
			try
			{
				q = new QName(qname, context, targetNamespace);
			}
			catch(UnknownNamespaceException unse)
			{
				errs.ReportError(ErrorList.ERROR, context, null, "{0}", new object[] { unse.Message });
			}

			return q;
		}

		#endregion


		/// <summary>
		/// Get the namespace URI of this QName.
		/// </summary>
		/// <returns>This QName's namespace URI</returns>
		public virtual System.String GetNamespace()
		{
			return Namespace;
		}


		/// <summary>
		/// Get the local name of this Qname.
		/// </summary>
		/// <returns>This QName's local name. Not the qualified local name (not prefixed).</returns>
		public virtual System.String GetLocalname()
		{
			return Localname;
		}


		#region Object.* methods

		/// <summary>
		/// Determines if another object is equal to this one. Only true for other QNames
		/// with the same namespace and local names.
		/// </summary>
		/// <param name="other">Object to test for equality to this one.</param>
		/// <returns>True if the other object is a QName and has the same namespace
		/// and local name as this QName.</returns>
		public override bool Equals(System.Object other)
		{
			// Namespace and local name decide equality; the original spelling and prefix are
			// ignored, so "a:x" and "b:x" bound to the same URI are equal.
			if ((other == null) || !(other is QName))
				return false;

			QName qn = (QName)other;
			if (((this.Namespace == null) && (qn.Namespace != null)) || 
				((this.Namespace != null) && !this.Namespace.Equals(qn.Namespace)))
				return false;
			
			return Localname.Equals(qn.Localname);
		}
	

		/// <summary>
		/// Get the hash code for this object. Returns the local name's hashcode plus
		/// the namespace's hashcode if applicable.
		/// </summary>
		/// <returns>A hash code value for this object.</returns>
		public override int GetHashCode()
		{
			// Must stay consistent with Equals, which also ignores OriginalName.
			System.Int32 hash = Localname.GetHashCode();
			return ((this.Namespace != null) ? hash + this.Namespace.GetHashCode() : hash);
		}
		

		/// <summary>
		/// Compares this object to another object. If the other is also a QName, compare them,
		/// else, throw an ArgumentException.
		/// </summary>
		/// <param name="other">Another object, must be a QName.</param>
		/// <returns>-1, 0, or 1 as a Qname is less, equal or greater than the other Object.</returns>
		public virtual int CompareTo(System.Object other)
		{
			if ((other == null) || !(other is QName))
			{
				System.String msg;
				if (other == null)
					msg = "Illegal null parameter passed to com.brilerix.util.xml.QName.compareTo(Object)";
				else
					msg = "Illegal " + other.GetType().FullName + " parameter passed to com.brilerix.util.xml.QName.compareTo(Object). The parameter must be a QName";
				throw new System.ArgumentException(msg);
			}
			
			QName qn = (QName)other;
			// A null namespace sorts before any non-null one.
			if ((this.Namespace == null) && (qn.Namespace != null))
			{
				return -1;
			}
			if ((this.Namespace != null) && (qn.Namespace == null))
			{
				return 1;
			}
			int nsres;
			// StringSorter is used instead of ordinal comparison, so the order follows that
			// sorter's rules.
			if (this.Namespace != null && (nsres = BrileRix.Util.StringSorter.Sorter.Compare(this.Namespace, qn.Namespace)) != 0)
			{
				return nsres;
			}
			return BrileRix.Util.StringSorter.Sorter.Compare(Localname, qn.Localname);
		}
		

		/// <summary>
		/// Convert this QName to a String.
		/// </summary>
		/// <returns>The QName as a string.</returns>
		public override System.String ToString()
		{
			if (this.Namespace != null)
			{
				// This is not a parseable QName, because the URI's own colons make it ambiguous.
				// Use ToTraxString for a round-trippable form.
				return this.Namespace + ":" + Localname;
			}
			return Localname;
		}
		

		/// <summary>
		/// Convert this QName to a String as it would appear in a transform if QName values were
		/// passed.  For example, <code>xsl:apply-templates(xsl:Proxy, "{http://brilerix.com/ns}post")</code>.
		/// </summary>
		/// <returns>Conveted QName as a string of form {namespace}localname.</returns>
		public virtual System.String ToTraxString()
		{
			if (this.Namespace != null)
			{
				// The {uri}local form is what the XPathObject constructor parses back.
				return '{' + this.Namespace + '}' + Localname;
			}
			return Localname;
		}

		#endregion


		/// <summary>Get the original name used to create this QName.</summary>
		/// <returns>original name in form (prefix:)localname or {namespace}localname</returns>
		public virtual System.String GetOriginalName()
		{
			// May be null when the three-argument constructor was given a null qnameName.
			return OriginalName;
		}


		/// <summary>
		/// Returns the fullname of this element. If there is <code>this.Namespace != null</code>,
		/// the fullname is is <code>"this.Namespace":this.Localname</code>, otherwise it is
		/// simply <code>this.Localname</code>.
		/// </summary>
		public virtual System.String GetFullname()
		{
			if (this.Namespace != null)
			{
				return this.Namespace + ":" + Localname;
			}
			return Localname;
		}


		/// <summary>
		/// Create a QName in the SOAP envelope namespace for
		/// SOAP fault subelements.
		/// </summary>
		/// <param name="local">Name of the subelement.</param>
		/// <returns>The new QName for the subelement.</returns>
		public static QName SoapFaultQName(System.String local)
		{
			// The SOAP 1.1 envelope namespace is used even for SOAP 1.2 messages.
			return new QName(BrileRix.Xmlaccess.Xml.Namespace.SOAP_ENV, local);
		}


		#region Class UnknownNamespaceException

		/// <summary>
		/// Exception thrown by the namespace prefix resolution functions when there
		/// is no prefix declaration.
		/// </summary>
		[Serializable]
		public class UnknownNamespaceException : System.Exception
		{
			private System.String Prefix;
			private System.String Qname;


			internal UnknownNamespaceException(System.String prefix, System.String qname) : 
				base("Unknown namespace prefix \"" + prefix + "\" in qualified name \"" + qname + "\".")
			{
				Prefix = prefix;
				Qname = qname;
			}


			/// <summary>
			/// Returns the prefix component of the qname with which this error is associated.
			/// </summary>
			public virtual System.String GetPrefix()
			{
				return Prefix;
			}


			/// <summary>
			/// Returns the qname recieving the exception.
			/// </summary>
			public virtual System.String GetQname()
			{
				return Qname;
			}
		}


		#endregion
	}


	#endregion
}
