using System;
using System.Text;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using obj=System.Object;
using str=System.String;
using xexpr=BrileRix.Xmlaccess.XPathExpression;

namespace BrileRix.Wsm.Model
{
	using DOM = BrileRix.Xmlaccess.Xml.DOM;
	/// <summary>
	/// Pairs each correlation of a CorrelationSet with a compiled XPath expression and the property
	/// definition it came from; the two lists are kept index-aligned by AddCorrelationProperty.
	/// </summary>
	public class CorrelationMap : Validatable
	{
		/*
		 * Constructor.
		 */
		
		public CorrelationMap(WSOpContextDef  _wsocDef,CorrelationSet  _cs)
		{
			WsocDef = _wsocDef;
			Cs = _cs;
			Xpath = new JArrayList();
			ContextPropertyDefinitions = new JArrayList();
		}
		
		
		public virtual CorrelationSet GetCorrelationSet()
		{
			return Cs;
		}
		
		public virtual str GetName()
		{
			return Cs.GetName();
		}
		
		public virtual int GetNumCorrelations()
		{
			return Cs.GetNumCorrelations();
		}
		
		public virtual str GetPropertyName(int index)
		{
			return Cs.GetPropertyName(index);
		}
		
		public virtual str GetPropertyType(int index)
		{
			return Cs.GetPropertyType(index);
		}
		
		/// <summary>
		/// Builds the key by joining each correlation's value with '.', e.g. values "A1" and "42"
		/// give "A1.42". Returns null if a needed document is absent, an expression yields nothing,
		/// or evaluation throws.
		/// </summary>
		public virtual str GetCorrelationKey(DocumentInstance requestDI, DocumentInstance responseDI)
		{
			bool bFiner = Lgr.IsLoggable(Level.FINER);
			// The builder is reused across calls, so concurrent calls on one instance would share
			// it.
			if (Sb == null)
			{
				Sb = new StringBuilder();
			}
			else
			{
				StringBufferSupport.SetLength(Sb, 0);
			}
			// Iterates over the compiled expressions, so a property whose expression failed to
			// compile is left out of the key.
			for (int i = 0, n = Xpath.Size(); i < n; i++)
			{
				xexpr xpath = (xexpr) Xpath.Get(i);
				XPathContextPropertyDef xpcpDef = ((XPathContextPropertyDef) ContextPropertyDefinitions.Get(i));
				DocumentInstance di;
				if (xpcpDef.IsRequest())
				{
					di = requestDI;
				}
				else
				{
					di = responseDI;
				}

				// A response-side property with no response yet means the key cannot be formed
				// until the response arrives.
				if (di == null)
				{
					if (bFiner)
						Lgr.Finest("Correlation Map: Cannot correlate message yet");
					return null;
				}
				try
				{
					str value = null;
					XPathObject xpo = di.Evaluate(xpath);
					switch (xpo.GetTypeCode())
					{
						// Node-set results take the trimmed text of the first node only; any
						// further matching nodes are ignored. A node other than an element gives
						// its trimmed inner text.
						case 10:
						case 11:
						{
							obj first = xpo.AsNodeSet().NextNode();
							XmlElement elt = first as XmlElement;
							if (elt != null)
							{
								value = DOM.GetTrimmedText(elt);
							}
							else if (first is XmlNode)
							{
								value = ((XmlNode) first).InnerText.Trim();
							}
							break;
						}

						default:
						{
							value = xpo.AsString();
							break;
						}
					}
					if (value == null)
					{
						if (bFiner)
						{
							Lgr.Finer("XPath Expression '" + Support.ToString(xpath.ToString()) + "' yields '" + Support.ToString(value) + "'");
							DocumentPrettyPrinter dpp = new DocumentPrettyPrinter();
							dpp.SetDocument(di.GetDOM());
							Lgr.Finest(dpp.ToString());
						}
						return null;
					}
					// The separator goes only between values, so a single correlation gives a key
					// with no dot.
					if (Sb.Length > 0)
					{
						BrileRix.System_Mappings.StringBuilder.append(Sb, '.');
					}
					BrileRix.System_Mappings.StringBuilder.append(Sb, value);
				}
				catch (System.Xml.Xsl.XsltException)
				{
					Lgr.Warning("TransformerException evaluating expression '" + Support.ToString(xpath.ToString()) + "'");
					return null;
				}
			}
			
			if (bFiner)
			{
				Lgr.Finer("CorrelationMap yields key of '" + Support.ToString(Sb.ToString()) + "'");
			}
			return Sb.ToString();
		}
		
		/*
		* Returns true iff at least one of our properties refers to
		* a response document.
		*
		*/
		
		public virtual bool IsResponseRequired()
		{
			bool bOk = false;
			for (int i = 0, n = ContextPropertyDefinitions.Size(); i < n; i++)
			{
				XPathContextPropertyDef xpcpDef = ((XPathContextPropertyDef) ContextPropertyDefinitions.Get(i));
				if (!xpcpDef.IsRequest())
				{
					bOk = true;
					break;
				}
			}
			return bOk;
		}
		
		public virtual void  AddCorrelationProperty(XPathContextPropertyDef xPathCPDef)
		{
			str xpath = xPathCPDef.GetXPath();
			NamespaceMap nsm = xPathCPDef.GetNamespaceMap();
			try
			{
				// Both lists are added to only after the expression compiles, keeping them
				// index-aligned; on failure the property is dropped with a warning.
				Xpath.Add(XPathExpressionFactory.Create(xpath, nsm));
				ContextPropertyDefinitions.Add(xPathCPDef);
			}
			catch (System.Xml.Xsl.XsltException e)
			{
				Lgr.Warning("TransformerException for expression '" + Support.ToString(xpath) + "' of WebService " + Support.ToString(WsocDef.GetWebServiceId()) + " Operation " + Support.ToString(WsocDef.GetOperationName()) + "error: " + Support.ToString(e.ToString()));
			}
		}
		
		/*
		* Get the correlation expresion.
		*
		* @param  index  The index of the expression, in order of definition.
		* @return  The XPath object for that expression.
		*
		*/
		
		public virtual xexpr GetXPath(int index)
		{
			return (xexpr) Xpath.Get(index);
		}
		
		/*
		* Retrieve the index-th correlation context property definition.
		*
		* @param  index  The index of the correlation property, in order
		*		of definition.
		* @return  The context property definition for the corresponding
		* correlation.
		*
		* @see XPathContextPrppertyDef
		*/
		
		public virtual XPathContextPropertyDef GetContextPropertyDef(int index)
		{
			return (XPathContextPropertyDef) ContextPropertyDefinitions.Get(index);
		}
		
		public virtual void Validate(ExceptionManager model, IJCollection  errors)
		{
			
		}
		
		/*
		 * Assorted private stuff.
		 */
		
		private WSOpContextDef WsocDef;
		
		/*
		* The "original" CorrelationSet Definition of this CorrelationMap.
		*/
		private CorrelationSet Cs;
		
		private JArrayList Xpath;
		
		private JArrayList ContextPropertyDefinitions;
		
		private StringBuilder Sb;
		
		private static Logger Lgr;
		
		static CorrelationMap()
		{
			{
				Lgr = Logger.GetLogger("com.brilerix.wsm.model.CorrelationMap");
			}
		}
	}
}
