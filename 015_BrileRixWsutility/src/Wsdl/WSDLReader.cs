namespace BrileRix.Wsutility.Wsdl{
    using System;
    using System.Xml;

    /// <summary>A class for reading WSDL files and accessing information.</summary>
    public class WSDLReader
    {
    	public const string COMPONENT = "com.brilerix.WSDLReader";


    	/// <summary>
    	/// WSDLFileException is the base for the authentication and schema exceptions, so catching
    	/// it also catches both of those.
    	/// </summary>
    	[Serializable]
    	public class WSDLFileException : System.Exception
    	{
    		internal WSDLFileException(string msg) : base(msg)
    		{
    		}
    	}

    	[Serializable]
    	public class WSDLAuthException : WSDLReader.WSDLFileException
    	{
    		internal WSDLAuthException(string msg) : base(msg)
    		{
    		}
    	}

    	[Serializable]
    	public class WSDLSchemaException : WSDLReader.WSDLFileException
    	{
    		internal WSDLSchemaException(string msg) : base(msg)
    		{
    		}
    	}

    	/// <summary>
    	/// This resolver opens each URI for this reader, applying its credentials to http and
    	/// https. Failures leave through the interface only as IOException.
    	/// </summary>
    	internal class CredentialFinder : BrileRix.XmlSchema.XSUriFinder
    	{

    		/// <summary>
    		/// Returns an open stream for the URI, or throws. A WSDLFileException is always carried
    		/// inside a WrappedWSDLException.
    		/// </summary>
    		public virtual BrileRix.Framework.IO.JInputStream GetInputStream(string uriString)
    		{
    			BrileRix.Framework.IO.JInputStream @in = null;
    			try
    			{
    				System.UriBuilder uri = new System.UriBuilder(uriString);
    				string protocol = uri.Scheme;
    				if ((BrileRix.Framework.Lang.StringSupport.EqualsIgnoreCase("http", protocol) ||
                        BrileRix.Framework.Lang.StringSupport.EqualsIgnoreCase("https", protocol)))
    				{
    					BrileRix.Framework.Net.JUri juri = BrileRix.Util.UriBuilderSupport.GetJUri(uri);
    					@in = WSDLCredHelper.GetWsdlStream(juri, outerInstance.M_credentials);
    				}
    				else if (outerInstance.M_credentials != null)
    				{
    					string msg = WSDLReader.TxtMgr.GetFormatted("protocol-not-http", protocol);
    					throw new WrappedWSDLException(new WSDLReader.WSDLFileException(msg));
    				}
    				else
    				{
    					BrileRix.Framework.Net.JUrl url = new BrileRix.Framework.Net.JUrl(uriString);
    					@in = url.OpenStream();
    				}
    			}
    			catch (System.IO.IOException)
    			{
    				throw;
    			}
    			catch (WSDLReader.WSDLFileException e)
    			{
    				throw new WrappedWSDLException(e);
    			}
    			catch (Exception e)
    			{
    				throw new WrappedWSDLException(new WSDLReader.WSDLFileException(WSDLReader.TxtMgr.GetFormatted("io-exception", new object[] { uriString, e })));
    			}
                return @in;
    		}

    		private WSDLReader outerInstance;
    		internal CredentialFinder(WSDLReader enclosingInstance)
    		{
    			this.outerInstance = enclosingInstance;
    		}

    	}

        /// <summary> An IOException that wraps a WSDLFileException so that it can pass
    	/// through the XSUriFinder interface. The wrapped exception is unwrapped
    	/// by the reader.
    	/// </summary>
        [Serializable]
        internal class WrappedWSDLException : System.IO.IOException
    	{
    		/// <summary>
    		/// The message and text of the wrapper come from the wrapped exception, so logs show
    		/// the WSDL error and not the IO wrapper.
    		/// </summary>
    		public override string Message
    		{
    			get
    			{
    				return M_wsdlException.Message;
    			}

    		}
    		internal WSDLFileException M_wsdlException;

    		internal WrappedWSDLException(WSDLFileException we)
    		{
    			this.M_wsdlException = we;
    		}

    		public override string ToString()
    		{
    			return M_wsdlException.ToString();
    		}

    		/// <summary>Returns the wrapped WSDLFileException object for this exception. </summary>
    		/// <returns> The wrapped WSDLFileException.
    		/// </returns>
    		internal virtual WSDLFileException GetWrappedException()
    		{
    			return M_wsdlException;
    		}
    	}

    	/// <summary>Constructor. </summary>
    	public WSDLReader()
    	{
            _AP_Init();
    	}


    	/// <summary>Read WSDL document with the default options </summary>
    	/// <param name="fileName">File name that contains the WSDL document.
    	/// </param>
        /// <exception cref="WSDLFileException">When WSDLReader had an error reading or parsing the
    	/// WSDL file. Or if there was an error reading or parsing a schema file
    	/// found in the WSDL.
    	/// </exception>
    	/// <exception cref="System.InvalidOperationException">If this is the second time read method has been called
    	/// </exception>
    	public virtual void Read(string fileName)
    	{
    		lock (this)
    		{
    			CheckRead();
    			BrileRix.Framework.IO.JFile rfile = new BrileRix.Framework.IO.JFile(fileName);
    			BrileRix.Framework.IO.JFileInputStream fin = new BrileRix.Framework.IO.JFileInputStream(rfile);
    			BrileRix.Framework.Net.JUrl baseURL = null;
    			try
    			{
    				// The file path is turned into a canonical URI so that relative import
    				// locations resolve against the file's folder. If the conversion fails, the
    				// base stays null and import locations are treated as absolute.
    				baseURL = new BrileRix.Framework.Net.JUrl(BrileRix.Util.UriUtil.PathToCanonicalUri(fileName));
    			}
    			catch (System.UriFormatException)
    			{
    				baseURL = null;
    			}
    			CreateDocumentInstance((BrileRix.Framework.IO.JInputStream)fin, fileName, baseURL);
    		}
    	}

    	/// <summary>Read WSDL document and imported WSDL and schema files with the default
    	/// options </summary>
    	/// <param name="wsdlFile">URL of the file that contains the WSDL document.
    	/// </param>
        /// <exception cref="WSDLFileException">When WSDLReader had an error reading or parsing the
    	/// WSDL file. Or if there was an error reading or parsing a schema file
    	/// found in the WSDL.
    	/// </exception>
    	/// <exception cref="System.InvalidOperationException">If this is the second time read method has been called
    	/// </exception>
    	public virtual void Read(BrileRix.Framework.Net.JUrl wsdlFile)
    	{
    		lock (this)
    		{
    			CheckRead();
    			string errMsg = null;
    			BrileRix.Framework.IO.JInputStream @in = null;
    			// The credential finder is created lazily, and only if no finder has been set. A
    			// finder set through SetUriFinder is used as it is, and the credentials are then
    			// ignored here.
    			if (M_finder == null)
    				M_finder = new CredentialFinder(this);
    			try
    			{
    				@in = M_finder.GetInputStream(wsdlFile.ToString());
    			}
    			catch (WrappedWSDLException e)
    			{
    				// Unwraps the WSDLFileException carried through the finder interface, so
    				// callers see the original message and type, such as an authentication or
    				// protocol error.
    				throw e.GetWrappedException();
    			}
    			catch (Exception e)
    			{
    				errMsg = WSDLReader.TxtMgr.GetFormatted("io-exception", new object[] { wsdlFile.ToString(), e });
    				throw new WSDLFileException(errMsg);
    			}
    			CreateDocumentInstance(@in, wsdlFile.ToString(), wsdlFile);
    		}
    	}

    	/// <returns> An XSUriFinder that uses the credentials of this reader.
    	/// </returns>
    	public virtual BrileRix.XmlSchema.XSUriFinder GetCredentialFinder()
    	{
    		return new CredentialFinder(this);
    	}

    	/// <summary>Processes the specified document instance which holds a WSDL document
    	/// with the default options</summary>
    	/// <param name="doc">The wsdl document instance to parse.
    	/// </param>
    	/// <param name="fileName">Name of the document (used in error messages)
    	/// </param>
        /// <exception cref="WSDLFileException">When WSDLReader had an error reading or parsing the
    	/// WSDL file. Or if there was an error reading or parsing a schema file
    	/// found in the WSDL.
    	/// </exception>
    	/// <exception cref="System.InvalidOperationException">If this is the second time a read method has been called
    	/// </exception>
    	public virtual void Read(BrileRix.Xmlaccess.DocumentInstance doc, string fileName)
    	{
    		lock (this)
    		{
    			CheckRead();
    			ReadDocumentInstance(doc, fileName, null);
    		}
    	}

    	/// <summary> Read all the WSDL and Schema files from the collection with the default options.
    	/// The collection holds an ap:wsdl element with the WSDL text and its url,
    	/// followed by an ap:files element used to resolve imports and includes.
    	/// </summary>
    	/// <param name="collection">A DOM node holding the collection
    	/// </param>
    	/// <param name="docName">The name of the collection document (for use in error messages)
    	/// </param>
        /// <exception cref="WSDLFileException">When WSDLReader had an error reading or parsing the
    	/// WSDL file. Or if there was an error reading or parsing a schema file
    	/// found in the WSDL.
    	/// </exception>
    	/// <exception cref="System.InvalidOperationException">If this is the second time read method has been called
    	/// </exception>
    	public virtual void ReadCollection(XmlElement collection, string docName)
    	{
    		lock (this)
    		{
    			CheckRead();
    			// ReadCollection installs its own finder over the ap:files element. Collecting
    			// includes replaces the finder for schema loading, which would bypass the
    			// collection, so the two are not allowed together.
    			if (M_collectIncludes)
    			{
    				throw new System.InvalidOperationException("WSDLReader.readCollection can not be used after setCollectIncludes has been called.");
    			}
    			// The expected layout is ap:wsdlCollection, then ap:wsdl as its first child
    			// element, then ap:files as the next sibling element. Anything else is rejected as
    			// an argument error before any parsing.
    			if (!BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(collection, "http://namespace.brilerix.com/amf", "wsdlCollection"))
    			{
                    throw new System.ArgumentException("Argument to readCollection is named '" + collection.Name + "'. Expected starting element named ap:wsdlCollection");
    			}
    			System.Xml.XmlElement wsdl_i = BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(collection);
    			if (wsdl_i == null)
    			{
                    throw new System.ArgumentException("Missing child ap:wsdl for a wsdl collection.");
    			}
    			if (!BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(wsdl_i, "http://namespace.brilerix.com/amf", "wsdl"))
    			{
                    throw new System.ArgumentException("Unexpected child " + wsdl_i.Name + "' for wsdlCollection. Expected child element named ap:wsdl");
    			}
    			BrileRix.Framework.Net.JUrl baseURL = null;
    			try
    			{
    				// The url attribute becomes the base for resolving relative imports against
    				// the entries in ap:files. If the attribute is missing, GetAttribute yields an
    				// empty string, and the URL constructor decides what happens with it.
    				baseURL = new BrileRix.Framework.Net.JUrl(wsdl_i.GetAttribute("url"));
    			}
    			catch (System.UriFormatException)
    			{
    				throw new System.ArgumentException("Malformed URL '" + wsdl_i.GetAttribute("url") + "' in wsdl element of wsdlCollection.");
    			}
    			System.Xml.XmlElement files = BrileRix.Xmlaccess.Xml.DOM.GetNextElement(wsdl_i);
    			if (files == null)
    			{
    				throw new System.ArgumentException("Missing child ap:files for a wsdl collection.");
    			}
    			if (!BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(files, "http://namespace.brilerix.com/amf", "files"))
    			{
                    throw new System.ArgumentException("Unexpected child " + files.Name + "' for wsdlCollection. Expected child element named ap:files");
    			}

    			// The finder has to be installed before parsing, because imports are resolved
    			// while the definitions are read.
    			SetUriFinder(new WSDLCollectionFinder(files));
    			
    			// The WSDL text is parsed from the element's string content, not from a stream.
    			CreateDocumentInstance(BrileRix.Xmlaccess.Xml.DOM.GetText(wsdl_i), docName, baseURL);
    			return;
    		}
    	}

    	/// <summary>Convenience method to get definitions from normal and imported wsdls </summary>
    	/// <param name="element">Definitions element </param>
    	/// <param name="namespace">target namespace of the import
    	/// </param>
    	/// <param name="baseURL">base URL for relative file names
    	/// </param>
    	protected internal virtual void ReadDefinitions(System.Xml.XmlElement element, string @namespace, bool isImport, BrileRix.Framework.Net.JUrl baseURL)
    	{
            System.Xml.XmlNode xmlnode = null;
    		BrileRix.DOM.NodeIterator ni;

    		// Imported documents skip the wsdl:definitions check, so an import whose root has
    		// another name is still scanned for schemas and definitions.
    		if (!(isImport || "definitions".Equals(element.LocalName) && WSDL_URI.Equals(BrileRix.DOM.NodeSupport.GetNamespaceURI(element))))
    		{
    			ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, element, null, "not-definition-element", element.Name);
    			return ;
    		}

    		TargetNamespace = XMLUtil.GetTextAttr(element, "targetNamespace");
            // The leading "//" makes the search start from the document root, not from this
            // element, so every xsd:schema in the document is taken, wherever it sits. Each one is
            // mapped to the base URL of the document it came from.
            ni = XMLUtil.GetNodeIterator(element, "//xsd:schema", new string[] { "wsdl", WSDL_URI, "xsd", XSD_SCHEMA });
            // The iterator may be null, which is treated the same as finding no nodes.
            while (ni != null && (xmlnode = ni.NextNode()) != null)
    		{
    			OrderedSchemata.Add(xmlnode);
    			Schemata.Put(xmlnode, baseURL);
    		}

    		System.Xml.XmlElement elm;
    		// Imports are processed before this document's own messages, port types, bindings and
    		// services. Because of that, a local definition with the same qualified name replaces
    		// the imported one in the maps.
    		ni = XMLUtil.GetNodeIterator(element, "child::wsdl:import", new string[] { "wsdl", WSDL_URI });
    		while (ni != null && (xmlnode = ni.NextNode()) != null)
    		{
    			elm = (System.Xml.XmlElement) xmlnode;
    			ProcessImport(elm, baseURL);
    		}

    		ni = XMLUtil.GetNodeIterator(element, "child::wsdl:message", new string[] { "wsdl", WSDL_URI });
    		while (ni != null && (xmlnode = ni.NextNode()) != null)
    		{
    			elm = (System.Xml.XmlElement) xmlnode;
    			Message msg = new Message(this, elm);
    			Messages.Put(msg.GetName(), msg);
    		}

    		ni = XMLUtil.GetNodeIterator(element, "child::wsdl:portType", new string[] { "wsdl", WSDL_URI });
    		while (ni != null && (xmlnode = ni.NextNode()) != null)
    		{
    			elm = (System.Xml.XmlElement) xmlnode;
    			PortType pType = new PortType(this, elm);
    			PortTypes.Put(pType.GetName(), pType);
    		}

    		ni = XMLUtil.GetNodeIterator(element, "child::wsdl:binding", new string[] { "wsdl", WSDL_URI });
    		while (ni != null && (xmlnode = ni.NextNode()) != null)
    		{
    			elm = (System.Xml.XmlElement) xmlnode;
    			Binding bind = new Binding(this, elm);
    			Bindings.Put(bind.GetName(), bind);
    		}

    		ni = XMLUtil.GetNodeIterator(element, "child::wsdl:service", new string[] { "wsdl", WSDL_URI });
    		while (ni != null && (xmlnode = ni.NextNode()) != null)
    		{
    			elm = (System.Xml.XmlElement) xmlnode;
    			Service serv = new Service(this, elm);
    			Services.Put(serv.GetName(), serv);
    		}
    	}

    	private void ProcessImport(System.Xml.XmlElement elm, BrileRix.Framework.Net.JUrl baseURL)
    	{
    		string @namespace = XMLUtil.GetTextAttr(elm, "namespace");
    		string location = XMLUtil.GetTextAttr(elm, "location");

    		BrileRix.Xmlaccess.DocumentInstance importedDocI = null;
    		BrileRix.Framework.Net.JUrl url = null;
    		try
    		{
    			// A location relative to a null base has to be absolute. Otherwise the URL
    			// constructor throws, and this is reported as malformed-location.
    			if (baseURL != null)
    				url = new BrileRix.Framework.Net.JUrl(baseURL, location);
    			else
    				url = new BrileRix.Framework.Net.JUrl(location);
    		}
    		catch (System.UriFormatException e)
    		{
    			ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, elm, e, "malformed-location", location);
    			return ;
    		}

    		try
    		{
    			BrileRix.Framework.IO.JInputStream _in;
    			// Without a finder the import is opened directly, and no credentials are used.
    			if (M_finder == null)
    			{
    				_in = url.OpenStream();
    			}
    			else
    			{
    				_in = M_finder.GetInputStream(url.ToString());
    			}

    			importedDocI = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(_in, false);
    		}
    		catch (System.IO.IOException e)
    		{
    			ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, elm, e, "import-io-error", location);
    			return ;
    		}
    		catch (System.Xml.XmlException e)
    		{
    			ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, elm, e, "import-parse-error", location);
    		}

    		if (importedDocI == null)
    		{
    			ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, elm, null, "import-error", location);
    		}
    		else
    		{
    			// ReadDefinitions overwrites TargetNamespace with the imported document's own
    			// targetNamespace, so the outer value is saved here and restored after. Without
    			// the restore, later names and GetService(string) in the importing document would
    			// be scoped to the imported namespace.
    			string oldNS = TargetNamespace;
    			// The URL of the import becomes the base for anything the imported document refers
    			// to, so nested relative locations resolve against the imported file rather than
    			// the top-level one.
    			ReadDefinitions(importedDocI.GetDOM().DocumentElement, @namespace, true, url);
    			TargetNamespace = oldNS;

    			// Only imported WSDL documents are recorded here. Schema documents are recorded by
    			// the CollectorFinder during schema loading.
    			if (M_collectIncludes)
    			{
    				WSDLInclude elt = new WSDLInclude(url, importedDocI);
    				M_includes.Add(elt);
    			}
    		}
    	}

    	private void EnsureSchemaLoaded()
    	{
    		if (!SchemaLoaded)
    		{
    			BrileRix.XmlSchema.XSUriFinder finder = M_finder;
    			if (M_collectIncludes)
    			{
    				// With include collection on, schema locations are resolved through a finder
    				// over M_includes, and any finder set by the caller is not used for schemas.
    				finder = new CollectorFinder(M_includes);
    			}
    			try
    			{
    				// The schema factory returns a map keyed by target namespace. All schema
    				// elements are loaded together with their base URLs, so cross-schema
    				// references can be resolved.
    				BrileRix.Framework.Util.IJMap map = BrileRix.XmlSchema.XSSchemaFactory.Load((BrileRix.Framework.Util.IJMap)Schemata, finder);
    				BrileRix.Framework.Util.IJIterator i = map.EntrySet().Iterator();
    				while (i.HasNext())
    				{
    					BrileRix.Framework.Util.IJMap_Entry me = (BrileRix.Framework.Util.IJMap_Entry) i.Next();
    					string @namespace = (string) me.GetKey();
    					// Schemas without a target namespace are stored under the WSDL's
    					// targetNamespace. A later schema with no namespace replaces an earlier
    					// one under the same key.
    					if (@namespace == null || @namespace.Length == 0)
    					{
    						@namespace = TargetNamespace;
    					}
    					BrileRix.XmlSchema.XSSchema schema = (BrileRix.XmlSchema.XSSchema) me.GetValue();
    					Schemas.Put(@namespace, schema);
    				}
    			}
    			catch (System.Exception e)
    			{
    				SchemaLoadFailed = true;
    				throw new WSDLSchemaException("The WSDL file in " + M_wsdlFileName + " had schema errors, so you can not use any schema methods of WSDLReader:" + e);
    			}
    			SchemaLoaded = true;
    		}
    		else
    		{
    			if (SchemaLoadFailed)
    			{
    				throw new System.InvalidOperationException("The WSDL file in " + M_wsdlFileName + " had schema errors, so you can not use any schema methods of WSDLReader.");
    			}
    		}
    	}

    	private void CollectSchema()
    	{
    		BrileRix.XmlSchema.XSUriFinder finder = M_finder;
    		if (M_collectIncludes)
    		{
    			finder = new CollectorFinder(M_includes);
    		}
    		else if (finder == null)
    		{
    			// no finder and not collect is ok, we just ignore the schema
    			return ;
    		}
    		
    		BrileRix.Xmlaccess.XPathExpression expr;
            BrileRix.Xmlaccess.NamespaceMap map;
			map = new BrileRix.Xmlaccess.NamespaceMap();
			map.Add("xsd", XSD_SCHEMA);
			try
			{
				// One XPath union gathers the schemaLocation attributes of import, include and
				// redefine in a single pass over each schema.
				expr = BrileRix.Xmlaccess.XPathExpressionFactory.Create("//xsd:import/@schemaLocation" + "|" + "//xsd:include/@schemaLocation" + "|" + "//xsd:redefine/@schemaLocation", (BrileRix.Xmlaccess.NamespaceResolver)map);
			}
			catch (System.Exception e)
			{
				// The expression is a fixed string, so a failure to build it is not treated as an
				// input error.
				throw new System.SystemException("Unexpected exception : " + e);
			}

			// The set holds every schema URL already followed, as a string. It is shared by all
			// schemas and across recursion, so each location is fetched once and include cycles
			// end.
			BrileRix.Framework.Util.JTreeSet added = new BrileRix.Framework.Util.JTreeSet();

			BrileRix.Framework.Util.IJIterator it = Schemata.EntrySet().Iterator();

            while (it.HasNext())
            {
                BrileRix.Framework.Util.IJMap_Entry me = (BrileRix.Framework.Util.IJMap_Entry)it.Next();
                System.Xml.XmlElement schm = (System.Xml.XmlElement)me.GetKey();
                BrileRix.Framework.Net.JUrl burl = (BrileRix.Framework.Net.JUrl)me.GetValue();
                FollowSchemaIncludes(M_docInst, expr, finder, burl, schm, added);
            }
		}

    	private void FollowSchemaIncludes(BrileRix.Xmlaccess.DocumentInstance doc, BrileRix.Xmlaccess.XPathExpression expr, BrileRix.XmlSchema.XSUriFinder finder, BrileRix.Framework.Net.JUrl baseURL, System.Xml.XmlElement schemaElm, BrileRix.Framework.Util.JTreeSet uris)
    	{
    		BrileRix.DOM.NodeIterator ni;
    		// baseString is used for error messages. It is changed to each location as it is
    		// reached, so a failure names the document being read.
    		string baseString = baseURL == null ? null : baseURL.ToString();
    		try
    		{
    			ni = doc.Evaluate(expr, schemaElm).AsNodeSet();
                System.Xml.XmlNode n = null;
    			while ((n = ni.NextNode()) != null)
    			{
    				baseString = n.Value;
    				BrileRix.Framework.Net.JUrl url = baseURL;
    				if (baseURL != null)
    				{
    					url = new BrileRix.Framework.Net.JUrl(baseURL, baseString);
    					baseString = url.ToString();
    				}
    				
    				if (!uris.Contains(baseString))
    				{
                        uris.Add(baseString);
                        // The doc parameter is rebound, so the rest of the loop evaluates against
                        // the new document. The recursion then uses the URL of the fetched
                        // document as the base for its own locations.
                        doc = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(finder.GetInputStream(baseString),false);
                        FollowSchemaIncludes(doc, expr, finder, url, doc.GetDOM().DocumentElement, uris);
    				}
    			}
    		}
            catch (System.Xml.XmlException e)
            {
                throw new WSDLSchemaException("Error '" + e + "' parsing schema document " + baseString);
            }
    		catch (System.IO.IOException e)
    		{
                throw new WSDLSchemaException("Error '" + e + "' reading schema document " + baseString);
    		}
    		catch (System.Xml.Xsl.XsltException e)
    		{
                throw new WSDLSchemaException("Error evaluating XPath to get schema files " + e);
    		}
    	}

    	/// <summary>Get a DOM representation of the WSDL document. If you just want
    	/// to pass the WSDL as a string to another routine, you should
    	/// call the <code>getStringDOM</code> method on the DocumentInstance
    	/// to avoid any Unicode errors.
    	/// </summary>
        /// <returns> A <code>DocumentInstance</code> DocumentInstance of the WSDL
    	/// document.
    	/// </returns>
    	public virtual BrileRix.Xmlaccess.DocumentInstance GetDocumentInstance()
    	{
    		// The document is only returned once reading has started and, after a finished read,
    		// only if no errors were logged.
    		CheckErrors();
    		return M_docInst;
    	}

    	/// <summary> Get the set of xsd:schema elements in the WSDL files.
    	/// </summary>
    	/// <returns>A <code>Collection</code> of <code>System.Xml.XmlElement</code> objects.
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJCollection GetSchemaElements()
    	{
    		CheckErrors();
    		// The live key set is returned, not a copy.
    		return Schemata.KeySet();
    	}


    	/// <summary> Return the set of schema elements in the order they occur in the WSDL file.
    	/// </summary>
        /// <returns>A <code>List</code> of <code>System.Xml.XmlElement</code> objects.
    	/// </returns>
    	public virtual BrileRix.Framework.Util.JArrayList GetOrderedSchemaElements()
    	{
    		CheckErrors();
    		// The live list is returned. Its order is document order, with imported documents'
    		// schemas appearing where their imports were processed.
    		return OrderedSchemata;
    	}

    	/// <returns> A map from XML element to the url of the schema
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJMap GetSchemaMap()
    	{
    		CheckErrors();
    		return Schemata;
    	}

    	/// <summary> Get a collection of all of the XSSchema objects in the WSDL files.
    	/// This operation also ensures that the schemas are parsed and error
    	/// checked.
    	/// 
    	/// </summary>
    	/// <returns>A <code>Collection</code> of <code>XSSchema</code> objects keyed by
    	/// target namespace.</returns>
        /// <exception cref="WSDLSchemaException">When this method is called and
    	/// the schema files had errors.
        /// </exception>
    	public virtual BrileRix.Framework.Util.IJMap GetSchemas()
    	{
    		CheckErrors();
    		EnsureSchemaLoaded();
    		// A copy is returned, so callers cannot change the reader's schema map.
    		return new BrileRix.Framework.Util.JHashMap(Schemas);
    	}

    	/// <summary>Get the schema in this WSDL with the indicated targetNamespace.
    	/// If the namespace is the XML schema namespace, this method returns the
    	/// schema the WSDL defines for it, or the default XSSchema object with all
    	/// the XML schema simple and complex types defined. If you specify a null
    	/// targetNamespace, it returns the schema with this WSDL's targetNamespace
    	/// attribute.
    	/// </summary>
    	/// <param name="namespace">The target namespace of the defined schema
    	/// </param>
    	/// <returns> An XSSchema object corresponding to the definition of the
    	/// namespace in the WSDL, or null if there is no such definition.
    	/// </returns>
    	/// <exception cref="WSDLSchemaException">If the schema files has parsing or
    	/// semantic errors.
    	/// </exception>
    	public virtual BrileRix.XmlSchema.XSSchema GetSchema(string @namespace)
    	{
    		CheckErrors();
    		EnsureSchemaLoaded();
    		BrileRix.XmlSchema.XSSchema schema = null;
    		
    		// The schema namespace is compared without regard to case. When any schema was loaded,
    		// the first value the map's iterator yields is returned. Only when no schemas exist is
    		// the built-in default returned.
    		if (BrileRix.Framework.Lang.StringSupport.EqualsIgnoreCase(XSD_SCHEMA, @namespace))
    		{
    			if (Schemas.Size() > 0)
    			{
    				schema = (BrileRix.XmlSchema.XSSchema) Schemas.Values().Iterator().Next();
    			}
    			else
    			{
    				schema = BrileRix.XmlSchema.XSSchemaFactory.GetDefault();
    			}
    		}
    		else
    		{
    			// A null namespace means the WSDL's own target namespace. Schemas that had no
    			// namespace were stored under that key, so they are found this way.
    			if (@namespace == null)
    				@namespace = TargetNamespace;
    			schema = (BrileRix.XmlSchema.XSSchema) Schemas.Get(@namespace);
    		}
    		return schema;
    	}

    	/// <seealso cref="WSDLCollectionFinder">
    	/// </seealso>
    	/// <returns> A collection that contains the files that were
    	/// included with the last call to read, or an empty collection if setCollectIncludes was
    	/// not set to true in the last call to read.
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJCollection GetIncludes()
    	{
    		// The live set is returned. It only fills when include collection was on during the
    		// read, and otherwise it stays empty.
    		return M_includes;
    	}

    	/// <summary> This method is a convenience method.
    	/// It is exactly equivalent to calling getSchema(null).
    	/// </summary>
    	/// <returns> The XSSchema that is the definition of the targetNamespace attribute of this
    	/// WSDL.
    	/// </returns>
    	/// <exception cref="WSDLSchemaException">If the schema files has parsing or
    	/// semantic errors.
    	/// </exception>
    	public virtual BrileRix.XmlSchema.XSSchema GetTargetSchema()
    	{
    		CheckErrors();
    		EnsureSchemaLoaded();
    		return GetSchema(null);
    	}

    	/// <summary> Get the targetNamespace for this WSDL.</summary>
    	/// <returns> The targetNamespace attribute from the wsdl:definitions
    	/// element scoping WSDL component names (not XML schema!).
    	/// </returns>
    	public virtual string GetTargetNamespace()
    	{
    		CheckErrors();
    		return TargetNamespace;
    	}

    	/// <summary> Get the WSDL message objects</summary>
    	/// <returns> A <code>Collection</code> of <code>Message</code> objects corresponding to the
    	/// WSDL messages. These are WSDL messages, not SOAP messages!!
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJCollection GetMessages()
    	{
    		CheckErrors();
    		return Messages.Values();
    	}

    	/// <summary>Get the message structure identified by the qualified name.
    	/// This name is generally scoped by wsdl:definitions targetnamespace.
    	/// You can create one with the QName constructor.
    	/// </summary>
    	/// <param name="messageName">QName of the wsdl message.
    	/// </param>
    	/// <returns> A Message corresponding to the wsdl:message wth that qualified name,
    	/// or null if there is no definition with the name.
    	/// </returns>
    	/// <seealso cref="Message">
    	/// </seealso>
    	public virtual Message GetMessage(BrileRix.Xmlaccess.Xml.QName messageName)
    	{
    		CheckErrors();
    		return (Message) Messages.Get(messageName);
    	}

    	/// <summary>Get the set of portType structures </summary>
    	/// <returns> A <code>Collection</code> of <code>PortType</code> structures
    	/// resulting from wsdl:portType definitions.
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJCollection GetPortTypes()
    	{
    		CheckErrors();
    		return PortTypes.Values();
    	}

    	/// <summary> Get the port type identified by the qualified name.
    	/// The name is generally scoped by wsdl targetNamespace.
    	/// You can explicitly create a qualified name with the QName constructor</summary>
    	/// <param name="portTypeName">Qualified name to identify the wsdl:portType element.
    	/// </param>
    	/// <returns> A PortType structure identified by portTypeName.
    	/// </returns>
    	/// <seealso cref="PortType">
    	/// </seealso>
    	public virtual PortType GetPortType(BrileRix.Xmlaccess.Xml.QName portTypeName)
    	{
    		CheckErrors();
    		return (PortType) PortTypes.Get(portTypeName);
    	}

    	/// <summary>Get the collection of binding structures identified in the WSDL files. </summary>
    	/// <returns> A <code>Collection</code> of <code>Binding</code> structures.
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJCollection GetBindings()
    	{
    		CheckErrors();
    		return Bindings.Values();
    	}

    	/// <summary>Get the binding structure identified by the qualified name. The name is
    	/// identified by the targetNamespace of the wsdl. You can explicitly
    	/// create your own QName with the QName constructor.
    	/// </summary>
    	/// <param name="bindingName">Qualified name to identify the wsdl:binding element
    	/// </param>
    	/// <returns> A Binding that corresponds to the wsdl:binding element identified
    	/// by the qualified name.
    	/// </returns>
    	/// <seealso cref="Binding">
    	/// </seealso>
    	public virtual Binding GetBinding(BrileRix.Xmlaccess.Xml.QName bindingName)
    	{
    		CheckErrors();
    		return (Binding) Bindings.Get(bindingName);
    	}

    	/// <summary>Get a collection of Service structures defined for this wsdl</summary>
    	/// <returns> A <code>Collection</code> of <code>Service</code> objects defining the
    	/// services defined in the WSDL.
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJCollection GetServices()
    	{
    		CheckErrors();
    		return Services.Values();
    	}

        /// <summary>
        /// Get the Service structure identified by the local name in the target namespace</summary>
        /// <param name="serviceName">Local name of the service</param>
        /// <returns> Service structure that matches the name</returns>
    	public virtual Service GetService(string serviceName)
    	{
    		CheckErrors();
    		// Only services in the current target namespace are found by local name. Those from
    		// imports with another namespace need the QName overload.
    		BrileRix.Xmlaccess.Xml.QName name = new BrileRix.Xmlaccess.Xml.QName(this.TargetNamespace, serviceName);
    		return (Service) Services.Get(name);
    	}

    	/// <summary>Get the service identified by a qualified name</summary>
    	/// <param name="serviceName">QName that identies the wsdl:service element to return
    	/// </param>
    	/// <returns> A Service structure identified by the serviceName, or null
    	/// if there is no matching wsdl:service element
    	/// </returns>
    	/// <seealso cref="Service">
    	/// </seealso>
    	public virtual Service GetService(BrileRix.Xmlaccess.Xml.QName serviceName)
    	{
    		CheckErrors();
    		return (Service) Services.Get(serviceName);
    	}

    	/// <summary>Get a service structure corresponding to the service qualified name</summary>
    	/// <param name="serviceName">String service name in the context of the DOM context
    	/// </param>
    	/// <param name="context">node used to scope any prefixes in the serviceName
    	/// </param>
    	/// <returns> A Service structure identified by serviceName and context
    	/// </returns>
    	/// <seealso cref="Service">
    	/// </seealso>
    	public virtual Service GetService(string serviceName, System.Xml.XmlNode context)
    	{
    		CheckErrors();
    		BrileRix.Xmlaccess.Xml.QName name = CreateQName(serviceName, context);
    		return (Service) Services.Get(name);
    	}

    	/// <summary> Get all of the services that have at least one &lt;port&gt;
    	/// element that the <code>filter</code> accepts.
    	/// </summary>
    	/// <param name="filter">Indicates which Services are desired.
    	/// </param>
    	/// <returns> A subset of the Services contained in the WSDL.
    	/// </returns>
    	public virtual BrileRix.Framework.Util.IJCollection GetServices(BindingFilter filter)
    	{
    		CheckErrors();
    		BrileRix.Framework.Util.JArrayList services = new BrileRix.Framework.Util.JArrayList();
    		BrileRix.Framework.Util.IJIterator it = Services.Values().Iterator();
    		
            // A service is included if any one of its ports has a binding the filter accepts. The
            // result is a new list that is safe to change.
            while (it.HasNext())
    		{
    			Service s = (Service) it.Next();
    			if (s.HasPortWithBinding(filter))
    			{
    				services.Add(s);
    			}
    		}
    		return services;
    	}

    	/// <summary>Report an error using a message ID string from our resource bundle. </summary>
    	/// <param name="atNode">Where the error happened</param>
    	/// <param name="rootCause">The exception that caused this error. May be null.</param>
    	/// <param name="msgID">A message that points to a resource bundle message. The message must
    	/// have parameters defined to correspond to the params array.</param>
    	/// <param name="params">Parameters needed to format the message.</param>
    	public virtual void ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.Severity severity, System.Xml.XmlNode atNode, System.Exception rootCause, string msgID, params object[] @params)
    	{
    		string msg = TxtMgr.GetString(msgID);
    		// A message ID missing from the resource text is reported as its own system error, and
    		// the original severity, node, cause and parameters are dropped.
    		if (msg == null)
    		{
    			System.Exception exn = new System.Exception();
    			ErrorList.ReportError(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, (System.Xml.XmlNode)null, exn, "System Error: The error {0} was not found. Please report this.", new object[]{msgID});
    		}
    		else
    		{
    			ErrorList.ReportError(severity, atNode, rootCause, msg, @params);
    		}
    	}

    	/// <summary>Report an error using a message ID string from our resource bundle.</summary>
    	/// <param name="atNode">Where the error happened
    	/// </param>
    	/// <param name="rootCause">The exception that caused this error. May be null.
    	/// </param>
    	/// <param name="msgID">A message that points to a resource bundle message. The message must
    	/// have one parameter.
    	/// </param>
    	/// <param name="obj">Parameter needed to format the message.
    	/// </param>
    	public virtual void ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.Severity severity, System.Xml.XmlNode atNode, System.Exception rootCause, string msgID, object obj)
    	{
            this.ReportErrorWithID(severity, atNode, rootCause, msgID, new object[] { obj });
    	}

    	/// <summary>Report an error using a message ID string from our resource bundle.</summary>
    	/// <param name="atNode">Where the error happened.
    	/// </param>
    	/// <param name="rootCause">The exception that caused this error. May be null.
    	/// </param>
    	/// <param name="msgID">A message that points to a resource bundle message.
    	/// </param>
    	public virtual void ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.Severity severity, System.Xml.XmlNode atNode, System.Exception rootCause, string msgID)
    	{
    		ReportErrorWithID(severity, atNode, rootCause, msgID, new object[0]);
    	}

    	/// <summary>Get the ErrorList for this WSDLReader</summary>
    	/// <returns> The ErrorList for this reader
    	/// </returns>
    	public virtual BrileRix.Xmlaccess.Utils.ErrorList GetErrors()
    	{
    		return ErrorList;
    	}

    	/// <summary> Check to see if any errors have been logged for this reader.
    	/// This includes error found in schema parsing as well as WSDL parsing.
    	/// </summary>
    	/// <returns> <code>true</code> If any errors have been
    	/// logged for this parsing.
    	/// </returns>
    	public virtual bool HasErrors()
    	{
    		return ErrorList.HasErrors();
    	}

    	/// <summary>Convenience method to check to see if there were errors in parsing the skeleton.
    	/// If there are errors, we throw a relevant exception.
    	/// </summary>
    	/// <exception cref="System.InvalidOperationException">If there were errors logged by this reader,
    	/// or no read method has been called.
    	/// </exception>
    	internal virtual void CheckErrors()
    	{
    		// CheckErrors has three states. Not started throws. Started but not done passes, which
    		// is the case during reading. Done passes only if the error list is empty.
    		if (M_readDone)
    		{
    			if (HasErrors())
    			{
    				throw new System.InvalidOperationException("The WSDL file in " + M_wsdlFileName + " had errors, so you can not use any other methods of WSDLReader.");
    			}
    		}
    		else
    		{
    			if (!M_readStarted)
    			{
    				throw new System.InvalidOperationException("Attempt to use WSDL information methods of WSDLReader before read method called.");
    			}
    		}
    	}

    	/// <summary> Check if it is OK to read and create another Document</summary>
    	/// <exception cref="System.InvalidOperationException">If this is the second time that read method has been called
    	/// </exception>
    	internal virtual void CheckRead()
    	{
    		if (M_readDone)
    		{
    			throw new System.InvalidOperationException("The read method can only be called once on a WSDLReader.");
    		}
    	}

    	/// <summary>Convenience method to create a qualified name given a textual name
    	/// and some context.
    	/// </summary>
    	/// <param name="qname">A name of the form namespace-prefix:NCName or just NCName
    	/// </param>
    	/// <param name="context">A node in the context of which the namespace-prefix should be evaluated.
    	/// </param>
    	public virtual BrileRix.Xmlaccess.Xml.QName CreateQName(string qname, System.Xml.XmlNode context)
    	{
    		int colon;
    		string uri, localName, prefix;
    		// The prefix rule only applies when the colon is past the first character. A leading
    		// colon, or a name with no colon, is taken as an unprefixed local name in the target
    		// namespace.
    		if ((colon = qname.IndexOf(":")) > 0)
    		{
    			prefix = qname.Substring(0, (colon) - (0));
    			localName = BrileRix.System_Mappings.String.substring(qname, colon + 1);
    			uri = XMLUtil.GetNamespaceForPrefix(prefix, context);
    			if (uri == null)
    			{
    				// An unknown prefix is reported but still yields a QName, with a null
    				// namespace, so processing can continue and the error is caught later by
    				// CheckErrors.
    				ReportErrorWithID(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, context, null, "nsprefix-not-found", new object[]{prefix, qname});
    			}
    		}
    		else
    		{
    			localName = qname;
    			// GetTargetNamespace runs CheckErrors, so this path only works once a read has
    			// started.
    			uri = GetTargetNamespace();
    		}
    		// The original text is kept in the QName next to the resolved namespace and local
    		// name.
    		return new BrileRix.Xmlaccess.Xml.QName(uri, localName, qname);
    	}


    	/// <param name="finder">An XSUriFinder that will be called to get the input stream for
    	/// each URI specified as the location for WSDL imports and xsd includes and imports.
    	/// No default value.
    	/// </param>
    	public virtual void SetUriFinder(BrileRix.XmlSchema.XSUriFinder finder)
    	{
    		M_finder = finder;
    	}

    	/// <returns> The XSUriFinder used to access URIs defined in WSDL imports and xsd includes and imports.
    	/// </returns>
    	public virtual BrileRix.XmlSchema.XSUriFinder GetUriFinder()
    	{
    		return M_finder;
    	}

    	/// <summary>Sets the credentials used when connecting to password protected wsdl files.
    	/// </summary>
    	/// <param name="credentials">The credentials to use when connecting to password protected wsdl files.
    	/// </param>
    	public virtual void SetCredentials(BrileRix.Protocol.UserPasswordCredentials credentials)
    	{
    		this.M_credentials = credentials;
    	}

    	/// <returns> The credentials to use when connecting to password protected wsdl files.
    	/// </returns>
    	public virtual BrileRix.Protocol.UserPasswordCredentials GetCredentials()
    	{
    		return M_credentials;
    	}

    	/// <summary> Specifies whether WSDLReader will perform strict processing.
    	/// <p>
    	/// Default is true
    	/// </p>
    	/// </summary>
    	/// <param name="strict">Should attributes with mustUnderstand cause the WSDLReader to balk?
    	/// </param>
    	public virtual void SetStrict(bool strict)
    	{
    		this.M_strict = strict;
    	}

    	/// <returns> true if reader is in strict mode.
    	/// </returns>
    	public virtual bool IsStrict()
    	{
    		return M_strict;
    	}

    	/// <summary>Specifies whether schema information should be loaded when the
    	/// document is read.
    	/// <p>
    	/// Default is false for preload schema mode.
    	/// </p>
    	/// </summary>
    	/// <param name="preload">If true preload schema when document is read.
    	/// </param>
    	public virtual void SetPreloadSchema(bool preload)
    	{
    		this.M_preloadSchema = preload;
    	}

    	/// <summary> Returns true if schema information will be preloaded. </summary>
    	/// <returns> true if schema information will be preloaded.
    	/// </returns>
    	public virtual bool GetPreloadSchema()
    	{
    		return M_preloadSchema;
    	}

    	/// <summary>Set whether the reader should eagerly follow schema files referred
    	/// to with xs:include and xs:import via locations when the document is read.
    	/// </summary>
    	/// <param name="collect">Whether the reader should follow all schema import and
    	/// include locations when the document is read.
    	/// </param>
    	public virtual void SetCollectSchema(bool collect)
    	{
    		M_collectSchema = collect;
    	}

    	/// <summary>
    	/// Returns the flag set by SetCollectSchema. It only has an effect if it was set before a
    	/// read, and if schema preloading is off.
    	/// </summary>
    	public virtual bool GetCollectSchema()
    	{
    		return M_collectSchema;
    	}

    	/// <summary> Set whether the reader should store all the associations between
    	/// each imported document and the URL from which it was retrieved.
    	/// 
    	/// This must be called before read is called for this to have any effect.
    	/// </summary>
    	/// <seealso cref="WSDLCollectionFinder">
    	/// </seealso>
    	/// <param name="collect">Save all the file URLS included with the last call to read.
    	/// </param>
    	public virtual void SetCollectIncludes(bool collect)
    	{
    		M_collectIncludes = collect;
    	}

    	/// <summary>
    	/// The flag must be set before a read to record includes. It also makes ReadCollection
    	/// refuse to run.
    	/// </summary>
    	public virtual bool GetCollectIncludes()
    	{
    		return M_collectIncludes;
    	}


    	// First, some useful constants
    	internal const string WSDL_URI = "http://schemas.xmlsoap.org/wsdl/";
    	/// <summary>
    	/// These namespaces are constants of the SOAP, HTTP and MIME binding extensions of WSDL
    	/// 1.1.
    	/// </summary>
    	internal const string SOAP_URI = "http://schemas.xmlsoap.org/wsdl/soap/";
    	internal const string HTTP_URI = "http://schemas.xmlsoap.org/wsdl/http/";
    	internal const string MIME_URI = "http://schemas.xmlsoap.org/wsdl/mime/";
    	internal const string XSD_SCHEMA = "http://www.w3.org/2001/XMLSchema";

    	private static readonly BrileRix.Util.Text.TextManager TxtMgr;

    	// This is the namespace of this particular WSDL file

    	private string TargetNamespace;

    	/// <summary>Map of all schema elements found in WSDL to their base URL </summary>
    	private BrileRix.Framework.Util.JHashMap Schemata;

    	/// <summary>List of schema elements (in order) from WSDL </summary>
    	private BrileRix.Framework.Util.JArrayList OrderedSchemata;

    	/// <summary> Collection of URL retrieved and used to build this WSDLReader
    	/// when setCollectIncludes is true.
    	/// </summary>
    	private BrileRix.Framework.Util.JTreeSet M_includes;

    	/// <summary>Map of schema targetNamespace to schema
    	/// </summary>
    	private BrileRix.Framework.Util.IJMap Schemas;

    	private BrileRix.Framework.Util.JHashMap Messages;
    	private BrileRix.Framework.Util.JHashMap PortTypes;
    	private BrileRix.Framework.Util.JHashMap Bindings;
    	/// <summary>
    	/// Services are held in a sorted map, so GetServices returns them in key order. The other
    	/// definition maps are hash maps and have no set order.
    	/// </summary>
    	private BrileRix.Framework.Util.JTreeMap Services;

    	private BrileRix.Xmlaccess.DocumentInstance M_docInst;

    	/// <summary>Name of the file on disk (for error reporting) </summary>
    	private string M_wsdlFileName;

    	private BrileRix.Xmlaccess.Utils.ErrorList ErrorList;

    	private bool SchemaLoaded;

    	private bool SchemaLoadFailed;

    	private bool M_readDone;

    	private bool M_readStarted;

    	/// <summary>URI resolver </summary>
    	private BrileRix.XmlSchema.XSUriFinder M_finder;

    	/// <summary>Whether schemas should be loaded with wsdl</summary>
    	private bool M_preloadSchema = false;

    	/// <summary>mustUnderstand attribute on extensions </summary>
    	private bool M_strict = true;


    	/// <summary>Credentials for password protected files </summary>
    	private BrileRix.Protocol.UserPasswordCredentials M_credentials;

    	/// <summary>Whether readers will remember all URLS of WSDLs used to build the reader object. </summary>
    	private bool M_collectIncludes = false;

    	/// <summary>Whether to follow schema locations when the document is read. </summary>
    	private bool M_collectSchema = false;

    	/// <summary>Parses the stream and reads the definitions it holds </summary>
    	/// <param name="fileName">File name that contains the WSDL document.
    	/// </param>
        /// <exception cref="WSDLFileException">When WSDLReader had an error reading or parsing the
    	/// WSDL file. Or if there was an error reading or parsing a schema file
    	/// found in the WSDL.
    	/// </exception>
    	private void CreateDocumentInstance(BrileRix.Framework.IO.JInputStream strm, string fileName, BrileRix.Framework.Net.JUrl baseURL)
    	{
    		BrileRix.Xmlaccess.DocumentInstance doc = null;
    		string errMsg;
    		try
    		{
    			// IO and parse failures of the main document are thrown right away, unlike import
    			// failures, which are only added to the error list.
    			doc = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(strm, false);
    		}
    		catch (System.IO.IOException e)
    		{
    			errMsg = TxtMgr.GetFormatted("io-exception", new object[] { fileName, e });
    			throw new WSDLFileException(errMsg);
    		}
    		catch (System.Xml.XmlException e)
    		{
    			errMsg = TxtMgr.GetFormatted("parse-exception", new object[] { fileName, e });
    			throw new WSDLFileException(errMsg);
    		}

    		ReadDocumentInstance(doc, fileName, baseURL);
    		return ;
    	}

        /// <summary>Parses the string and reads the definitions it holds </summary>
        /// <param name="fileName">File name that contains the WSDL document.
        /// </param>
        /// <exception cref="WSDLFileException">When WSDLReader had an error reading or parsing the
        /// WSDL file. Or if there was an error reading or parsing a schema file
        /// found in the WSDL.
        /// </exception>
        private void CreateDocumentInstance(string docString, string fileName, BrileRix.Framework.Net.JUrl baseURL)
        {
            BrileRix.Xmlaccess.DocumentInstance doc = null;
            string errMsg;
            try
            {
                doc = BrileRix.Xmlaccess.DocumentInstanceFactory.Create(docString, false);
            }
            catch (System.IO.IOException e)
            {
                errMsg = TxtMgr.GetFormatted("io-exception", new object[] { fileName, e });
                throw new WSDLFileException(errMsg);
            }
            catch (System.Xml.XmlException e)
            {
                errMsg = TxtMgr.GetFormatted("parse-exception", new object[] { fileName, e });
                throw new WSDLFileException(errMsg);
            }

            ReadDocumentInstance(doc, fileName, baseURL);
            return;
        }

        /// <summary>Reads the definitions and, as configured, loads or collects the schemas </summary>
        /// <param name="doc">The wsdl document instance to parse.
        /// </param>
        /// <param name="fileName">Name of the document (used in error messages)
        /// </param>
        private void ReadDocumentInstance(BrileRix.Xmlaccess.DocumentInstance doc, string fileName, BrileRix.Framework.Net.JUrl baseURL)
        {
            // M_readStarted must be set before ReadDefinitions runs. Definition constructors can
            // reach CreateQName, which calls GetTargetNamespace and CheckErrors, and CheckErrors
            // throws until a read has started.
            M_docInst = doc;
            M_readStarted = true;
            M_wsdlFileName = fileName;

            string errMsg;
            try
            {
                ReadDefinitions(M_docInst.GetDOM().DocumentElement, null, false, baseURL);

                // Preloading takes precedence. When both flags are set, only EnsureSchemaLoaded
                // runs and CollectSchema is skipped.
                if (M_preloadSchema)
                {
                    EnsureSchemaLoaded();
                }
                else if (M_collectSchema)
                {
                    CollectSchema();
                }

                // M_readDone is set only when every step succeeds. After a failure the reader
                // stays started but not done, so CheckRead allows another read, and CheckErrors
                // lets queries through without checking the error list.
                M_readDone = true;
            }
            catch (System.Exception e)
            {
                // Every exception from processing, including schema load failures, reaches the
                // caller as a WSDLFileException. The stack trace of the cause is appended to the
                // message text.
                errMsg = TxtMgr.GetFormatted("process-exception", new object[] { fileName, e });
                throw new WSDLFileException(errMsg + "\n" + BrileRix.Util.StackTrace.GetStackTrace(e));
            }
            return;
        }

        /// <summary>
        /// Every field is reset here, so a new reader starts unread, with no finder, strict mode
        /// on, and both preloading and collection off.
        /// </summary>
        private void _AP_Init()
        {
            Schemata = new BrileRix.Framework.Util.JHashMap();
            OrderedSchemata = new BrileRix.Framework.Util.JArrayList();
            M_includes = new BrileRix.Framework.Util.JTreeSet();
            Schemas = new BrileRix.Framework.Util.JHashMap();
            Messages = new BrileRix.Framework.Util.JHashMap();
            PortTypes = new BrileRix.Framework.Util.JHashMap();
            Bindings = new BrileRix.Framework.Util.JHashMap();
            Services = new BrileRix.Framework.Util.JTreeMap();
            ErrorList = BrileRix.Xmlaccess.Utils.ErrorList.Create();
            SchemaLoaded = false;
            SchemaLoadFailed = false;
            M_readDone = false;
            M_readStarted = false;
            M_finder = null;
            M_preloadSchema = false;
            M_strict = true;
            M_collectIncludes = false;
            M_collectSchema = false;
        }
        /// <summary>
        /// The HTTP and SOAP modules are loaded once, before any reader exists, so their extension
        /// handling is in place before any binding is read.
        /// </summary>
        static WSDLReader()
        {
            TxtMgr = Package.Errors;
            HTTPModule.EnsureLoaded();
            SOAPModule.EnsureLoaded();
        }
    }
}
