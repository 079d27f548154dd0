/*
 * Defines a message context property whose value is read from a message by an XPath expression.
 * ParseXPathExpr builds one from a configuration element's attributes and its nested namespace
 * elements, and PopulateDocument writes the same attributes and namespace elements back out. The
 * expression is compiled on the first GetValueFromMessage call, using whatever namespace map is
 * set at that moment. After a successful compile, later SetXPath or SetNamespaceMap calls do not
 * change the compiled expression. DeclareDependencies links the property both ways with the
 * message property of the same operation and phase.
 */
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.System_Mappings;
using System.Xml.Xsl;
namespace BrileRix.Wsm.Model{
using DOM = BrileRix.Xmlaccess.Xml.DOM;
using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
[System.Serializable] 
public class XPathContextPropertyDef : MsgCxtPropertyDef {
	static readonly Logger Lgr = Logger.GetLogger(/*<string>*/"com.brilerix.wsm.model.ContextPropertyDef");
	string MXPathString;
	string MUIPath;
	/// <summary>
	/// Compiled form of MXPathString, built by Init; it stays null until the first evaluation and
	/// after any failed compile.
	/// </summary>
	XPathExpression MXPath;
	NamespaceMap MNsm;
	bool MIsCustom;
	string MType;
	WSOpContextDef MWsocDef;
	/// <summary>
	/// The web service id and operation name passed to the base are read from _wsocDef, so _wsocDef
	/// must be non-null here, even though other methods check MWsocDef for null.
	/// </summary>
	public XPathContextPropertyDef(string name, WSOpContextDef _wsocDef, string _xPathString, string _phase):
		base(name, _wsocDef.GetWebServiceId(), _wsocDef.GetOperationName(), _phase)
	{
		 MWsocDef = _wsocDef;
		 MXPathString = _xPathString;
	}
	public virtual string GetLocalName(){
		// Strips a leading "serviceId.operationName." from the full name. Example:
		// "Orders.Submit.customerId" with service "Orders" and operation "Submit" gives dotLoc 6
		// and dot2Loc 13, both lengths match, and the result is "customerId".
		string qname = GetFullName();
		int dotLoc = qname.IndexOf(/*<string>*/".");
		if (dotLoc != -1) {
			// Names beginning with request., response. or fault. are returned unchanged, as are
			// names with fewer than two dots.
			if( !qname.StartsWith(/*<string>*/"request.") && !qname.StartsWith(/*<string>*/"response.") && !qname.StartsWith(/*<string>*/"fault.")){
				int dot2Loc = qname.IndexOf(/*<char>*/'.', dotLoc+1);
				if (dot2Loc != -1) {
					string wsid = MWsocDef.GetWebServiceId();
					string wsopname = MWsocDef.GetOperationName();
					// The length checks make the match exact: for "OrdersX.Submit.id" dotLoc is 7,
					// which is not the length of "Orders", so the full name is returned.
					if( qname.StartsWith(wsid) && wsid.Length == dotLoc && StringSupport.StartsWith(qname, wsopname, dotLoc+1) && wsopname.Length == dot2Loc-dotLoc-1 ){
						return System_Mappings.String.substring(qname, dot2Loc+1);	// local name
					}
				}
			}
		}
		return qname;
	}
	public virtual string GetXPath(){
		return MXPathString;
	}
	public virtual bool IsCustom(){
		return MIsCustom;
	}
	public virtual void SetCustom(bool custom){
		MIsCustom = custom;
	}
	public virtual WSOpContextDef GetWsocDef(){
		return MWsocDef;
	}
	public virtual void SetXPath(string xPathString){
		MXPathString = xPathString;
	}
	public virtual bool IsRequest(){
		// Phase code 0 counts as request here, the same as flag 1 in HasCharacteristic.
		return GetPhaseCode() == 0;
	}
	public virtual NamespaceMap GetNamespaceMap(){ return MNsm; }
	public virtual void SetNamespaceMap(NamespaceMap _nsm){ MNsm = _nsm; }
	public virtual string GetWebServiceName(){
		return MWsocDef.GetWebServiceId();
	}
	public override string GetOperationName(){
		return MWsocDef.GetOperationName();
	}
	public static XPathContextPropertyDef ParseXPathExpr(DocumentInstance di, XmlElement cpElement, WSOpContextDef cDef, string propName){
		string message = DOM.GetAttr(cpElement, null, /*<string>*/"message");
		string expression = DOM.GetAttr(cpElement, null, /*<string>*/"expression");
		string uiPath = DOM.GetAttr(cpElement, null, /*<string>*/"uiPath");
		string typ = DOM.GetAttr(cpElement, null, /*<string>*/"type");
		string isCustom = DOM.GetAttr(cpElement, null, /*<string>*/"isCustom");
		// Message is the only required attribute; without it the method logs a warning and builds
		// nothing.
		if(message == null){
			Lgr.Warning(/*<string>*/"Correlation Set mapping has no message attribute");
			return null;
		}
		XPathContextPropertyDef retval=null;
		 Lgr.Finer(/*<string>*/"   XPath Expression on '" + Support.ToString(message) + /*<string>*/"' '" + Support.ToString(expression) + /*<string>*/"'");
		 // The message attribute becomes the phase of the new property.
		 retval = new XPathContextPropertyDef(propName, cDef, expression, message);
		 retval.SetmUIPath(uiPath);
	         retval.SetmType(typ);
		 // Only the presence of isCustom is tested, so isCustom="false" still marks the property
		 // custom.
		 retval.SetCustom(isCustom != null);
		 	// parse out namespace mapping
      	XPathExpression nscxp = XPathExpressionFactory.Create( /*<string>*/"exm:namespace", ExceptionManager.SNsm);
		// Selects the exm:namespace child elements, resolving the prefix through the
		// ExceptionManager namespace map.
		NodeIterator nscit = di.Evaluate(nscxp, cpElement).AsNodeSet();
		NamespaceMap nsm = null;
		XmlElement nsme = (XmlElement) nscit.NextNode();
		while (nsme != null) {
			string prefix = DOM.GetAttr(nsme, null, /*<string>*/"prefix");
			string uri = DOM.GetAttr(nsme, null, /*<string>*/"uri");
			// Entries lacking a prefix or a uri are skipped; when none is usable nsm stays null,
			// and the property is left with no namespace map.
			if(prefix != null && uri != null){
				if(nsm == null)
					nsm = new NamespaceMap();
				nsm.Add(prefix, uri);
			}
			nsme = (XmlElement) nscit.NextNode();
		}
		retval.SetNamespaceMap(nsm);
		return retval;
	}
	public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent){
		// Uses the same attribute names ParseXPathExpr reads, so writing and re-parsing keeps
		// message, expression, uiPath, type and the custom flag.
		XmlElement val = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", /*<string>*/"xpath-expression");
		Xml_Mappings.XmlElement.setAttribute(val, /*<string>*/"message", GetPhase());
		Xml_Mappings.XmlElement.setAttribute(val, /*<string>*/"expression", MXPathString);
		Xml_Mappings.XmlElement.setAttribute(val, /*<string>*/"uiPath", MUIPath);
		Xml_Mappings.XmlElement.setAttribute(val, /*<string>*/"type", MType);
		// Written only when true, which matches the presence test used when parsing.
		if(MIsCustom)
			Xml_Mappings.XmlElement.setAttribute(val, /*<string>*/"isCustom", /*<string>*/"true");
		// A newline text node goes before each written element so the output has line breaks.
		Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode(/*<string>*/"\n"));
		Xml_Mappings.XmlNode.appendChild(parent, val);
		if(MNsm != null){
			BrileRix.Framework.Util.IJIterator nmit = MNsm.GetMappings();
			while (nmit.HasNext()) {
				BrileRix.Framework.Util.IJMap_Entry nme = (BrileRix.Framework.Util.IJMap_Entry) nmit.Next();
				XmlElement nspace = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "namespace");
				Xml_Mappings.XmlElement.setAttribute(nspace, "prefix", (string)nme.GetKey());
				Xml_Mappings.XmlElement.setAttribute(nspace, "uri", (string)nme.GetValue());
				Xml_Mappings.XmlNode.appendChild(val, doc.CreateTextNode(/*<string>*/"\n"));
				Xml_Mappings.XmlNode.appendChild(val, nspace);
			}
		}
		return val;
	}
	public override void DeclareDependencies(ApplicationDef appDef){
		Lgr.Fine(/*<string>*/"Declare Dependencies for Property "+ Support.ToString(GetQualifiedName()));
		if( MWsocDef != null ){
			string conName = MsgCxtPropertyDef.GenMsgPropertyName( MWsocDef, GetPhase() ) ;
			// The partner property is found by the name GenMsgPropertyName builds from this
			// operation context and phase. Links are added in both directions only when it exists.
			ContextPropertyDef condef = (ContextPropertyDef) MWsocDef.FindProperty( conName );
			if( condef != null ){
				condef.AddDependent( this ) ;
				AddDependency( condef ) ;
			}
		}
	}
	private void Init(){
		// A compile error is only logged and MXPath stays null, so each later GetValueFromMessage
		// call tries to compile again and returns null.
		if(MXPath == null && MXPathString != null){
		    	try{
				MXPath = XPathExpressionFactory.Create(MXPathString, MNsm);
			}catch(XsltException cex){
			 	Lgr.Warning(/*<string>*/"TransformerException for expression '"+Support.ToString(MXPathString)+/*<string>*/"'");
				ThrowableSupport.printStackTraceToConsole(cex);
			}
		}
	}
	public virtual string GetValueFromMessage(DocumentInstance di){
		bool isFiner = Lgr.IsLoggable(Level.FINER);
		if(MXPath == null)
			Init();
		if(MXPath != null){
			try{
			string val=null;
			XPathObject res = di.Evaluate(MXPath);
			// Type codes 10 and 11 are handled as node sets, and only their first node is used;
			// any other result is converted with AsString.
			switch(res.GetTypeCode()){
				case 10:
				case 11:
					// An element gives its trimmed text, any other node its trimmed inner text;
					// an empty node set gives a null value.
					object first = res.AsNodeSet().NextNode();
					XmlElement res2 = first as XmlElement;
					if(res2 != null){
						val = DOM.GetTrimmedText(res2);
					}else if(first is XmlNode){
						val = ((XmlNode) first).InnerText.Trim();
					}
					break;
				default:
					val = res.AsString();
					break;
			}
			// The level is checked once at the start so the message string is built only when
			// FINER is enabled.
			if(isFiner){ // more expensive then most loggings
				Lgr.Finer(/*<string>*/"XPath Expression '"+Support.ToString(MXPathString)+/*<string>*/"' yields '"+Support.ToString(val)+/*<string>*/"'");
			}
			return val;
			}catch(XsltException cex){
			 	Lgr.Warning(/*<string>*/"TransformerException evaluating expression '"+Support.ToString(MXPathString)+/*<string>*/"'");
				ThrowableSupport.printStackTraceToConsole(cex);
			}
		}
		return null;
	}
	public override void Dump(string indent){
		base.Dump(indent);
		string nextIndent = Support.ToString(indent)+/*<string>*/"  ";
		Lgr.Fine(Support.ToString(nextIndent) + /*<string>*/"XPath='" + Support.ToString(MXPathString) + /*<string>*/"'");
		if(MNsm != null){
			BrileRix.Framework.Util.IJIterator nmit = MNsm.GetMappings();
			while (nmit.HasNext()) {
				BrileRix.Framework.Util.IJMap_Entry nme = (BrileRix.Framework.Util.IJMap_Entry) nmit.Next();
				Lgr.Fine(Support.ToString(nextIndent) + /*<string>*/"Namespace Prefix='"+Support.ToString((string) nme.GetKey())+/*<string>*/"' Uri='"+(Support.ToString((string) nme.GetValue()))+/*<string>*/"'");
			}
		}
	}
	public override void AddCorrelationSets(JArrayList cSets){
		if(MWsocDef != null){
			// Gathers the correlation set of each correlation in the operation context and skips
			// any already in the list. Calls for several properties of the same operation
			// therefore add each set only once.
			for(int i=0; i<MWsocDef.GetNumCorrelations(); i++){
				CorrelationSet cset = MWsocDef.GetCorrelationMap(i).GetCorrelationSet();
				if(!cSets.Contains(cset))
					cSets.Add(cset);
			}
		}

	}
	/// <summary>
	/// Problems are added to errors instead of thrown. The expression is compiled again here,
	/// independent of MXPath, so a bad expression is reported even if it was never evaluated.
	/// </summary>
	public override void Validate(ExceptionManager model, ApplicationDef _appDef, IJCollection errors){
		base.Validate(model, _appDef, errors);

		if(MWsocDef == null)
			errors.Add(/*<string>*/"XPath property has a null web service operation context definition");

		if(MXPathString == null)
			errors.Add(/*<string>*/"XPath property has a null XPath expression -- the irony!");
		try{
			XPathExpressionFactory.Create(MXPathString, MNsm);
		}catch(XsltException cex){
			errors.Add(/*<string>*/"XPath property ("+Support.ToString(GetXPath())+/*<string>*/") has an error: "+Support.ToString(cex.Message));
		}
	}
	public virtual string GetmUIPath(){ return MUIPath; }
	public virtual void SetmUIPath(string mUIPath){ MUIPath = mUIPath; }
	/// <summary>
	/// Matches the argument against each entry's uiPath, not its name, and returns the first match
	/// or null. Every list entry must be an XPathContextPropertyDef or the cast throws.
	/// </summary>
	public static XPathContextPropertyDef LookupPropertyByQName(string _qname, IJList list){
		int mxi = list.Size();
		 for( int i=0 ; i < mxi ; i +=1 ) {
		 	XPathContextPropertyDef pd= (XPathContextPropertyDef) list.Get(i);
			if(_qname.Equals(pd.GetmUIPath())){
				return pd;
			}
		 }
		 return null;
	}
	public override string GetmType(){ return MType; }
	public virtual void SetmType(string mType){ MType = mType; }
	public override bool HasCharacteristic(int flag){
		// Each flag is tested on its own. Flags 1, 2 and 4 test phase codes 0, 1 and 2. Flag 16
		// holds for properties that are neither built-in nor custom, 32 for custom ones and 64 for
		// built-in ones. Flag 256 holds for type "string" or "decimal". Combined bits such as 3,
		// and any other value, give false.
		switch(flag){
			case 1:
				return GetPhaseCode() == 0;
			case 2:
				return GetPhaseCode() == 1;
			case 4:
				return GetPhaseCode() == 2;
			case 16:
				return !IsBuiltIn() && !MIsCustom;
			case 32:
				return MIsCustom;
			case 256:
				return "string".Equals(MType) || "decimal".Equals(MType);
			case 64:
				return IsBuiltIn();
		};
		return false;
	}
}
}
