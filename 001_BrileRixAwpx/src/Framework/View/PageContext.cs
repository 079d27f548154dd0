namespace BrileRix.	Awpx.	Framework.	View {
using BrileRix.	Awpx.	Framework.	Common;
using BrileRix.	Awpx.	Framework.	Controller;
using BrileRix.	Awpx.	Format;
using BrileRix.	Awpx.	Page;
using BrileRix.	Awpx.	Tags;
using BrileRix.	Awpx.	Utils;
using BrileRix.	DOM;
using BrileRix.	Framework.	Lang;
using BrileRix.	Framework.	Util;
using Support = BrileRix.Framework.Support;
using BrileRix.	Logging;
using BrileRix.	Util.	Expression;
using BrileRix.	Util.	Text;
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Xml;

/// <summary> PageContext object holds per tag invocation information </summary>
public class PageContext : CallBack {
	/// <summary>
	/// Values for if and switch state. Only the sign is used when storing state, so positive,
	/// negative and zero must keep these meanings.
	/// </summary>
	public const int LAST_IF_WAS_TRUE = 1;
	public const int LAST_IF_WAS_FALSE = -1;
	public const int NO_PENDING_IF = 0;
	public const int PREVIOUS_CASE_MATCHED = 1;
	public const int NO_CASE_MATCHED = -1;
	public const int NO_PENDING_SWITCH = 0;
	// Operand type tested by the hasValue and isMember functions
	private const int UNRESOLVED_OPERAND_TYPE = 6;
	private Logger Lgr = null;
	private PageContext Parent;
	private XmlDocument Doc;
	private XmlElement Root;
	private AwpxRequestContext Rc;
	private PageWriter Out;
	private PageDescriptor Pd;
	/// <summary>
	/// Stack of page descriptors saved by PushPageDescriptor; Pd is always the top.
	/// </summary>
	private JLinkedList Pds;
	private XmlNode CurrentNode;
	/// <summary>
	/// Innermost handler currently executing; it becomes the parent of the next handler started
	/// under it.
	/// </summary>
	private TagHandler LastKnownTagHandler;
	// The current form on the page, starting with 0
	private int CurrentFormNumber;
	// The current form tag
	private AwpxHtmlFormTag CurrentFormTag;
	// The current select tag
	private AwpxHtmlSelectTag CurrentSelectTag;
	// The outermost html tag
	private AwpxHtmlHtmlTag OutermostHtmlTag;
	// Values created by the page like iterator, if and switch
	private JHashMap Values;
	private TagEngine TagEngine;

	// Application scope objects
	private static JHashMap AppGlobalHash = new JHashMap();

	// The state of XML if and switch elements on the page
	private JHashMap IfStateHash;
	private JHashMap SwitchStateHash;
	private JHashMap SwitchValueHash;

	// The defined constants
	private JHashMap Constants;

	/// <summary> Constructs a PageContext for per tag invocation information.</summary>
	///
	/// <param name="_tagEngine">the tag engine interpreting the page.
	/// </param>
	/// <param name="_parent">if non-NULL, the page context for the parent DOM
	///    element in which this page is being embedded.
	/// </param>
	/// <param name="_pd">a PageDescriptor for the source of this page.
	/// </param>
	/// <param name="_rc">the RequestContext for this request, if available.
	/// </param>
	/// <param name="_out">a stream in which to write the output of the interpreted page.
	/// </param>
public PageContext(TagEngine _tagEngine,
 		 PageContext _parent,
		 PageDescriptor _pd,
		 AwpxRequestContext _rc,
		 PageWriter _out) {
	// Resets the logger before the fields are assigned; the logger is then obtained for the
	// request's application.
	_AP_Init();
		Parent = _parent;
		Pd = _pd;
		Rc = _rc;
		TagEngine = _tagEngine;
		Out = _out;
		Lgr =
			BrileRix.Awpx.Utils.AwpxLoggerUtil
				.GetRenderLogger(_rc.GetApplicationId());

		//
		// Get root XML node
		//
		Doc = Pd.GetDocumentInstance().GetDOM();
		Root = Doc.DocumentElement;
		Pds = new JLinkedList();
		Values = new JHashMap();
		Values.Put("bozo", "Canada");
		// The DOCTYPE is written only in test mode and only for the root context. Its name is
		// always written as html.
		if (Rc.IsTestMode()) {
		XmlDocumentType doctype = Doc.DocumentType;
		if (Parent == null && doctype != null) { // only do this once, for the first page
			Out.Write("<!DOCTYPE");
			Out.Write(' ');
			Out.Write("html");
			Out.Write(' ');
			if (doctype.PublicId != null) {
				Out.Write("PUBLIC");
				Out.Write(' ');
				Out.Write('\"');
				Out.Write(doctype.PublicId);
				Out.Write('\"');
				Out.Write(' ');
				Out.Write('\"');
				Out.Write(doctype.SystemId);
				Out.Write('\"');
			} else {
				Out.Write(' ');
				Out.Write('[');
				Out.Write(' ');
				Out.Write(doctype.InternalSubset.Trim());
				Out.Write(' ');
				Out.Write(']');
				Out.Write(' ');
			}
			Out.Write(">\n");
		}
		}
	}

	private void _AP_Init() {
		Lgr = null;
	}

	//
	// Basic Support Methods
	//
	public virtual PageWriter GetOut() {
		return Out;
	}

	/// <summary> Answers whether this PageContext is the root instance.
	///
	/// </summary>
	/// <returns> true if  this object has no parent.
	/// </returns>
	public virtual bool IsRoot() {
		return GetParent()==null;
	}

	/// <summary> Answers the parent PageContext</summary>
	///
	/// <returns> the parent instance of this PageContext
	/// </returns>
	public virtual  PageContext GetParent() {
		return Parent;
	}

	/// <summary> Answers the root PageContext</summary>
	///
	/// <returns> the root instance of this PageContext
	/// </returns>
	public virtual  PageContext GetRoot() {
		// Follows parent links until it reaches the context with no parent.
		var pageContext = this;
		while (pageContext.GetParent() != null) {
			pageContext = pageContext.GetParent();
		}
		return pageContext;
	}

	//
	// RawContext
	//
	/// <summary> Begins the evaluation of Awpx form the XML root node.</summary>
	///
public virtual
 void Begin() {
		Descend(Root);
	}

	/// <summary> Answers the tag engine interpreting this page.</summary>
	public virtual
 TagEngine GetTagEngine() {
		return TagEngine;
	}

	/// <summary> Answers the value of the named attribute of the current element.</summary>
	///
	/// <param name="name">the name of the attribute.
	/// </param>
	public virtual
 String GetAttributeValue(String name) {
		// CurrentNode must be an element. A missing attribute and an empty one both give an empty
		// string.
		String value = ((XmlElement) CurrentNode).GetAttribute(name);
		return value;
	}

	/// <summary> Answers the value for the given id, searching the page, request,
	/// session and application scopes in that order.</summary>
	///
	/// <param name="id">the id of the value.
	/// </param>
	public virtual
 Object GetScopeObject(String id) {
		Object obj;
		// "this" always answers the rendered page handler and never searches the scopes. Other ids
		// are looked up in page, request, session and application scope, and the first non-null
		// value wins.
		if (id.Equals("this")) {
			obj = ((RequestContext) Rc).GetPageHandlerRendered();
		} else {
			obj = GetPageObject(id);
			if (obj == null) {
				obj = GetRequestObject(id);
				if (obj == null) {
					obj = GetSessionObject(id);
					if (obj == null) {
						obj = GetApplicationObject(id);
					}
				}
			}
		}
		return obj;
	}

	/// <summary> Sets the value for the given id in the first scope that holds it;
	/// an id held by no scope is set in the request scope.</summary>
	///
	/// <param name="id">the id of the value.
	/// </param>
	/// <param name="newObj">the new value.
	/// </param>
	public virtual
 void SetScopeObject(String id, Object newObj) {
		// A page id set to null still counts as held here, because page scope stores it as NULL.
		if (GetPageObject(id) != null) {
			SetPageObject(id, newObj);
		} else if (GetRequestObject(id) != null) {
			SetRequestObject(id, newObj);
		} else if (GetSessionObject(id) != null) {
			SetSessionObject(id, newObj);
		} else if (GetApplicationObject(id) != null) {
			SetApplicationObject(id, newObj);
		} else {
			SetRequestObject(id, newObj);
		}
	}

	/// <summary> Removes the value for the given id from the first scope that holds it.</summary>
	///
	/// <param name="id">the id of the value.
	/// </param>
	public virtual
 void RemoveScopeObject(String id) {
		// Only the first scope holding the id loses it, so a same-named value in a later scope
		// becomes visible afterwards.
		if (GetPageObject(id) != null) {
			RemovePageObject(id);
		} else if (GetRequestObject(id) != null) {
			RemoveRequestObject(id);
		} else if (GetSessionObject(id) != null) {
			RemoveSessionObject(id);
		} else if (GetApplicationObject(id) != null) {
			RemoveApplicationObject(id);
		}
	}

	/// <summary> Process the contents of the node that is the current node in this
	/// PageContext.
	///
	/// </summary>
	public virtual void ProcessContent() {
		// Descend moves CurrentNode to each child, so it is restored to the parent after the loop.
		// A non-element current node processes nothing.
		if (CurrentNode is XmlElement) {
			var parent = CurrentNode;
			var node = CurrentNode.FirstChild;
			while (node != null) {
				CurrentNode = node;
				Descend(node);
				node = node.NextSibling;
			}
			CurrentNode = parent;
		}
	}

	/// <summary> Process the contents of the given node.</summary>
	///
	/// <param name="node">the node for which to process children.
	/// </param>
public virtual
 void ProcessContent(XmlNode node) {
		// Descends into the node itself, so an element at node is run or written along with its
		// children.
		var save = CurrentNode;
		CurrentNode = node;
		Descend(node);
		CurrentNode = save;
	}

	/// <summary> Throws an exception informing the developer of a run-time error.</summary>
	///
	/// <param name="msg">a message to annotate the cause of this exception.
	/// </param>
public virtual
 void RuntimeError(String msg) {
		// Always throws, so code after a call is never reached.
		throw new System.InvalidOperationException(msg);
	}

	/// <summary>
	/// Walks one DOM node. An element whose namespace maps to a tag library and whose name has a
	/// tag descriptor runs a handler; any other element is written back as markup. Entity
	/// references are written as &amp;name; and text nodes are written as text. Comments,
	/// processing instructions, CDATA sections and whitespace nodes are not XmlText, so they write
	/// nothing.
	/// </summary>
	private void Descend(XmlNode node) {
		if (node is XmlElement) {
			TaglibDescriptor td = null;
			TagDescriptor tagDescriptor = null;
			String tag = node.LocalName;
			String nsURI = NodeSupport.GetNamespaceURI(node);
			String nsPrefix = NodeSupport.GetPrefix(node);
			CurrentNode = node;
			// An element in a namespace must belong to a registered tag library or rendering
			// stops. A name the library does not know is an error only when the library declares
			// all its tags; otherwise tagDescriptor stays null and the element is written as plain
			// markup.
			if (nsURI != null) {
				td =TagEngine.GetTaglib(nsURI);
				if (td == null) {
					throw
						new TagEngineException(
							Rc.GetTextOrKey("undef-ns", new Object[]{Pd
								.GetPageName(), tag, nsURI}));
				}
				tagDescriptor = td.GetTagDescriptor(tag);
				if (tagDescriptor == null && td.GetAllTagsDefined()) {
					throw
						new TagEngineException(
							Rc.GetTextOrKey("undef-tag", new Object[]{Pd
								.GetPageName(), tag, nsURI}));
				}
			}
			if (tagDescriptor != null) {
				TagHandler handler = tagDescriptor.InstantiateHandler();
				handler.SetPageContext(this);
				handler.SetCurrentNode(CurrentNode);
				XmlNamedNodeMap atts = CurrentNode.Attributes;
				JArrayList undefinedAttributes = null, uncheckedAttributes = null;
				if (atts != null) {
					var i = 0;
					var n = atts.Count;
					while (i < n) {
						XmlAttribute att = (XmlAttribute) atts.Item(i);
						String attName = att.Name;
						String attValue = att.Value, expandedAttValue = attValue;
						String attURI = NodeSupport.GetNamespaceURI(att);
						// Attributes in the AWP namespace are matched to handler properties by
						// local name. Attributes in the unchecked namespace skip property setting
						// and go to the handler as a separate list. Any other attribute is matched
						// by its qualified name.
						if (attURI != null) {
							if (attURI.Equals(TagEngine.AWP_NAMESPACE)) {
								attName = att.LocalName;
							} else if (attURI.
									Equals(TagEngine.AWPUNCHECKED_NAMESPACE)) {
								if (uncheckedAttributes == null) {
									uncheckedAttributes = new JArrayList();
								}
								uncheckedAttributes.Add(att);
								i++;
								continue;
							}
						}
						// An attribute the descriptor cannot set is an error only when the tag
						// declares all its attributes; otherwise the handler receives it in the
						// undefined list.
						if (!tagDescriptor.
								SetHandlerProperty(this, handler, attName,
									expandedAttValue)) {
							if (tagDescriptor.GetAllAtributesDefined()) {
								throw
									new TagEngineException(
										Rc.GetTextOrKey("bad-attribute",
											new Object[]{
											att.Name,
											tagDescriptor.GetName()}));
							}
							if (undefinedAttributes == null) {
								undefinedAttributes = new JArrayList();
							}
							undefinedAttributes.Add(att);
						}
						i++;
					}
				}
				JArrayList reqAtts = tagDescriptor.GetRequiredAttributes();
				var i1 = 0;
				var n1 = reqAtts.Size();
				while (i1 < n1) {
					AttributeDescriptor ad = (AttributeDescriptor) reqAtts.
						Get(i1);
					if (ad.IsRequired()) {
						// Required attributes are looked up in the raw attribute map by qualified
						// name.
						if (atts == null || atts.GetNamedItem(ad.GetName())==null) {
							throw
								new TagEngineException(
									Rc.GetTextOrKey("missing-req-attr",
										new Object[]{
										Pd.GetPageName(), tag, ad.GetName()}));
						}
					}
					i1++;
				}
				if (!tagDescriptor.GetHasContents()
						&& CurrentNode.HasChildNodes) {
					throw
						new TagEngineException(
							Rc.GetTextOrKey("child-not-allowed",
								new Object[]{
								Pd.GetPageName(), tag}));
				}
				handler.SetUndefinedAttributes(undefinedAttributes);
				handler.SetUncheckedAttributes(
					uncheckedAttributes);
				// Handlers form a chain through the parent link. Setting it before Execute lets
				// nested tags reach their enclosing handler. Restoring it afterwards gives the
				// next sibling the same parent as this tag.
				handler.SetParentTagHandler(LastKnownTagHandler);
				LastKnownTagHandler = handler;
				tagDescriptor.Execute(handler);

				LastKnownTagHandler = handler.GetParentTagHandler();
			} else {
				Out.Write('<');
				if (nsPrefix != null) {
					Out.Write(nsPrefix);
					Out.Write(':');
				}
				Out.Write(tag);
				XmlNamedNodeMap atts = node.Attributes;
				if (atts != null) {
					var i = 0;
					var n = atts.Count;
					while (i < n) {
						XmlAttribute att = (XmlAttribute) atts.Item(i);
						String attValue = att.Value;
						// Only attributes that hold an expression are evaluated; the result is
						// attribute-encoded before it is written.
						if (HasExpression(attValue)) {
							try {
								attValue = HttpUtility.HtmlAttributeEncode(
										EvaluateAttributeExpression(att,
										attValue));
							} catch (TagEngineException ex) {
								Out.Write(' ');
								Out.Write(att.Name);
								Out.Write('=');
								Out.Write('\"');
								Out.Write("ERROR");
								Out.Write('\"');
								Out.Write(' ');
								Out.Write('/');
								Out.Write('>');
								throw new TagEngineException(ex);
							}
						}
						Out.Write(' ');
						Out.Write(att.Name);
						Out.Write('=');
						Out.Write('\"');
						Out.Write(attValue);
						Out.Write('\"');
						i++;
					}
				}
				XmlNode child = node.FirstChild;
				// An element with no children is written in self-closing form.
				if (child == null) {
					Out.Write(' ');
					Out.Write('/');
					Out.Write('>');
				} else {
								Out.Write('>');
				Out.IncrementIndentLevel();
				// The sibling is read before Descend runs. When it is null, the indent is dropped
				// before the last child is written, so the last child and the closing tag sit at
				// the outer level. The loop only runs when there is a first child, so each element
				// gets exactly one decrement for its one increment.
				while (child!=null) {
					XmlNode sibling = child.NextSibling;
					// Hack: tell writer it must stop indenting when finally done
				if (sibling==null)
									Out.DecrementIndentLevel();
				Descend(child);
				child = sibling;
				}
								Out.Write('<');
				Out.Write('/');
				Out.Write(tag);
				Out.Write('>');
				}
			}
		} else if (node is XmlEntityReference) {
			Out.Write('&');
			Out.Write(node.Name);
			Out.Write(';');
		} else if (node is XmlText) {
			// In test mode text is written through the escaping writer; otherwise it is written as
			// literal text.
			if (Rc.IsTestMode())
				Out.WriteEscapedText(((XmlText)node).Data);
			else
				Out.WriteLiteralText(((XmlText)node).Data);
		}
	}

	/// <summary> Emits the text in an HTML error response.</summary>
	///
	/// <param name="text">the text to emit.
	/// </param>
	public virtual void EmitHtmlErrorText(String text) {
		Out.Write("</br><pre><font color='red' face='Courier'>");
		Out.Write(text);
		Out.Write("</font></pre></br>");
	}

	/// <summary> Answers whether an attribute value includes an expression.</summary>
	///
	/// <param name="attrValue">the value of the attribute.
	/// </param>
	/// <returns> true if the value starts with '@' or contains a back-quoted expression.
	/// </returns>
	public virtual bool HasExpression(String attrValue) {
		if (attrValue == null || attrValue.Length == 0) {
			return false;
		}
		return attrValue[0] == '@'||attrValue.IndexOf('`')!=-1;
	}

	/// <summary> Answers the evaluated class attribute value</summary>
	///
	/// <param name="ad">an object, either AttributeDescriptor, XmlAttribute or
	/// TagDescriptor
	/// </param>
	/// <param name="attrValue">the value of the attribute.
	/// </param>
	public virtual String EvaluateAttributeExpression(Object ad, String attrValue) {

		// Check for @ expression
		if (attrValue[0] == '@') {
			// A leading '@' makes the whole rest of the value one expression. Callers must pass a
			// non-empty value, because the first character is read without a check.
			return EvaluateStringExpression(ad, attrValue.Substring(1));
		}
		return EvaluateEmbeddedExpressions(ad, attrValue);

	}

	/// <summary> Answers the evaluated embedded expression(s).</summary>
	///
	/// <param name="ad">an object, either AttributeDescriptor, XmlAttribute or
	/// TagDescriptor
	/// </param>
	/// <param name="value">the value of the attribute.
	/// </param>
	private String EvaluateEmbeddedExpressions(Object ad, String value) {

		// Optimisation: assume at least one ` by assuming the resulting
		// string buffer doubles the size of name
		var buf = new StringBuilder(2*value.Length);
		// Backquoted spans are replaced by their values and the text between them is copied. For
		// example, "a`x`b`y`c" becomes "a" + x + "b" + y + "c". A lone unmatched backquote and
		// everything after it are copied unchanged, so "a`x" stays "a`x".
		var lastStop = 0;
		var start = value.IndexOf('`');
		if (start == -1) {
			return value;
		}
		while (start!=-1) {
			var stop = value.IndexOf('`',start+1);
			if (stop == -1) {
				buf.Append(value.Substring(lastStop));
				break;
			}
			buf.Append(StringSupport.Substring(value, lastStop, start));
			buf.Append(EvaluateStringExpression(ad, StringSupport.Substring(value, start+1, stop)));
			lastStop = stop+1;
			start = value.IndexOf('`',lastStop);
			if (start == -1) {
				buf.Append(value.Substring(lastStop));
				break;
			}
		}
		return buf.ToString();

	}

	/// <summary> Answers the evaluated string expression</summary>
	///
	/// <param name="ad">an object, either AttributeDescriptor, XmlAttribute or
	/// TagDescriptor
	/// </param>
	/// <param name="expr">an expression.
	/// </param>
	/// <exception cref="TagEngineException">if the expression cannot be evaluated.
	/// </exception>
	/// <returns> The value as a String.
	/// </returns>
	public virtual
 String EvaluateStringExpression(Object ad,
			String expr) {
		var e = new Expression(expr, this);
		String value = null;
		OperandToken op = null;
		String errMsg = null;
		try {
			e.Compile();
			op = e.Evaluate();
			// Booleans render as lowercase "true" or "false". A null object or an unresolved
			// variable is an error, not an empty string.
			switch (op.GetOperandType()) {
				case Expression.T_BOOLEAN:
					value = op.GetAsBoolean() ? "true" : "false";
					break;
				case Expression.T_STRING:
				case Expression.T_INTEGER:
				case Expression.T_NUMBER:
					value = op.GetAsString();
					break;
				case Expression.T_OBJECT:
					Object t = op.GetAsObject();
					if (t == null) {
						errMsg = EvalError(ad, expr, "evaluates to NULL");
					} else {
						value = t.ToString();
					}

					break;
				case Expression.T_VAR_REF:
					errMsg = EvalError(ad, expr, "has undefined variable");
					break;
				default:
					errMsg =
							EvalError(ad, expr,
									"returned an impossible type ("+op.GetOperandType()+")");
					break;
			}
		}
		 catch (ExSyntax ex) {
			errMsg = EvalError(ad, expr, "has a syntax error: "+
					Support.ToString(ex.Message));

		} catch (ExEval ex) {
			errMsg = EvalError(ad, expr, "has an evaluation error: "+
					Support.ToString(ex.Message));

		} catch (ExNoValue ex) {
			errMsg = EvalError(ad, expr, "has a value error: "+
					Support.ToString(ex.Message));
		}
		// Every failure becomes a TagEngineException whose message is the inline red-font markup
		// built by EvalError.
		if (errMsg != null) {
			throw
				new TagEngineException(errMsg);
		}
		return value;
	}

	/// <summary> Answers the evaluated boolean expression</summary>
	///
	/// <param name="ad">the attribute descriptor for the expansion.
	/// </param>
	/// <param name="expr">an expression.
	/// </param>
	/// <exception cref="TagEngineException">if the expression cannot be evaluated.
	/// </exception>
	/// <returns> The boolean expression value.
	/// </returns>
	public virtual
	JBoolean EvaluateBooleanExpression(AttributeDescriptor ad,
			String expr) {
		var e = new Expression(expr, this);
		JBoolean value = null;
		OperandToken op = null;
		String errMsg = null;
		try {
			e.Compile();
			op = e.Evaluate();
			switch (op.GetOperandType()) {
				case Expression.T_BOOLEAN:
					break;
				case Expression.T_STRING:
				case Expression.T_NUMBER:
				case Expression.T_INTEGER:
				case Expression.T_OBJECT:
					break;
				case Expression.T_VAR_REF:
					errMsg = EvalError(ad, expr, "has undefined variable");
					break;
				default:
					errMsg =
							EvalError(ad, expr,
									"returned an impossible type ("+op.GetOperandType()+")");
					break;
			}
			// Every operand type except an unresolved variable is coerced with GetAsBoolean, so
			// strings, numbers and objects are all accepted.
			value = op.GetAsBoolean() ? JBoolean.TRUE : JBoolean.FALSE;
		}
		 catch (ExSyntax ex) {
			errMsg = EvalError(ad, expr,
					"has a syntax error: "+Support.ToString(ex.Message));
		} catch (ExEval ex) {
			errMsg = EvalError(ad, expr,
					"has an evaluation error: "+Support.ToString(ex.Message));
		} catch (ExNoValue ex) {
			errMsg = EvalError(ad, expr,
					"has a value error: "+Support.ToString(ex.Message));
		}
		if (errMsg != null) {
			throw new TagEngineException(errMsg);
		}
		return value;
	}

	/// <summary> Answers the evaluated object expression</summary>
	///
	/// <param name="ad">the attribute descriptor for the expansion.
	/// </param>
	/// <param name="expr">an expression.
	/// </param>
	/// <exception cref="TagEngineException">if the expression cannot be evaluated.
	/// </exception>
	/// <returns> The object expression value.
	/// </returns>
	public virtual
	Object EvaluateObjectExpression(AttributeDescriptor ad,
			String expr) {
		var e = new Expression(expr, this);
		Object value = null;
		OperandToken op = null;
		String errMsg = null;
		try {
			e.Compile();
			op = e.Evaluate();
			switch (op.GetOperandType()) {
				case Expression.T_BOOLEAN:
				case Expression.T_STRING:
				case Expression.T_INTEGER:
				case Expression.T_NUMBER:
				case Expression.T_OBJECT:
					break;
				case Expression.T_VAR_REF:
					errMsg = EvalError(ad, expr, "has undefined variable");
					break;
				default:
					errMsg =
							EvalError(ad, expr,
									"returned an impossible type ("+op.GetOperandType()+")");
					break;
			}
			value = op.GetAsObject();
			// A null result is an error, so this method never returns null.
			if (value == null) {
				errMsg = EvalError(ad, expr, "evaluates to NULL");
			}
		}
		 catch (ExSyntax ex) {
			errMsg = EvalError(ad, expr, "has a syntax error: "+
					Support.ToString(ex.Message));

		} catch (ExEval ex) {
			errMsg = EvalError(ad, expr, "has an evaluation error: "+
					Support.ToString(ex.Message));

		} catch (ExNoValue ex) {
			errMsg = EvalError(ad, expr, "has a value error: "+
					Support.ToString(ex.Message));
		}
		if (errMsg != null) {
			throw
				new TagEngineException(errMsg);
		}
		return value;
	}

	/// <summary> Answers the deferred evaluation integer expression</summary>
	///
	/// <param name="ad">the attribute descriptor for the expansion.
	/// </param>
	/// <param name="expr">an expression.
	/// </param>
	/// <exception cref="TagEngineException">if the expression cannot be evaluated.
	/// </exception>
	/// <returns> The result of the expression, as an Integer Object
	///    or null if the result is undefined.
	/// </returns>
	public virtual
	JInteger EvaluateIntegerExpression(AttributeDescriptor ad,
			String expr) {
		var e = new Expression(expr, this);
		JInteger value = null;
		OperandToken op = null;
		String errMsg = null;
		try {
			e.Compile();
			op = e.Evaluate();
			switch (op.GetOperandType()) {
				case Expression.T_STRING:
				case Expression.T_BOOLEAN:
					errMsg =
							EvalError(ad, expr,
									"resolved to '"+Support.ToString(op.GetAsString())+
									"' instead of an integer");
					break;
				case Expression.T_OBJECT:
					Object o = op.GetAsObject();
					if (o == null) {
						errMsg =
								EvalError(ad, expr,
										"evaluates to NULL instead of an integer");
					} else {
						errMsg =
								EvalError(ad, expr,
									"resolved to '"+Support.ToString(op.GetAsString())+
									"' instead of an integer");
					}
					break;
				// Only numeric operands are accepted. A variable holding the string "42" still
				// passes, because VarValue has already turned it into T_INTEGER. Every other path
				// sets an error, so a returned value is never null.
				case Expression.T_INTEGER:
				case Expression.T_NUMBER:
					value = new JInteger(op.GetAsInteger());
					break;
				case Expression.T_VAR_REF:
					errMsg = EvalError(ad, expr, "has undefined variable");
					break;
				default:
					errMsg =
							EvalError(ad, expr,
									"returned an impossible type ("+op.GetOperandType()+")");
					break;
			}
		}
		 catch (ExSyntax ex) {
			errMsg = EvalError(ad, expr, "has a syntax error: "+
					Support.ToString(ex.Message));
		} catch (ExEval ex) {
			errMsg = EvalError(ad, expr, "has an evaluation error: "+
					Support.ToString(ex.Message));
		} catch (ExNoValue ex) {
			errMsg = EvalError(ad, expr, "has a value error: "+
					Support.ToString(ex.Message));
		}
		if (errMsg != null) {
			throw
				new TagEngineException(errMsg);
		}
		return value;
	}

	/// <summary> Answers the evaluated double expression</summary>
	///
	/// <param name="ad">the attribute descriptor for the expansion.
	/// </param>
	/// <param name="expr">an expression.
	/// </param>
	/// <exception cref="TagEngineException">if the expression cannot be evaluated.
	/// </exception>
	/// <returns> The result of the expression, as a Double Object
	///    or null if the result is undefined.
	/// </returns>
	public virtual
	JDouble EvaluateDoubleExpression(AttributeDescriptor ad,
			String expr) {
		Expression e = new Expression(expr, this);
		JDouble value = null;
		OperandToken op = null;
		String errMsg = null;

		try {
e.Compile();
			op = e.Evaluate();
			switch (op.GetOperandType()) {
				case Expression.T_STRING:
				case Expression.T_BOOLEAN:
					errMsg =
							EvalError(ad, expr,
									"resolved to '"+Support.ToString(op.GetAsString())+
									"' instead of a floating point number");
					break;
				case Expression.T_OBJECT:
					Object o = op.GetAsObject();
					if (o == null) {
						errMsg =
							EvalError(ad, expr,
									"evaluates to NULL instead of a floating point number");
					} else {
						errMsg =
								EvalError(ad, expr,
									"resolved to '"+Support.ToString(op.GetAsString())+
									"' instead of a floating point number");
					}
					break;
				case Expression.T_INTEGER:
				case Expression.T_NUMBER:
					value = new JDouble(op.GetAsDouble());
					break;
				case Expression.T_VAR_REF:
					errMsg = EvalError(ad, expr, "has undefined variable");
					break;
				default:
					errMsg =
							EvalError(ad, expr,
									"returned an impossible type ("+op.GetOperandType()+")");
					break;
			}
		}
		 catch (ExSyntax ex) {
			errMsg = EvalError(ad, expr, "has a syntax error: "+
					Support.ToString(ex.Message));
		} catch (ExEval ex) {
			errMsg = EvalError(ad, expr, "has an evaluation error: "+
					Support.ToString(ex.Message));
		} catch (ExNoValue ex) {
			errMsg = EvalError(ad, expr, "has a value error: "+
					Support.ToString(ex.Message));
		}
		if (errMsg != null) {
			throw
				new TagEngineException(errMsg);
		}
		return value;
	}

	private String EvalError(Object obj, String expr, String msg) {
		// The error text names the tag attribute or HTML attribute when the context object is one
		// of these. An attribute with no owner element, or any other object, gets the generic
		// wording.
		if (obj is AttributeDescriptor) {
			var ad = (AttributeDescriptor) obj;
			TagDescriptor td = ad.GetTagDescriptor();
			return InlineError("In attribute '"+Support.ToString(ad.GetName())+"' of tag '"+Support.ToString(td.GetName())+"', expression ["+
					Support.ToString(expr)+"] "+Support.ToString(msg));

		} else if (obj is XmlAttribute) {
			var att = (XmlAttribute)obj;
			XmlElement el = att.OwnerElement;
			if (el != null) {
				return InlineError("In attribute '"+Support.ToString(att.Name)+"' of HTML element '"+Support.ToString(el.Name)+"', expression ["+
						Support.ToString(expr)+"] "+Support.ToString(msg));

			}
		}
		return
			InlineError("Expression '"+Support.ToString(expr)+"' "+Support.ToString(msg));

	}

	/// <summary> Answers the evaluated expression string with markup for inline
	/// error color.
	/// </summary>
	///
	/// <param name="msg">the error message.
	/// </param>
	/// <returns> the markup for an inline error.
	/// </returns>
	public virtual
 String InlineError(String msg) {
		return
			"<font color='red' face='Courier'>"+Support.ToString(msg)+"</font>";

	}

	/// <summary> Answers whether a variable is defined with a value or an expression whose value is defined.
	///    A variable defined with a value of NULL is considered undefined.</summary>
	///
	/// <param name="name">the usage-representation of the variable.
	/// </param>
	/// <returns> true if the variable is defined.
	/// </returns>
	public virtual
 bool VarExists(String name) {
		Object value = null;
		if (name != null) {
		//
		// TRUE/FALSE/NULL literals
		//
		if (name.Equals("true") || name.Equals("false") || name.Equals("null")) {
			return true;
		}

		//
		// Expression: name followed by dots and expressions terminated by destination symbol (Page, Session, Application, etc.)
		//
		if (name.Length > 1) {
			var iDot = name.IndexOf('.');
			// Prefixed names are resolved with the same rules as VarValue, but errors here are
			// raised as ExSyntax.
			if (iDot > 0) {
				var symbol = name.Substring(0,iDot);
				var remainder = name.Substring(iDot+1);
				Object obj = null;
				if (symbol.Equals("request")) {
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						symbol = remainder.Substring(0, iDot);
						remainder = remainder.Substring(iDot + 1);
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExSyntax("'request.' is illegal in an expression");
					}
					symbol = EvalConstant(symbol);
					obj = GetRequestObject(symbol);
				} else if (symbol.Equals("session")) {
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						symbol = remainder.Substring(0, iDot);
						remainder = remainder.Substring(iDot + 1);
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExSyntax("'session.' is illegal in an expression");
					}
					symbol = EvalConstant(symbol);
					obj = GetSessionObject(symbol);
				} else if (symbol.Equals("page")) {
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						symbol = remainder.Substring(0, iDot);
						remainder = remainder.Substring(iDot + 1);
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExSyntax("'page.' is illegal in an expression");
					}
					symbol = EvalConstant(symbol);
					obj = GetPageObject(symbol);
				} else if (symbol.Equals("this") || symbol.Equals("rc") ||
						symbol.Equals("pc")) {
					if (remainder.Length > 0) {
						if (symbol.Equals("this")) {
							obj = ((RequestContext) Rc).GetPageHandlerRendered();
						} else if (symbol.Equals("rc")) {
							obj = Rc;
						} else if (symbol.Equals("pc")) {
							obj = this;
						}
						if (obj==null) {
							throw new ExSyntax("There is no page handler defined so '"+Support.ToString(symbol)+".' is illegal");
						}
					}
					else
						throw new ExSyntax("'"+Support.ToString(symbol)+".' is illegal in an expression");
				} else if (symbol.Equals("param")) {
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						throw new ExSyntax(
								"'"+Support.ToString(name)+"' is illegal in an expression because parameters are Strings and have no properties");
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExSyntax("'param.' is illegal in an expression");
					}
					obj = GetParameter(symbol);
				} else {
					symbol = EvalConstant(symbol);
					obj = GetPageObject(symbol);
				}
				if (obj != null) {
					if (obj==NullObject.NULL) {
						throw new ExSyntax("Variable '"+Support.ToString(name)+"' is defined but has a value of NULL");
					}
					// Unlike VarValue, a found object with a property path counts as existing even
					// when the property value is null. A stored NULL throws instead of answering
					// false.
					if (remainder==null) {
						value = obj;
					} else
					try {
						value = AwpxReflectionUtil.Get(obj, remainder);
					}
					catch (ArgumentException ex) {
						throw new ExSyntax(ex.Message);
					}
					return true;
				}
			} else {
				// name is just the name of the object
				name = EvalConstant(name);
				value = GetPageObject(name);
			}
		}
		}
		if (value != null) {
			return true;
		}
		return false;
	}

	/// <summary> Answers whether a method is supported by the context evaluation
	///    class with the given name.</summary>
	///
	/// <param name="name">the name of the function.
	/// </param>
	/// <returns> true if the function is defined.
	/// </returns>
	public virtual
 bool FuncExists(String name) {
		// This list must match the branches of FuncValue; a listed name that FuncValue does not
		// handle evaluates to an unresolved reference.
		if (name.CompareTo("eval")==0 ||
			name.CompareTo("get")==0 ||
			name.CompareTo("isMember")==0 ||
			name.CompareTo("hasValue")==0 ||
			name.CompareTo("text")==0 ||
			name.CompareTo("format")==0) {

            return true;
		} else {
			return false;
		}
	}

	public virtual
	OperandToken VarValue(OperandToken t) {
		Object value = null;
		String sym = t.GetAsString();
		if (sym != null) {
		//
		// TRUE/FALSE/NULL literals
		//
		if (sym.Equals("true")) {
			return new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, true);
		}
		if (sym.Equals("false")) {
			return new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, false);
		}
		if (sym.Equals("null")) {
			return new OperandToken(t.GetColumn(), Expression.T_OBJECT, (Object) null);
		}

		//
		// Expression: sym followed by dots and expressions terminated by destination symbol (Page, Session, Application, etc.)
		//
		if (sym.Length > 1) {
				var iDot = sym.IndexOf('.');
			if (iDot > 0) {
				var symbol = sym.Substring(0,iDot);
				var remainder = sym.Substring(iDot+1);
				Object obj = null;
				if (symbol.Equals("request")) {
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						symbol = remainder.Substring(0, iDot);
						remainder = remainder.Substring(iDot + 1);
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExEval("'request.' is illegal in an expression");
					}
					symbol = EvalConstant(symbol);
					obj = GetRequestObject(symbol);
				} else if (symbol.Equals("session")) {
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						symbol = remainder.Substring(0, iDot);
						remainder = remainder.Substring(iDot + 1);
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExEval("'session.' is illegal in an expression");
					}
					symbol = EvalConstant(symbol);
					obj = GetSessionObject(symbol);
				} else if (symbol.Equals("page")) {
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						symbol = remainder.Substring(0, iDot);
						remainder = remainder.Substring(iDot + 1);
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExEval("'page.' is illegal in an expression");
					}
					symbol = EvalConstant(symbol);
					obj = GetPageObject(symbol);
				} else if (symbol.Equals("this") || symbol.Equals("rc") ||
						symbol.Equals("pc")) {
					if (remainder.Length > 0) {
						if (symbol.Equals("this")) {
							// "this", "rc" and "pc" require a property path. "pc" gives
							// expressions reflective access to this PageContext.
							obj = ((RequestContext) Rc).GetPageHandlerRendered();
						} else if (symbol.Equals("rc")) {
							obj = Rc;
						} else if (symbol.Equals("pc")) {
							obj = this;
						}
					} else {
						throw new ExEval("'"+Support.ToString(symbol)+".' is illegal in an expression");
					}
				} else if (symbol.Equals("param")) {
					// Parameters are request strings. A property path after them is rejected, and
					// they do not go through constant substitution.
					iDot = remainder.IndexOf('.');
					if (iDot > 0) {
						throw new ExSyntax(
								"'"+Support.ToString(sym)+"' is illegal in an expression because parameters are Strings and have no properties");
					}
					else if (iDot < 0) {
						symbol = remainder;
						remainder = null;
					} else {
						throw new ExSyntax("'param.' is illegal in an expression");
					}

					obj = GetParameter(symbol);
				} else {
					symbol = EvalConstant(symbol);
					obj = GetPageObject(symbol);
				}

				// NullObject.NULL marks a value that was stored as null. Following a property path
				// from it is a syntax error; on its own it becomes an object operand holding null.
				if (obj == NullObject.NULL) {
					if (remainder!=null) {
						throw new ExSyntax("Variable '"+Support.ToString(sym)+"' is defined but has a value of NULL");
					}
					value = obj;
				}
				else if (remainder==null) {
					value = obj;
				} else {
					// A property the reflection helper rejects with ArgumentException leaves value
					// null, so the token becomes an unresolved T_VAR_REF. A property that exists
					// but is null becomes NULL and yields a null object operand.
					try {
						value = AwpxReflectionUtil.Get(obj, remainder);
						if (value==null) {
							value = NullObject.NULL;
						}
					} catch (ArgumentException ) { // if not now a defined by property, do nothing
					}
				}
			} else {
				// sym is just the name of the object
				sym = EvalConstant(sym);
				value = GetPageObject(sym);
			}
		}
		}
		if (value == null) {
			Lgr.Warning(
				"2 PROPERTY HAS NULL VALUE "+Support.ToString(sym));
			return new OperandToken(t.GetColumn(), Expression.T_VAR_REF, sym);
		}
		if (value == NullObject.NULL) {
			return new OperandToken(t.GetColumn(), Expression.T_OBJECT, (Object) null);
		}

		OperandToken ot = null;
		// String values are trimmed and tried first as an integer, then as a double. Only if both
		// fail is the untrimmed string kept. For example, " 42 " gives T_INTEGER 42, "3.5" gives
		// T_NUMBER 3.5, and "abc" stays T_STRING.
		if (value is String) {
			var str = (String)value;
			str = str.Trim();
			try {
				var l = JLong.ParseLong(str);
				ot = new OperandToken(t.GetColumn(), Expression.T_INTEGER, l);
			} catch (FormatException) {/* Not an integer*/
			}
			if (ot == null)
				try {
					var d = JDouble.ParseDouble(str);
					ot = new OperandToken(t.GetColumn(), Expression.T_NUMBER, d);
				} catch (FormatException) {/* Not a number */
				}
			if (ot == null) {
				ot = new OperandToken(t.GetColumn(), Expression.T_STRING, (String) value);
			}
		} else if (value is JBoolean) {
			ot = new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, ((JBoolean) value).BooleanValue());
		} else if (value is JInteger) {
			ot = new OperandToken(t.GetColumn(), Expression.T_INTEGER, ((JInteger) value).IntValue());
		} else if (value is JLong) {
			ot = new OperandToken(t.GetColumn(), Expression.T_INTEGER, ((JLong) value).LongValue());
		} else if (value is JNumber) {
			ot = new OperandToken(t.GetColumn(), Expression.T_NUMBER, ((JNumber)value).DoubleValue());
		} else {
			ot = new OperandToken(t.GetColumn(), Expression.T_OBJECT, value);
		}

		return ot;
	}

	/// <summary> Answers the evaluated value of a function.</summary>
	///
	/// <param name="t">the function operand
	/// </param>
	/// <param name="args">a list of one or more OperandToken argument items
	/// </param>
public virtual
	OperandToken FuncValue(OperandToken t, JArrayList args) {
		var func = t.GetAsString();
		// get rid of the '(' at the end of the function name
		func = func.Substring(0, func.Length-1);
		// The function name token includes its trailing "(", which is stripped before matching. A
		// name that matches no branch comes back as an unresolved T_VAR_REF.
		if (func.CompareTo("eval")==0) {
			// expression must be syntactically valid or exception thrown
			String expr = ((OperandToken)args.Get(0)).GetAsString();
			var e = new Expression(expr, this);
			OperandToken operand = null;
			String errMsg = null;
			try {
				e.Compile();
				operand = e.Evaluate();
			}
			 catch (ExSyntax ex) {
				errMsg = "Expression '"+Support.ToString(expr)+"' has Syntax Error: "+
						Support.ToString(ex.Message);

			} catch (ExEval ex) {
				errMsg = "Expression '"+Support.ToString(expr)+"' has Evaluation Error: "+
						Support.ToString(ex.Message);

			} catch (ExNoValue ex) {
				errMsg = "Expression '"+Support.ToString(expr)+"' has Value Error: "+
						Support.ToString(ex.Message);
			}

			// Unlike the other functions, eval reports failures as a string value in the output
			// and does not throw.
			if (errMsg != null) {
			 	return new OperandToken(t.GetColumn(), Expression.T_STRING, errMsg);
			}

			return operand;
		} else if (func.Equals("get")) {
			Object value = null;
			String msg =
				"Function 'get' requires exactly two arguments, (HashTable,Key) or (List,Index)";

			// check number operands
			if (args.Size() != 2) {
				throw
					new ExSyntax(msg);
			}
			OperandToken container = (OperandToken)args.Get(0);
			OperandToken key = (OperandToken)args.Get(1);
			Object o = container.GetAsObject();
			if (container.GetOperandType() != Expression.T_OBJECT) {
				throw
					new ExSyntax(Support.ToString(msg)+" (the first argument is not an object)");
			}
			// For a map the key is compared as an object, and a missing or null entry is an
			// evaluation error. For a list the index must be numeric and within 0..Size-1; a
			// T_NUMBER index is converted with GetAsInteger.
			if (o is IJMap) {
				var h = (IJMap) o;
				Object k = key.GetAsObject();
				value = h.Get(k);
				if (value == null) {
					throw
						new ExEval("There is no value in the HashTable with a key of '"+Support.ToString(k.ToString())+"'");
				}
			} else if (o is IJList) {
				var list = (IJList) o;
				if (key.GetOperandType() != Expression.T_NUMBER &&
						key.GetOperandType() != Expression.T_INTEGER) {
					throw
						new ExSyntax(Support.ToString(msg)+" (the second argument is '"+Support.ToString(key.GetAsString())+
							"' which does not evaluate to a number)");
				}
				var i = key.GetAsInteger();
				if (i < 0 || i >= list.Size()) {
					throw
						new ExSyntax(Support.ToString(msg)+" (the second argument evaluates to "+i+
							", which is an invalid index)");
				}
				value = list.Get(i);
			} else {
				throw
					new ExSyntax(Support.ToString(msg)+" (the first argument is of class "+Support.ToString(o.GetType().FullName)+")");
			}
			return new OperandToken(t.GetColumn(), Expression.T_OBJECT, value);
		} else if (func.CompareTo("hasValue")==0) {
			// True only when no argument is unresolved, so a call with no arguments is true.
			bool signal = true;
			var i = 0;
			var n = args.Size();
			while (i < n) {
				OperandToken element = (OperandToken)args.Get(i);
				if (element.GetOperandType()==UNRESOLVED_OPERAND_TYPE) {
					signal = false;
					break;
				}
				i++;
			}
			return new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, signal);
		} else if (func.CompareTo("isMember")==0) {
			// Compares the first argument with each of the rest using the first argument's type;
			// the first match answers true. For example, isMember(2, 1, 2) is true. Any unresolved
			// argument makes the result unresolved, and fewer than two arguments give false.
			var numberOfOperands = args.Size();

			// check number operands
			if (numberOfOperands > 1) {
				var leader = (OperandToken)args.Get(0);
				if (leader.GetOperandType()==UNRESOLVED_OPERAND_TYPE) {
					return new OperandToken(leader.GetColumn(), UNRESOLVED_OPERAND_TYPE, leader.GetAsString());
				}
				var i = 1;
				var n = numberOfOperands;

				while (i < n) {
					OperandToken element = (OperandToken)args.Get(i);
					if (element.GetOperandType()==UNRESOLVED_OPERAND_TYPE) {
						return new OperandToken(element.GetColumn(), UNRESOLVED_OPERAND_TYPE, element.GetAsString());
					}
					switch (leader.GetOperandType()) {
						case Expression.T_BOOLEAN:
							if (leader.GetAsBoolean() == element.GetAsBoolean()) {
								return
									new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, true);
							}
							break;
						case Expression.T_NUMBER:
							if (leader.GetAsDouble() == element.GetAsDouble()) {
								return
									new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, true);
							}
							break;
						case Expression.T_INTEGER:
							if (leader.GetAsLong() == element.GetAsLong()) {
								return
									new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, true);
							}
							break;
						case Expression.T_STRING:
							if (leader.GetAsString().Equals(element.GetAsString())) {
								return
									new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, true);
							}
							break;
						case Expression.T_OBJECT:
							if (leader.GetAsObject().Equals(element.GetAsObject())) {
								return
									new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, true);
							}
							break;
					}
					i++;
				}
			}
			return new OperandToken(t.GetColumn(), Expression.T_BOOLEAN, false);
		} else if (func.CompareTo("text")==0) {
			// expression must be syntactically valid or exception thrown
			if (args.Size() < 1) {
				throw
					new ExSyntax("Function 'text' requires at least one argument");
			}
			OperandToken keyOperand = (OperandToken)args.Get(0);
			var textParams = new String[args.Size()-1];
			var i = 0;
			var n = textParams.Length;
			while (i < n) {
				textParams[i] =
					((OperandToken)args.Get(i+1)).GetAsString();
				i++;
			}
			String textValue = null;
			// The first argument is the text key and the rest are substitution values. A missing
			// key yields a T_STRING operand whose value is null.
			if (textParams.Length > 0) {
				textValue =
						GetTextOrNull(keyOperand.GetAsString(), textParams);
			} else {
				textValue = GetTextOrNull(keyOperand.GetAsString());
			}
			return new OperandToken(t.GetColumn(), Expression.T_STRING, textValue);
		}
		else if (func.CompareTo("format")==0) {
			var msg =
				"Function 'format' requires at least two arguments, (Value,'Formatter','NAME=VALUE','NAME=VALUE',...)";

			// check number operands
			if (args.Size() < 2) {
				throw
					new ExSyntax(msg);
			}
			try {
				OperandToken objectOp = (OperandToken)args.Get(0);
				OperandToken withFormatter = (OperandToken) args.Get(1);
				var parameters = new JHashMap();
				var i = 2;
				var n = args.Size();
				while (i < n) {
					// Each argument after the second must contain '=' and is split at the first
					// one. For example, "pattern=a=b" gives name "pattern" and value "a=b".
					OperandToken item = (OperandToken)args.Get(i);
					var token = item.GetAsString();
					var iEqual = token.IndexOf('=');
					var name = token.Substring(0,iEqual);
					String paramValue = token.Substring(iEqual+1);
					parameters.Put(name, paramValue);
					i++;
				}
				var app = GetTagEngine().GetApplicationObject();
				var module = (AwpxModule) app.GetModule(Rc.GetModuleId());
				var formatterName = withFormatter.GetAsString();
				// The formatter is looked up by name within the current request's module. Failures
				// inside it are logged and rethrown as evaluation errors.
				var formatter = AwpxFormatterFactory.Create(module,formatterName,parameters);
				if (formatter==null) {
					throw
							new ExEval("No formatter found with name '" + Support.ToString(formatterName) + "'");
				}
				String value = formatter.Format(Rc, objectOp.GetAsObject());
				return
						new OperandToken(t.GetColumn(), Expression.T_STRING, value);
			}
			 catch (AwpxException ex) {
				Lgr.Severe("Function 'format' evaluation failed: "+Support.ToString(ex));
				throw new ExEval("Function 'format' evaluation failed: "+Support.ToString(ex));
			}
		}
		return new OperandToken(t.GetColumn(), Expression.T_VAR_REF, func);
	}

	//
	// Convenience and extension methods
	//
	//

	/// <summary> Answer the value of the parameter, after string canonicalization
	/// is complete.
	///
	/// </summary>
	/// <param name="name">the name of the parameter
	/// </param>
	/// <returns> the parameter value as a string
	/// </returns>
	public virtual
 String GetParameter(String name) {
		if (Rc == null) {
			return null;
		}
		return Rc.GetRawParameter(name);
	}

	/// <summary> Answer the name of the current page in the web.</summary>
	///
	/// <param name="localeSpecific">true if the current page name including
	///    locale extensions should be answered; <tt>false</tt> for the bare
	///    page name
	/// </param>
	/// <returns> a string representation of the name, either absolute (starting with "/") or relative (not starting
	/// with "/").
	/// </returns>
	public virtual
 String GetCurrentWebPageName(bool localeSpecific) {
		PageDescriptor descriptor = null;
		// When descriptors have been pushed, the first one pushed is used, which is the page that
		// was current before the first push. The result always starts with "/", so "dir/page"
		// becomes "/dir/page".
		if (Pds.Size() > 0) {
			descriptor = (PageDescriptor)Pds.GetFirst();
		} else {
			descriptor = Pd;
		}
		String name =
			localeSpecific ? descriptor.GetPageName() :
			descriptor.GetRawPageName();
		if (!name.StartsWith("/")) {
			return
				"/"+Support.ToString(name);
		} else {
			return
				name;
		}
	}

	//
	// PageContextHandlerDelegate
	//

	/// <summary> Returns the current page descriptor for this page context
	///
	/// </summary>
	public virtual
 PageDescriptor GetPageDescriptor() {

		return Pd;
	}

	/// <summary> Pushes the current PageDescriptor and makes the given
	///    PageDescriptor the current one.
	///
	/// </summary>
	public virtual
	void PushPageDescriptor(PageDescriptor value) {
		// Pushes and pops must pair up; the list acts as a stack with the newest descriptor at the
		// end.
		Pds.Add(Pd);
		Pd = value;
	}

	/// <summary> Answers the current PageDescriptor and makes the
	/// previously pushed PageDescriptor the current one.
	///
	/// </summary>
	public virtual
	PageDescriptor PopPageDescriptor() {
		PageDescriptor save = Pd;
		Pd = (PageDescriptor) Pds.RemoveLast();
		return save;
	}

	/// <summary> Answers the text message corresponding to the given key with no
	/// substitution parameters.
	///
	/// </summary>
	/// <param name="key">the resource key.
	/// </param>
	/// <returns> a text message.
	/// </returns>
	public virtual
	String GetTextOrKey(String key) {
		TextManager tm = Pd.GetTextManager(Rc);
		String value = null;

		// Without a text manager the literal "No Text Manager" is returned instead of the text. A
		// missing key returns the key itself.
		if (tm == null) {
			Lgr.Severe("getTextManager() returned NULL");
			value = "No Text Manager";
		} else
		try {
			value = tm.GetTextStrict(key);
		}
		catch (JMissingResourceException) {
			value = key;
		}
		return value;

	}

	public virtual
	String GetTextOrKey(String key, params Object[] args) {
		TextManager tm = Pd.GetTextManager(Rc);
		String value = null;

		if (tm == null) {
			Lgr.Severe("getTextManager() returned NULL");
			value = "No Text Manager";
		} else
		try {
			value = tm.GetTextStrict(key, args);
		}
		catch (JMissingResourceException) {
			value = key;
		}
		return value;

	}

	public virtual
 String GetTextOrNull(String key) {
		TextManager tm = Pd.GetTextManager(Rc);
		String value = null;
		// A missing key gives null here, but a missing text manager still gives the "No Text
		// Manager" string.
		if (tm == null) {
			Lgr.Severe("getTextManager() returned NULL");
			value = "No Text Manager";
		}	 else
		try {
			value = tm.GetTextStrict(key);
		} catch (JMissingResourceException) {
			value = null;
		}
		return value;
	}

	public virtual
	String GetTextOrNull(String key, Object[] args) {
		TextManager tm = Pd.GetTextManager(Rc);
		String value = null;
		if (tm == null) {
			Lgr.Severe("getTextManager() returned NULL");
			value = "No Text Manager";
		}	 else
		try {
			value = tm.GetTextStrict(key, args);
		}
		catch (JMissingResourceException) {
			value = null;
		}
		return value;
	}

	/// <summary> Answers the RequestContext for this running application instance.</summary>
	///
	/// <returns> the request context used for the current page context and its ascendants.
	/// </returns>
public virtual
	AwpxRequestContext GetRequestContext() {
		return Rc;
	}

	/// <summary> Answers a string containing a reference relative to the running
	/// application's context path.
	///
	/// </summary>
	/// <param name="rel">a string with one of these values:<ul>
	/// <li>the empty string, "", in which case the current page's directory
    /// is assumed
    /// <li>an absolute path, starting with "/"
	/// <li>a fragment path, starting with "#"
	/// <li>one or more levels of relative dot-qualified names, starting with "./" or "../"
	/// </li></ul>
	/// </param>
	/// <returns> an absolute reference from the context path.
	///
	/// </returns>
	public virtual
 String MakeAppRelativeReference(String rel) {
		String reference = null;
		if (rel.StartsWith("/")) {
			reference =
				Support.ToString(Rc.GetApplicationPath())+
				Support.ToString(rel);
		} else if (rel.StartsWith("#")) { // fragment reference, so it's relative to current page period
			reference = rel;
		} else {
			// Other references are resolved against the directory of the root context's page. For
			// example, with page "/a/b" and rel "c", the result is the application path + "/a/c".
			// The page name always contains a slash, so this branch never returns null. "./" and
			// "../" are appended as written.
			var current = GetRoot().GetCurrentWebPageName(false);
			var lastSlash = current.LastIndexOf('/');
			if (lastSlash >= 0) {
				reference =
					Support.ToString(Rc.GetApplicationPath())+
					Support.ToString(current.Substring(0,lastSlash+1))+
					Support.ToString(rel);
			}
		}
		return reference;
	}

	public virtual
 String MakeAppRelativeStaticReference(String rel) {
		String stroot = TagEngine.GetApplicationObject().GetStaticRoot();
		// The parts are joined as they are, with no slash added or removed.
		return Support.ToString(Rc.GetApplicationPath())+Support.ToString(stroot)+Support.ToString(rel);
	}

	//
	// Utility methods for embedding static HTML text into the PageWriter
	//

public virtual
 void DumpHTML() {
		Out.Write(Rc.HtmlDump());
	}
	public virtual void AddConstant(DefinedConstant dc) {
		if (Constants==null)
			Constants = new JHashMap();
		// A later constant with the same id replaces the earlier one.
		Constants.Put(dc.GetId(),dc);
	}
	/// <summary>
	/// A name starting with '$' is replaced by the value of the constant with the rest of the name
	/// as its id. For example, with constant K defined as "user", "page.$K" looks up page id
	/// "user". Only constants added to this context are searched, not those of a parent.
	/// </summary>
	private String EvalConstant(String s) {
		if (s[0] == '$') {
			DefinedConstant dc = null;
			if (Constants!=null)
				dc = (DefinedConstant)Constants.Get(s.Substring(1));
			if (dc == null) {
				throw
					new ExSyntax("Constant '"+Support.ToString(s)+"' is not defined");
			}
			s = dc.GetValue();
		}
		return s;
	}
	/// <summary> Sets the AwpxHtmlFormTag for the current DOM element</summary>
	///
	/// <param name="value">an AwpxHtmlFormTag
	/// </param>
	public virtual
 void SetCurrentFormTag(AwpxHtmlFormTag value) {
		// Form numbers are counted on the root context, so ids stay unique across embedded pages.
		// The count starts at 0 and is incremented before use, so the first form is "form1".
		// Passing null clears the tag without advancing the count.
		if (value!=null)
			IncrementCurrentFormNumber();
		CurrentFormTag = value;
	}

	/// <summary> Answers the AwpxHtmlFormTag for the current DOM element</summary>
	///
	/// <returns> an AwpxHtmlFormTag
	/// </returns>
	public virtual
 AwpxHtmlFormTag GetCurrentFormTag() {

		// Walks up the parent chain and answers the nearest context with a form tag set.
		if (IsRoot() && CurrentFormTag==null) {
			return null;
		}
		return CurrentFormTag!=null?CurrentFormTag:
				GetParent().GetCurrentFormTag();
	}
	protected internal virtual
 int GetCurrentFormNumber() {
		if (IsRoot()) {
			return CurrentFormNumber;
		}
		return GetParent().GetCurrentFormNumber();
	}
	protected internal virtual
 void IncrementCurrentFormNumber() {
		if (IsRoot())
			CurrentFormNumber++;
		else
			GetParent().IncrementCurrentFormNumber();
	}
	public virtual
	String GetCurrentFormId() {
		return "form"+GetCurrentFormNumber();
	}

	/// <summary> Sets the AwpxHtmlSelectTag for the current DOM element</summary>
	///
	/// <param name="value">an AwpxHtmlSelectTag
	/// </param>
	public virtual
 void SetCurrentSelectTag(AwpxHtmlSelectTag value) {
		CurrentSelectTag = value;
	}

	/// <summary> Answers the AwpxHtmlSelectTag for the current DOM element</summary>
	///
	/// <returns> an AwpxHtmlSelectTag
	/// </returns>
	public virtual
 AwpxHtmlSelectTag GetCurrentSelectTag() {

		if (IsRoot() && CurrentSelectTag==null) {
			return null;
		}
		return CurrentSelectTag !=null?CurrentSelectTag:
				GetParent().GetCurrentSelectTag();
	}

	/// <summary> Sets the AwpxHtmlHtmlTag for the current DOM element</summary>
	///
	/// <param name="value">an AwpxHtmlHtmlTag
	/// </param>
	public virtual
 void SetOutermostHtmlTag(AwpxHtmlHtmlTag value) {
		OutermostHtmlTag = value;
	}

	/// <summary> Answers the AwpxHtmlHtmlTag for the current DOM element</summary>
	///
	/// <returns> an AwpxHtmlHtmlTag
	/// </returns>
	public virtual
 AwpxHtmlHtmlTag GetOutermostHtmlTag() {

		if (IsRoot() && OutermostHtmlTag==null) {
			return null;
		}
		return OutermostHtmlTag !=null?OutermostHtmlTag:
				GetParent().GetOutermostHtmlTag();
	}
	public virtual
	int GetIfState(XmlNode node) {
		if (IfStateHash == null) {
			return NO_PENDING_IF;
		}
		var value = (JBoolean) IfStateHash.Get(node);
		if (value == null) {
			return NO_PENDING_IF;
		}
		if (value.BooleanValue()) {
			return LAST_IF_WAS_TRUE;
		}
		return LAST_IF_WAS_FALSE;
	}
	public virtual
	void SetIfState(XmlNode node, int ifState) {
		// The sign of ifState is what matters: greater than 0 stores true, less than 0 stores
		// false, and 0 stores null, which reads back as NO_PENDING_IF. State is kept per context
		// and per node and is not inherited from a parent.
		if (IfStateHash == null) {
			IfStateHash = new JHashMap();
		}
		if (ifState > 0) {
			IfStateHash.Put(node, JBoolean.TRUE);
		} else if (ifState < 0) {
			IfStateHash.Put(node, JBoolean.FALSE);
		} else {
			IfStateHash.Put(node, null);
		}
	}
	public virtual
	int GetSwitchState(XmlNode node) {
		if (SwitchStateHash == null) {
			return NO_PENDING_SWITCH;
		}
		var value = (JBoolean) SwitchStateHash.Get(node);
		if (value == null) {
			return NO_PENDING_SWITCH;
		}
		if (value.BooleanValue()) {
			return PREVIOUS_CASE_MATCHED;
		}
		return NO_CASE_MATCHED;
	}
	public virtual
	void SetSwitchState(XmlNode node, int ifState) {
		// Same three-way rule as SetIfState, using the switch constants.
		if (SwitchStateHash == null) {
			SwitchStateHash = new JHashMap();
		}
		if (ifState > 0) {
			SwitchStateHash.Put(node, JBoolean.TRUE);
		} else if (ifState < 0) {
			SwitchStateHash.Put(node, JBoolean.FALSE);
		} else {
			SwitchStateHash.Put(node, null);
		}
	}
	public virtual
	Object GetSwitchValue(XmlNode node) {
		// Answers null when no value was set for the node.
		if (SwitchValueHash == null) {
			return null;
		}
		return SwitchValueHash.Get(node);
	}
	public virtual
	void SetSwitchValue(XmlNode node, Object value) {
		if (SwitchValueHash == null) {
			SwitchValueHash = new JHashMap();
		}
		SwitchValueHash.Put(node, value);
	}
	//
	// Values methods
	//
	//

	/// <summary> Answers a page-scoped value for the given id.
	///
	/// </summary>
	/// <param name="id">the id of the page-scoped value.
	/// </param>
	/// <returns> the page-scoped value, or null if it does not exist.
	/// </returns>
	public virtual
	Object GetPageObject(String id) {
		return Values.Get(id);
	}

	/// <summary> Associates a value with a given id for this page context.</summary>
	///
	/// <param name="id">the id of the page-scoped value.
	/// </param>
	/// <param name="obj">the new value for the id; null is stored as the
	/// NULL object.
	/// </param>
	public virtual
	void SetPageObject(String id, Object obj) {
		// Null out is done to store a null object in the hash. If this is not done,
		// Hashtable.put() will throw up trying to hash null.
		if (obj == null) {
			obj = NullObject.NULL;
		}
		Values.Put(id, obj);
	}
	public virtual
 void RemovePageObject(String id) {
		Values.Remove(id);
	}

	/// <summary> Answers a session-scoped value for the given id.</summary>
	///
	/// <param name="id">the id of the session-scoped value.
	/// </param>
	/// <returns> the session-scoped value, or null if it does not exist.
	/// </returns>
	public virtual
	Object GetSessionObject(String id) {
		Object obj = Rc.GetSessionAttribute(id);
		return obj;
	}

	/// <summary> Associates a session-scoped value with a given id.</summary>
	///
	/// <param name="id">the id of the session-scoped value.
	/// </param>
	/// <param name="obj">the new value for the id.
	/// </param>
	public virtual
	void SetSessionObject(String id, Object obj) {
		// Session and request values pass straight to the request context, without the NULL
		// substitution used by page and application scope.
		Rc.SetSessionAttribute(id, obj);
	}
	public virtual
 void RemoveSessionObject(String id) {
		Rc.RemoveSessionAttribute(id);
	}

	/// <summary> Answers a request-scoped value for the given id.</summary>
	///
	/// <param name="id">the id of the request-scoped value.
	/// </param>
	/// <returns> the request-scoped value, or null if it does not exist.
	/// </returns>
public virtual
 Object GetRequestObject(String id) {
		Object obj = Rc.GetRequestAttribute(id);
		return obj;
	}

	/// <summary> Associates a request-scoped value with a given id.</summary>
	///
	/// <param name="id">the id of the request-scoped value.
	/// </param>
	/// <param name="obj">the new value for the id.
	/// </param>
	public virtual
	void SetRequestObject(String id, Object obj) {
		Rc.SetRequestAttribute(id, obj);
	}
	public virtual
 void RemoveRequestObject(String id) {
		Rc.RemoveRequestAttribute(id);
	}

	/// <summary> Answers an application-scoped value for the given id based on
	/// the current module, if defined.
	///
	/// </summary>
	/// <param name="id">the id of the application-scoped value.
	/// </param>
	/// <returns> the application-scoped value, or null if it does not exist.
	/// </returns>
	public virtual
 Object GetApplicationObject(String id) {
		Object value = null;
		var moduleName = Pd.GetModuleName();
		if (moduleName != null) {
			IJMap mh;
			// Application values live in one static map shared by every context and request,
			// partitioned by the module of the current page descriptor. The outer lock is released
			// before the per-module map is locked, so neither lock is held while taking the other.
			lock(AppGlobalHash) {
				mh = (IJMap) AppGlobalHash.Get(moduleName);
			}
			if (mh!=null) {
				lock(mh) {
					value= mh.Get(id);
				}
			}
		}
		return
			value;
	}

	/// <summary> Associates an application-scoped value with a given id.</summary>
	///
	/// <param name="id">the id of the application-scoped value.
	/// </param>
	/// <param name="obj">the new value for the id; null is stored as the
	/// NULL object.
	/// </param>
	public virtual
	void SetApplicationObject(String id, Object obj) {
		String moduleName = Pd.GetModuleName();
		IJMap mh;
		// Null out is done to store a null object in the hash. If this is not done,
		// Hashtable.put() will throw up trying to hash null.
		if (obj == null) {
			obj = NullObject.NULL;
		}
		// Without a module name, writes are dropped and reads answer null. The per-module map is
		// created under the outer lock so concurrent first writers share one map.
		if (moduleName != null) {
			lock(AppGlobalHash) {
				mh = (IJMap) AppGlobalHash.Get(moduleName);
				if (mh == null) {
					mh = new JHashMap();
					AppGlobalHash.Put(moduleName, mh);
				}
			}
			lock(mh) {
				mh.Put(id, obj);
			}
		}
	}
	public virtual
 void RemoveApplicationObject(String id) {
		String moduleName = Pd.GetModuleName();
		IJMap mh;
		if (moduleName != null) {
			lock(AppGlobalHash) {
				mh = (IJMap) AppGlobalHash.Get(moduleName);
			}
			if (mh != null) {
				lock(mh) {
					mh.Remove(id);
				}
			}
		}
	}
}
}
