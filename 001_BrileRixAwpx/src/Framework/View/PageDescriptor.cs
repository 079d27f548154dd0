namespace BrileRix.Awpx.Framework.View
{
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using JHashMap = BrileRix.Framework.Util.JHashMap;
	using JFile = BrileRix.Framework.IO.JFile;
	using JFileInputStream = BrileRix.Framework.IO.JFileInputStream;
	using AwpxPageHandler = BrileRix.Awpx.Page.AwpxPageHandler;
	using AwpxRequestContext = BrileRix.Awpx.Page.AwpxRequestContext;
	using TextManager = BrileRix.Util.Text.TextManager;
	using DocumentInstance = BrileRix.Xmlaccess.DocumentInstance;
	using DocumentInstanceFactory = BrileRix.Xmlaccess.DocumentInstanceFactory;
	using LoggerUtil = BrileRix.Awpx.Utils.AwpxLoggerUtil;
	using System;
	using System.IO;
	using System.Xml;
	using System.Web;

	/// <summary>
	/// Holds information about a particular page. Namely, the page name and the
	/// content (represented by the XML Document object).
	/// </summary>
	public class PageDescriptor 
	{
	  private string RawPageName;
	  private string PageName;
	  private string ModuleName;

	  private long LastModified;

	  private DocumentInstance Di;

	  private JHashMap TmHash;


	  public PageDescriptor()
	  {
	    TmHash = new JHashMap();
	  }


	  /// <returns> the raw page name </returns>
	  public virtual string GetRawPageName()
	  {
		return RawPageName;
	  }

	  /// <param name="value"> the raw page name </param>
	  public virtual void SetRawPageName(string value)
	  {
		RawPageName = value;
	  }

	  /// <returns> the page name </returns>
	  public virtual string GetPageName()
	  {
		return PageName;
	  }

	  /// <param name="value"> the page name </param>
	  public virtual void SetPageName(string value)
	  {
		PageName = value;
	  }

	  /// <returns> the module name </returns>
	  public virtual string GetModuleName()
	  {
		return ModuleName;
	  }

	  /// <param name="value"> the module name </param>
	  public virtual void SetModuleName(string value)
	  {
		ModuleName = value;
	  }


	  /// <returns> the last modified value of the descriptor </returns>
	  public virtual long GetLastModified()
	  {
		return LastModified;
	  }

	  /// <param name="value"> the last modified value of the descriptor </param>
	  public virtual void SetLastModified(long value)
	  {
		LastModified = value;
	  }

	  /// <returns> the XML document for requested page </returns>
	  public virtual DocumentInstance GetDocumentInstance()
	  {
		return Di;
	  }

	  /// <param name="value"> the XML document for requested page </param>
	  public virtual void SetDocumentInstance(DocumentInstance value)
	  {
		Di = value;
	  }



	  /// <summary>
	  /// Loads and parses the page file and trims whitespace in its text. Returns null when the
	  /// parser yields no document. Any failure, including parse and I/O errors, is rethrown as a
	  /// TagEngineException.
	  /// </summary>
	  public static PageDescriptor LoadPage(string moduleName, string rawPageName, string pageName, JFile f)
	  {
		PageDescriptor pd = null;
		DocumentInstance di = null;
		long lm = 0;
		try
		{
		  JFileInputStream @is = new JFileInputStream(f);
		  try
		  {
			di = DocumentInstanceFactory.Create(@is, false);
		  }
		  finally
		  {
			@is.Close();
		  }
		  lm = f.LastModified();
		  if (di != null)
		  {
			XmlDocument document = di.GetDOM();
			XmlElement root = document.DocumentElement;
			// Normalize merges adjacent text nodes first, so each run of text is trimmed as a
			// whole.
			root.Normalize();
			RemoveWhitespace(root);
			pd = new PageDescriptor();
			pd.SetModuleName(moduleName);
			pd.SetRawPageName(rawPageName);
			pd.SetPageName(pageName);
			pd.SetDocumentInstance(di);
			pd.SetLastModified(lm);
		  }
		  return pd;
		}
		catch (XmlException e)
		{
		  throw new TagEngineException(e);
		}
		catch (FileNotFoundException e)
		{
		  throw new TagEngineException(e);
		}
		catch (IOException e)
		{
		  throw new TagEngineException(e);
		}
		catch (Exception e)
		{
		  throw new TagEngineException(e);
		}
	  }

	  /// <summary>
	  /// Trims leading and trailing whitespace from every text, CDATA and comment node under the
	  /// given node. Each trimmed side is replaced by a single "\n" sibling node, and a node
	  /// holding only whitespace is removed.
	  /// </summary>
	  private static void RemoveWhitespace(XmlNode node)
	  {
		if (node is XmlCharacterData)
		{
		  string data = node.Value;
		  int length = data.Length;
		  int i = 0;
		  bool foundNonWS = false;
		  bool foundNonWSTrail = false;

		  // Example: "  ab " gives leadStart 2 and trailEnd 3, so the node keeps "ab".
		  int leadStart = length; 
		  int trailEnd = -1; 

		  while (i < length)
		  {
			if (char.IsWhiteSpace(data[i]))
			{
			  foundNonWS = true;
			  i++;
			}
			else
			{
			  break;
			}
		  }

		  leadStart = i;
		  if (foundNonWS)
		  {
			// The newline node goes in before this node, so the loop over the parent's children
			// never visits it.
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.insertBefore(node.ParentNode, node.OwnerDocument.CreateTextNode("\n"), node);
		  }
		  i = length - 1;
		  // The scan stops at leadStart, so it never crosses characters the leading scan already
		  // consumed.
		  while (i > leadStart)
		  {
			if (char.IsWhiteSpace(data[i]))
			{
			  foundNonWSTrail = true;
			  i--;
			}
			else
			{
			  break;
			}
		  }

		  trailEnd = i; 

		  if (foundNonWSTrail)
		  {
			// The newline node goes in after this node. The caller has already saved the old next
			// sibling, so the new node is not visited.
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.insertBefore(node.ParentNode, node.OwnerDocument.CreateTextNode("\n"), node.NextSibling);
		  }

		  // leadStart equals length only when every character is whitespace, and an empty node
		  // counts as all whitespace.
		  if (leadStart < length) //there are some non whitespace chars found
		  {
			if (foundNonWS || foundNonWSTrail)
			{
			  string cleanString = BrileRix.Framework.Lang.StringSupport.Substring(data, leadStart, trailEnd + 1);
			  ((XmlCharacterData) node).Data = cleanString;
			}
		  }
		  else //only whitespace found so create a new \n node and remove this one
		  {
			// The "\n" inserted above for the leading whitespace stays, so the whole run collapses
			// to one newline.
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.removeChild(node.ParentNode, node);
		  }
		}
		else //not a character data node, descend into its children
		{
		  // Entity reference children are read-only in the DOM, so they are left untouched.
		  if (node is XmlEntityReference) //bail out since we don't care for these
		  {
			return ;
		  }
		  else
		  {
			XmlNode child = node.FirstChild;
			while (child != null)
			{
			  // The next sibling is saved first, because the call below may remove the child or
			  // insert nodes around it.
			  XmlNode next = child.NextSibling;
			  RemoveWhitespace(child);
			  child = next;
			}
		  }
		}
	  }

	  /// <param name="rc">
	  /// </param>
	  /// <returns> the text manager associated with this page, language, and locale
	  /// </returns>
	  public virtual TextManager GetTextManager(AwpxRequestContext rc)
	  {
		string l = rc.GetLocale().ToString();

		TextManager tm = null;

		lock (TmHash)
		{
		  tm = (TextManager) TmHash.Get(l);
		  if (tm == null)
		  {
			TextManager awpTM = null;
			AwpxPageHandler pHandler = rc.GetPageHandlerRendered();
			if (pHandler != null)
			{
			  awpTM = pHandler.GetPageHandlerDefinition().GetTextManager(rc, pHandler);
			}

			if (awpTM == null)
			{
			  awpTM = rc.GetApplication().GetModule(ModuleName).GetTextManager(rc);
			}

			// Example: "/a/b/page_x.xml" gives base "properties.a.b" and domain "page". The domain
			// is cut at the first '_' only when that '_' is not the first character.
			string b = BrileRix.Framework.Lang.StringSupport.Substring(PageName, 0, PageName.LastIndexOf('/'));
			if (b.Length > 0 && b[0] == '/')
			{
			  b = BrileRix.System_Mappings.String.substring(b, 1);
			}
			b = b.Replace('/', '.');
			b = "properties." + BrileRix.Framework.Support.ToString(b);
			string d = BrileRix.Framework.Lang.StringSupport.Substring(PageName, PageName.LastIndexOf('/') + 1, PageName.LastIndexOf('.'));
			int end = d.IndexOf('_');
			if (end > 0)
			{
			  d = BrileRix.Framework.Lang.StringSupport.Substring(d, 0, end);
			}
			LoggerUtil.GetRequestLogger(rc.GetApplicationId()).Finest("Creating TextManager for Page " + BrileRix.Framework.Support.ToString(PageName) + " and Locale " + BrileRix.Framework.Support.ToString(l) + ": Base=" + BrileRix.Framework.Support.ToString(b) + " Domain=" + BrileRix.Framework.Support.ToString(d));

			BrileRix.Awpx.Page.AwpxModule awpxModule = (BrileRix.Awpx.Page.AwpxModule) rc.GetApplication().GetModule(ModuleName);
			Type requestingClass;
			if (awpxModule != null)
			{
			  requestingClass = awpxModule.GetType();
			}
			else
			{
			  requestingClass = this.GetType();
			}

			tm = TextManager.GetTextManager(b, d, rc.GetLocale(), awpTM, requestingClass);
			TmHash.Put(l, tm);
		  }
		}

		return tm;
	  }


	}

}
