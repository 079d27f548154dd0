/*
 * Routes incoming SOAP requests to operations. OperationTable keys registered web services and
 * their protocol group lists by a dispatch key made of a listener name and a lower-cased URL. The
 * nested OpTreeNode builds a ternary search tree that tells operations apart by the successive
 * body parts of their input messages, then by SOAPAction. Operations are inserted one at a time,
 * and each level compares a part's kind, local name and, where needed, namespace. An operation's
 * chain of equalTo nodes grows only as deep as needed to separate it from others. Lookups walk the
 * same tree with the elements of an incoming Body, and on failure the tree is searched again with
 * looser matching to write a fault detail that lists candidate operations and example messages.
 */
namespace BrileRix.AgentNS.BackplaneNS
{
	using BrileRix.DOM;
	using System;
	using System.Xml;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using StringBuilder = System.Text.StringBuilder;
	using BrileRix.Logging;
	using BrileRix.Framework;
	using BrileRix.Util.Text;
	using BrileRix.Wsutility.Wsdl;
	using BrileRix.Wsutility.Messaging.Service;
	using BrileRix.Xmlaccess;
	using BrileRix.Xmlaccess.Soap;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Xmlaccess.Utils;
	using XMLUtils = BrileRix.Xmlaccess.Utils.XMLUtils;
	public class OperationTable : System.Object
	{
		/// <summary>
		/// Node of the ternary search tree. Each node holds one operation and the key of one of its
		/// positions; lessThan and greaterThan lead to other operations at the same position, and
		/// equalTo leads to the next position of operations that tie here.
		/// </summary>
		public class OpTreeNode
		{
			/// <summary>
			/// Part kinds are the first sort key. CompareTo subtracts these codes, so at one
			/// position NULL_PART sorts before ELEMENT_PART, then TYPE_PART, then SOAPACTION_PART.
			/// </summary>
			private const int NULL_PART = 0;
			private const int ELEMENT_PART = 1;
			private const int TYPE_PART = 2;
			private const int SOAPACTION_PART = 3;
			
			internal Operation M_op;
			
			internal OperationExtension M_opExt;
			
			/// <summary>
			/// Kind of the key this node holds for its position; one of the four codes above, set
			/// by SetWSDLPart.
			/// </summary>
			internal int M_partType;
			
			/// <summary>
			/// Namespace and local name compared at this position. For SOAPACTION_PART the name is
			/// the action in double quotes and the namespace is null; neither is compared for
			/// NULL_PART.
			/// </summary>
			internal System.String M_namespace;
			
			internal System.String M_name;
			
			/// <summary>
			/// True when the protocol treats the operation as RPC style, which makes position 0 the
			/// wrapper element and shifts the body parts one position later.
			/// </summary>
			internal bool M_rpc;
			
			/// <summary>
			/// Set by Insert the first time two operations tie at position 0 on this node. Until
			/// then namespaces are ignored here and matches go by local name only.
			/// </summary>
			internal bool M_useNS;
			
			/// <summary>
			/// Position this node stands for in the operation's key sequence; when M_rpc is set it
			/// is one more than the WSDL part index.
			/// </summary>
			internal int M_partNum;
			
			/// <summary>
			/// Branch for keys that sort below this node's key at the same position, that is, where
			/// this node compares greater.
			/// </summary>
			internal OpTreeNode M_lessThan;
			
			/// <summary>
			/// Next position for operations whose key equals this one here; created only once a
			/// second operation ties with this node.
			/// </summary>
			internal OpTreeNode M_equalTo;
			
			/// <summary>
			/// Branch for keys that sort above this node's key at the same position.
			/// </summary>
			internal OpTreeNode M_greaterThan;
			/// <summary>
			/// Indent1 to Indent7 start with a newline and add two spaces per level; they are
			/// inserted as whitespace text nodes so the fault detail XML prints indented.
			/// </summary>
			protected internal static System.String Indent = "  ";
			protected internal static System.String Indent1 = "\n";
			protected internal static System.String Indent2 = Indent1 + Indent;
			protected internal static System.String Indent3 = Indent2 + Indent;
			protected internal static System.String Indent4 = Indent3 + Indent;
			protected internal static System.String Indent5 = Indent4 + Indent;
			protected internal static System.String Indent6 = Indent5 + Indent;
			protected internal static System.String Indent7 = Indent6 + Indent;
			/// <summary>
			/// Match methods for CompareTo and FindMatchingNode. EXACT_MATCH descends through every
			/// tied position, FULL_NAME_MATCH stops at the first node whose kind, name and
			/// namespace tie, and LOCAL_NAME_MATCH also ignores the namespace.
			/// </summary>
			protected internal static int EXACT_MATCH = 0;
			protected internal static int FULL_NAME_MATCH = 1;
			protected internal static int LOCAL_NAME_MATCH = 2;
			/// <summary>
			/// Builds the node for position 0 of the operation's key. M_rpc must be set before
			/// SetWSDLPart because it decides what position 0 means.
			/// </summary>
			internal OpTreeNode(Protocol protocol, Operation op, OperationExtension opExt)
			{
				M_opExt = opExt;
				M_op = op;
				M_rpc = protocol.OpIsRpc(opExt);
				SetWSDLPart(protocol, 0);
			}
			
			/// <summary>
			/// Builds a node for a later position: the chained constructor first fills position 0,
			/// then this call overwrites the key with partNum.
			/// </summary>
			internal OpTreeNode(Protocol protocol, Operation op, OperationExtension opExt, int partNum):this(protocol, op, opExt)
			{
				SetWSDLPart(protocol, partNum);
			}
			
			/// <summary>
			/// Fills the key for one position. For an RPC operation with two body parts, 0 is the
			/// wrapper element with the runtime namespace and base name, 1 and 2 read parts 0 and
			/// 1, 3 is the SOAPAction if it is non-empty, and 4 (or 3 when the action is empty) is
			/// NULL_PART. Document style has no wrapper, so 0 and 1 are the parts and 2 is the
			/// action.
			/// </summary>
			internal virtual void  SetWSDLPart(Protocol protocol, int partNum)
			{
				M_partNum = partNum;
				if (M_rpc)
				{
					if (M_partNum == 0)
					{
						M_namespace = protocol.OpGetRuntimeNS(M_opExt);
						M_name = M_opExt.GetOperation().GetBaseName();
						M_partType = ELEMENT_PART;
						return ;
					}
					// Turns the position into a WSDL part index by skipping the wrapper slot.
					partNum--;
				}
				
				Part part = protocol.OpGetInputBodyPart(M_opExt, partNum);
				QName qname = null;
				
				// Past the last body part, the position just after it holds the SOAPAction. Any
				// later position, or an empty action, marks the end with NULL_PART.
				if (part == null)
				{
					if (partNum == protocol.OpGetBodyPartsSize(M_opExt))
					{
						M_partType = SOAPACTION_PART;
						M_name = protocol.OpGetSOAPAction(M_opExt);
						M_namespace = null;
						if (M_name != null && M_name.Length != 0)
						{
							// Stored in double quotes, and FindMatchingNode compares the received
							// SOAPAction as is, so only a value that includes the quotes matches
							// it.
							M_name = "\"" + M_name + "\"";
							return ;
						}
					}
					M_partType = NULL_PART;
					return ;
				}
				else
				{
					// An element part is keyed by its element name, but an encoded input body
					// gives it TYPE_PART, the same kind FindMatchingNode gives Body elements that
					// carry xsi:type. A part with no element is keyed by its type.
					if (part.GetElement() != null)
					{
						if (protocol.OpIsInputBodyEncoded(M_opExt))
							M_partType = TYPE_PART;
						else
							M_partType = ELEMENT_PART;
						
						qname = part.GetElement();
					}
					else
					{
						M_partType = TYPE_PART;
						qname = part.getType();
					}
					M_name = qname.GetLocalname();
					M_namespace = qname.GetNamespace();
				}
			}
			
			/// <summary>
			/// Inserts an operation starting from this root. Returns null when it was placed, or
			/// the existing node whose key sequence equals the new operation's to the end; in that
			/// case the tree keeps only the existing operation.
			/// </summary>
			public virtual OpTreeNode AddOperation(Protocol protocol, Operation op, OperationExtension opExt)
			{
				OpTreeNode ret;
				OpTreeNode newOp = new OpTreeNode(protocol, op, opExt);
				ret = Insert(protocol, newOp, 0);
				return ret;
			}
			
			/// <summary>
			/// Recursive step. The same newOp object is reused at every level and its key is
			/// recomputed for partNum on entry, so after the call it describes the last position
			/// compared.
			/// </summary>
			internal virtual OpTreeNode Insert(Protocol protocol, OpTreeNode newOp, int partNum)
			{
				newOp.SetWSDLPart(protocol, partNum);
				int cmp;
				OpTreeNode next = null;
				
				cmp = CompareTo(newOp);
				// A tie at position 0 switches this node to namespace-aware comparison once. Two
				// operations with the same local name in different namespaces then split into
				// sibling branches instead of going deeper.
				if (cmp == 0 && !this.M_useNS && partNum == 0)
				{
					this.M_useNS = true;
					cmp = CompareTo(newOp);
				}
				
				if (cmp == 0)
				{
					// Both key sequences end together, so the signatures are identical; this
					// existing node is returned as the conflict.
					if (this.M_partType == NULL_PART && newOp.M_partType == NULL_PART)
						return this;
					
					// On a tie, this node's own operation gets its next position built lazily, so
					// the new operation has a key to compare against one level down.
					partNum++;
					if (M_equalTo == null)
					{
						M_equalTo = new OpTreeNode(protocol, this.M_op, this.M_opExt, partNum);
					}
						
					next = M_equalTo;
				}
				else if (cmp > 0)
				{
					// The new key sorts lower and is attached here as a leaf; null tells the
					// caller the operation was added.
					if (M_lessThan == null)
					{
						M_lessThan = newOp;
						return null;
					}
					next = M_lessThan;
				}
				else if (cmp < 0)
				{
					if (M_greaterThan == null)
					{
						M_greaterThan = newOp;
						return null;
					}
					next = M_greaterThan;
				}
				return next.Insert(protocol, newOp, partNum);
			}
			
			/// <summary>
			/// Compares this node's key with another node's using exact matching and logs the
			/// result at FINEST.
			/// </summary>
			internal virtual int CompareTo(OpTreeNode node)
			{
				int rc = CompareTo(node.M_partType, node.M_namespace, node.M_name, EXACT_MATCH);
				Log(rc, node);
				return rc;
			}
			
			/// <summary>
			/// Returns negative, zero or positive as this node's key sorts before, equal to or
			/// after the given key. The kind decides first by the difference of codes, so
			/// ELEMENT_PART (1) against TYPE_PART (2) gives -1. NULL_PART keys always tie, and
			/// after that local names are compared with String.CompareTo.
			/// </summary>
			internal virtual int CompareTo(System.Int32 type, System.String uri, System.String name, int matchMethod)
			{
				int rc;

				if (type != M_partType)
					return M_partType - type;
				
				if (type == NULL_PART)
					return 0;
				
				rc = 0;
				if ((rc = M_name.CompareTo(name)) != 0)
					return rc;

				// Local-name matching stops here and ignores namespaces, even on namespace-aware
				// nodes.
				if (matchMethod == LOCAL_NAME_MATCH)
					return 0;
				
				// Namespaces count only after Insert has marked this node. A null namespace sorts
				// before any non-null one, and two nulls tie.
				if (M_useNS)
				{
					if (M_namespace != null)
					{
						if (uri == null)
							rc = 1;
						else
							rc = M_namespace.CompareTo(uri);
					}
					else if (uri != null)
						rc = - 1;
				}
				return rc;
			}
			
			/// <summary>
			/// Dispatch entry: finds the operation for a message whose first Body element is
			/// opNode. With uniqueOK, a root with no children returns its operation without
			/// checking the message; the result is null when nothing matches.
			/// </summary>
			public virtual Operation GetOperationFor(XmlElement opNode, 
				System.String soapAction, bool uniqueOK, bool log)
			{
				OpTreeNode node = FindMatchingNode(opNode, soapAction, uniqueOK, log, EXACT_MATCH);
				if (node != null)
				{
					return node.M_op;
				}
				return null;
			}
			
			/// <summary>
			/// Writes an ap:unknownOperation element into the fault detail that explains why no
			/// operation matched. It retries the lookup with looser matching, then picks which
			/// message and which candidate operations to show.
			/// </summary>
			public virtual void  AddNomatchReason(XmlElement fault, Protocol protocol, 
				XmlElement opNode, System.String soapAction)
			{
				// The first retry stops at the first position-0 tie on name and, where the node
				// uses them, namespace. A hit means the message names a known operation but a
				// later position differs.
				OpTreeNode closestMatch = FindMatchingNode(opNode, soapAction, false, false, FULL_NAME_MATCH);
				System.String buf = null;
				IJCollection closestOps = null;
				
				XmlElement comparedToMessage = null;
				
				XmlElement detail = SOAP.CreateFaultDetail(fault);
				
				XmlElement error = DOM.CreateChildElement(detail, 
					"http://namespace.brilerix.com/amf", "ap", "unknownOperation");
				
				DOM.AddNamespaceAttr(error, "ap", "http://namespace.brilerix.com/amf");
				
				DOM.AddText(error, Indent1);
				
				if (closestMatch != null)
				{
					// The mismatch is at the next position. If that level is SOAPACTION_PART, the
					// SOAPAction was missing or wrong; otherwise overloads share the name and the
					// message body is shown for comparison.
					if (closestMatch.M_equalTo != null)
					{
						closestMatch = closestMatch.M_equalTo;
						closestOps = closestMatch.GetOpList(null);
						if (closestMatch.M_partType == SOAPACTION_PART)
						{
							System.String saList = closestMatch.GetSOAPActionList();
							if (soapAction == null)
							{
								buf = OperationTable.TxtMgr.GetFormatted("optab-soapAction-missing", new System.Object[]{DOM.GetNodeName(opNode), saList});
							}
							else
							{
								buf = OperationTable.TxtMgr.GetFormatted("optab-soapAction-nomatch", new System.Object[]{DOM.GetNodeName(opNode), soapAction, saList});
							}
						}
						else
						{
							comparedToMessage = opNode;
							buf = OperationTable.TxtMgr.GetFormatted("optab-overload-nomatch", new System.Object[]{DOM.GetNodeName(opNode)});
						}
					}
					else
					{
						// A name match with nothing below it leaves no further detail to report.
						buf = OperationTable.TxtMgr.GetFormatted("optab-noinformation");
					}
				}
				else
				{
					// No full-name match. A local-name match means only the namespace differs, and
					// its error lists every namespace registered under that name; with no match at
					// all, every operation in the tree is listed together with the received
					// message.
					closestMatch = FindMatchingNode(opNode, soapAction, false, false, LOCAL_NAME_MATCH);
					if (closestMatch == null)
					{
						comparedToMessage = opNode;
						closestOps = GetOpList(null);
						buf = OperationTable.TxtMgr.GetFormatted("optab-nomatch", new System.Object[]{DOM.GetNodeName(opNode)});
					}
					else
					{
						closestOps = closestMatch.GetOpList(closestMatch.M_name);
						
						System.String nsFound = NodeSupport.GetNamespaceURI(opNode);
						System.String nsExpected = closestMatch.GetNSList();
						
						if (nsFound == null)
						{
							buf = OperationTable.TxtMgr.GetFormatted("optab-missing-namespace", new System.Object[]{closestMatch.M_name, nsExpected});
						}
						else
						{
							buf = OperationTable.TxtMgr.GetFormatted("optab-unexpected-namespace", new System.Object[]{nsFound, closestMatch.M_name, nsExpected});
						}
					}
				}
				// The error text goes first, then the received message copied into this document
				// when one was chosen, then the candidate operations with example messages.
				if (buf != null)
				{
					DOM.CreateChildTextElement(error, "http://namespace.brilerix.com/amf", "ap", "error", buf);
					
					if (comparedToMessage != null)
					{
						DOM.AddText(error, Indent2);
						XmlElement msg = DOM.CreateChildElement(error, "http://namespace.brilerix.com/amf", "ap", "actualMessage");
						DOM.AddText(msg, Indent3);
						// The Body element belongs to the request document, so it is imported
						// before it is appended under ap:actualMessage; the whitespace is added to
						// the imported copy.
						opNode = (XmlElement) XMLUtils.ImportNode(opNode, error.OwnerDocument);
						BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(msg, opNode);
						DOM.AddText(opNode, Indent3);
						DOM.AddText(msg, Indent2);
					}
					AddOpListDescription(error, protocol, closestOps);
				}
			}
			
			/// <summary>
			/// Collects the operations of this subtree, optionally only those on nodes named name.
			/// A hash set removes duplicates, and the result is returned sorted with
			/// JCollections.Sort.
			/// </summary>
			protected internal virtual IJCollection GetOpList(System.String name)
			{
				IJSet ops = new JHashSet();
				GenOpList(ops, name);
				JArrayList l = new JArrayList();
				l.AddAll(ops);
				JCollections.Sort(l);
				return l;
			}
			
			/// <summary>
			/// Pre-order walk over equalTo, lessThan and greaterThan. An operation appears on
			/// several nodes of its chain, which is why the caller passes a set.
			/// </summary>
			protected internal virtual void  GenOpList(IJSet ops, System.String name)
			{
				if (name == null || name.Equals(this.M_name))
				{
					ops.Add(this.M_op);
				}
				
				if (this.M_equalTo != null)
				{
					this.M_equalTo.GenOpList(ops, name);
				}
				
				if (this.M_lessThan != null)
				{
					this.M_lessThan.GenOpList(ops, name);
				}
				
				if (this.M_greaterThan != null)
				{
					this.M_greaterThan.GenOpList(ops, name);
				}
			}
			
			/// <summary>
			/// Formats the SOAPActions found in this subtree as a parenthesised list for the error
			/// text.
			/// </summary>
			protected internal virtual System.String GetSOAPActionList()
			{
				StringBuilder buf = new StringBuilder();
				BrileRix.System_Mappings.StringBuilder.append(buf, "(");
				GenSAList(buf, true);
				BrileRix.System_Mappings.StringBuilder.append(buf, ")");
				return buf.ToString();
			}
			
			/// <summary>
			/// A separator is written before every node visited after the first, and
			/// SOAPACTION_PART nodes add their quoted action.
			/// </summary>
			protected internal virtual void  GenSAList(StringBuilder buf, bool first)
			{
				if (!first)
				{
					BrileRix.System_Mappings.StringBuilder.append(buf, ", ");
				}
				if (this.M_partType == SOAPACTION_PART)
				{
					if (this.M_name == null)
					{
						BrileRix.System_Mappings.StringBuilder.append(buf, "EMPTY SOAPACTION");
					}
					else
					{
						BrileRix.System_Mappings.StringBuilder.append(buf, this.M_name);
					}
				}
				if (this.M_equalTo != null)
					this.M_equalTo.GenSAList(buf, false);
				if (this.M_lessThan != null)
					this.M_lessThan.GenSAList(buf, false);
				if (this.M_greaterThan != null)
					this.M_greaterThan.GenSAList(buf, false);
			}
			
			/// <summary>
			/// Lists, in parentheses, the distinct namespaces of nodes that carry this node's local
			/// name, for the namespace errors. A null namespace is shown as EMPTY NAMESPACE.
			/// </summary>
			protected internal virtual System.String GetNSList()
			{
				JTreeSet namespaces = new JTreeSet();
				StringBuilder buf = new StringBuilder();
				BrileRix.System_Mappings.StringBuilder.append(buf, "(");
				GenNSList(this.M_name, namespaces, buf);
				BrileRix.System_Mappings.StringBuilder.append(buf, ")");
				return buf.ToString();
			}
			
			/// <summary>
			/// Recursion continues only from a node that matches the name and adds a new namespace;
			/// a node with another name or an already listed namespace ends its branch.
			/// </summary>
			protected internal virtual void  GenNSList(System.String name, 
				JTreeSet namespaces, StringBuilder buf)
			{
				if (name.Equals(M_name) && !namespaces.Contains(M_namespace))
				{
					if (namespaces.Size() > 0)
						BrileRix.System_Mappings.StringBuilder.append(buf, ", ");
					
					if (M_namespace == null)
					{
						BrileRix.System_Mappings.StringBuilder.append(buf, "EMPTY NAMESPACE");
					}
					else
					{
						BrileRix.System_Mappings.StringBuilder.append(buf, this.M_namespace);
					}
					namespaces.Add(M_namespace);
					
					if (M_equalTo != null)
					{
						M_equalTo.GenNSList(name, namespaces, buf);
					}
					if (M_lessThan != null)
					{
						M_lessThan.GenNSList(name, namespaces, buf);
					}
					if (M_greaterThan != null)
					{
						M_greaterThan.GenNSList(name, namespaces, buf);
					}
				}
			}
			
			/// <summary>
			/// Adds an ap:operations element with one ap:operation child per operation, in the
			/// collection's iteration order.
			/// </summary>
			protected internal virtual void  AddOpListDescription(XmlElement parent, Protocol protocol, IJCollection ops)
			{
				DOM.AddText(parent, Indent2);
				XmlElement opsNode = DOM.CreateChildElement(parent, "http://namespace.brilerix.com/amf", "ap", "operations");
				
				IJIterator iter = ops.Iterator();
				while (iter.HasNext())
				{
					Operation op = (Operation) iter.Next();
					AddDescriptionForOp(opsNode, protocol, op);
				}
			}
			
			/// <summary>
			/// Each operation entry carries its full name and an example input message built from
			/// its WSDL extension.
			/// </summary>
			protected internal virtual void  AddDescriptionForOp(XmlElement parent, Protocol protocol, Operation op)
			{
				DOM.AddText(parent, Indent3);
				XmlElement opNode = DOM.CreateChildElement(parent, "http://namespace.brilerix.com/amf", "ap", "operation");
				DOM.AddText(opNode, Indent4);
				DOM.CreateChildTextElement(opNode, "http://namespace.brilerix.com/amf", "ap", "name", op.GetFullACFName());
				AddMsgForOp(opNode, protocol, op.GetOperationExtension());
				DOM.AddText(opNode, Indent3);
			}
			
			/// <summary>
			/// Builds an ap:exampleMessage that shows what a matching Body looks like. RPC
			/// operations get a wrapper element named after the operation, prefixed tns when there
			/// is a runtime namespace, with xsi and xsd declared on the message element.
			/// Document-style parts go directly under ap:exampleMessage.
			/// </summary>
			protected internal virtual void  AddMsgForOp(XmlElement parent, Protocol protocol, OperationExtension opExt)
			{
				System.String tns = null;
				System.String opName = null;
				bool isRpc = false;
				DOM.AddText(parent, Indent4);
				XmlElement msg = DOM.CreateChildElement(parent, "http://namespace.brilerix.com/amf", "ap", "exampleMessage");
				
				DOM.AddText(msg, Indent5);
				
				XmlElement body;
				
				if (protocol.OpIsRpc(opExt))
				{
					isRpc = true;
					tns = protocol.OpGetRuntimeNS(opExt);
					opName = opExt.GetOperation().GetBaseName();
					DOM.AddNamespaceAttr(msg, "xsi", "http://www.w3.org/2001/XMLSchema-instance");
					DOM.AddNamespaceAttr(msg, "xsd", "http://www.w3.org/2001/XMLSchema");
					
					System.String prefix = null;
					if (tns != null)
						prefix = "tns";
					
					body = DOM.CreateChildElement(msg, tns, prefix, opName);
					if (tns != null)
						DOM.AddNamespaceAttr(body, prefix, tns);
				}
				else
				{
					body = msg;
				}
				
				// One child per body part, following the same rules as SetWSDLPart. Parts keyed by
				// type become elements named p0, p1 and so on with an xsi:type, and parts keyed by
				// element become an empty element with that name.
				for (int i = 0; i < protocol.OpGetBodyPartsSize(opExt); i++)
				{
					Part part = protocol.OpGetInputBodyPart(opExt, i);
					QName type = null;
					bool showType = false;
					
					
					if (part.GetElement() != null)
					{
						type = part.GetElement();
						if (protocol.OpIsInputBodyEncoded(opExt))
						{
							showType = true;
						}
					}
					else
					{
						type = part.getType();
						showType = true;
					}
					
					if (type != null)
					{
						if (isRpc)
							DOM.AddText(body, Indent6);
						
						tns = type.GetNamespace();
						
						if (showType)
						{
							XmlElement argNode = DOM.CreateChildElement(body, null, null, "p" + i);
							if (tns != null)
							{
								// XML Schema built-in types use the xsd prefix, which is declared
								// on the message element only for RPC operations. Any other
								// namespace gets a tns declaration on the argument element itself.
								System.String prefix = ("xsd:");
								
								
								bool isSchemaType = tns.Equals("http://www.w3.org/2001/XMLSchema");
								
								if (!isSchemaType)
								{
									prefix = "tns:";
									DOM.AddNamespaceAttr(argNode, "tns", tns);
								}
								ElementSupport.SetAttributeNS(argNode, "http://www.w3.org/2001/XMLSchema-instance", "xsi:type", prefix + type.GetLocalname());
							}
							else
							{
								ElementSupport.SetAttributeNS(argNode, "http://www.w3.org/2001/XMLSchema-instance", "xsi:type", type.GetLocalname());
							}
						}
						else
						{
							System.String prefix = null;
							if (tns != null)
								prefix = "tns";
							
							XmlElement argNode = DOM.CreateChildElement(body, tns, prefix, type.GetLocalname());
							if (tns != null)
								DOM.AddNamespaceAttr(argNode, prefix, tns);
						}
					}
				}
				
				// Closing whitespace inside the wrapper is needed only when parts were written
				// into it.
				if (protocol.OpIsRpc(opExt) && protocol.OpGetBodyPartsSize(opExt) > 0)
				{
					DOM.AddText(body, Indent5);
				}
				
				// A non-empty SOAPAction is shown beside the example message, as a sibling inside
				// the ap:operation element.
				System.String sa = protocol.OpGetSOAPAction(opExt);
				if (sa != null && sa.Length != 0)
				{
					DOM.AddText(parent, Indent4);
					DOM.CreateChildTextElement(parent, "http://namespace.brilerix.com/amf", "ap", "SOAPAction", sa);
				}
				
				DOM.AddText(msg, Indent4);
			}
			
			/// <summary>
			/// Derives the key for the current position from the message and passes it to the
			/// key-based overload. A Body element becomes an ELEMENT_PART key by its name, or a
			/// TYPE_PART key when it, or the element its href points to, has xsi:type. Once the
			/// elements run out (opNode null), the SOAPAction becomes the key, or NULL_PART when it
			/// is absent, empty or just a pair of quotes.
			/// </summary>
			protected internal virtual OpTreeNode FindMatchingNode(XmlElement opNode, 
				System.String soapAction, bool uniqueOK, bool log, int matchMethod)
			{
				System.String uri = null;
				System.String name = null;
				
				// Shortcut for a root with no children: when the caller allows it, no key is read
				// at all.
				System.Int32 type;
				//optimize finds with the smallest possible match

				if (uniqueOK && M_lessThan == null && M_greaterThan == null && 
					M_equalTo == null)
					return this;

				if (opNode != null)
				{
					XmlAttribute attr = opNode.GetAttributeNode("href");
					XmlElement actualNode = opNode;
					// A SOAP-encoding href names the element that holds the value; the document's
					// id lookup is tried first with the attribute value.
					if (attr != null)
					{
						XmlDocument doc = opNode.OwnerDocument;
						actualNode = doc.GetElementById(attr.Value);
						
						if (actualNode == null)
						{
							System.String href = attr.Value;
							// Fallback walk: checks opNode and its following siblings, then each
							// ancestor and that ancestor's following siblings, comparing href with
							// "#" plus the id attribute. It does not descend into children.
							for (XmlNode node = opNode; node != null; )
							{
								if (NodeSupport.GetNodeType(node) == (int) XmlNodeType.Element)
								{
									XmlElement chkNode = (XmlElement) node;
									//Per SOAP encoding, the referenced value doesn't have to be in this Body block.  Look it up anywhere.
									if (href.Equals("#" + chkNode.GetAttribute("id")))
									{
										actualNode = chkNode;
										break;
									}
								}
								if (node.NextSibling == null)
									node = node.ParentNode;
								else
									node = node.NextSibling;
							}
						}
						
						// An unresolved href falls back to opNode itself.
						if (actualNode == null)
						{
							actualNode = opNode;
						}
					}
					
					// xsi:type is looked up in the 2001 schema-instance namespace first, then in
					// the 1999 one.
					attr = actualNode.GetAttributeNode("type", "http://www.w3.org/2001/XMLSchema-instance");
					if (attr == null)
						attr = actualNode.GetAttributeNode("type", "http://www.w3.org/1999/XMLSchema-instance");
					
					// Without xsi:type the key is opNode's own namespace and name, even when href
					// pointed elsewhere. The qualified Name is used if LocalName is null.
					if (attr == null)
					{
						uri = NodeSupport.GetNamespaceURI(opNode);
						name = opNode.LocalName;
						
						if (name == null)
						{
							name = opNode.Name;
						}
						type = ELEMENT_PART;
					}
					else
					{
						System.String qname = attr.Value;
						
						type = TYPE_PART;
						
						// A prefixed xsi:type such as "tns:Order" is split, and the prefix is
						// resolved in the scope of the element that carries it; an unprefixed
						// value has no namespace.
						int idx = qname.IndexOf(":");
						if (idx != - 1)
						{
							System.String prefix = qname.Substring(0, (idx) - (0));
							name = BrileRix.System_Mappings.String.substring(qname, idx + 1);
							
							uri = XMLUtils.GetNamespacesForElement(actualNode).GetNamespaceForPrefix(prefix);
						}
						else
						{
							uri = null;
							name = qname;
						}
					}
				}
				else
				{
					// The SOAPAction becomes the key and is then cleared, so deeper positions see
					// it as absent and reach NULL_PART.
					if (soapAction != null && soapAction.Length != 0 && (soapAction.Length != 2 || !soapAction.Equals("\"\"")))
					{
						type = SOAPACTION_PART;
						uri = null;
						name = soapAction;
						soapAction = null;
					}
					else
					{
						type = NULL_PART;
					}
				}
				return FindMatchingNode(opNode, soapAction, type, uri, name, log, matchMethod);
			}
			
			/// <summary>
			/// Walks the tree with a fixed key for the current position. Under EXACT_MATCH a tie
			/// moves to equalTo with the key of the next Body element; other outcomes follow
			/// lessThan or greaterThan with the same key. Returns null when a branch ends without a
			/// tie.
			/// </summary>
			internal virtual OpTreeNode FindMatchingNode(XmlElement opNode, 
				System.String soapAction, int type, System.String uri, 
				System.String name, bool log, int matchMethod)
			{
				int rc = CompareTo(type, uri, name, matchMethod);
				OpTreeNode next = null;

				if (rc == 0)
				{
					if (log)
						Log(rc, type, uri, name);

					// Loose methods stop at the first tie, and AddNomatchReason then inspects that
					// node's children itself.
					if (matchMethod != EXACT_MATCH)
						return this;
					
					// With no deeper level, no other operation shares this prefix of keys, so the
					// operation is accepted without reading the rest of the message.
					if ((next = this.M_equalTo) == null)
					{
						if (log)
						{
							// When namespaces were never compared on this node, a namespace
							// difference is still reported on MatchLogger at FINE.
							if (!M_useNS)
							{
								if ((uri == null && M_namespace != null) 
									|| (uri != null && M_namespace == null) 
									|| (uri != null && !uri.Equals(M_namespace)))
								{
									OperationTable.MatchLogger.Log(Level.FINE, 
										"OPERATION {0} MATCHED BY LOCAL NAME ONLY!. " + 
										"Expected namespace {1}, but actual namespace was {2}.", 
										new System.Object[]{M_op.GetFullACFName(), 
										(M_namespace != null?M_namespace:"<NONE>"), 
										(uri != null?uri:"<NONE>")});
								}
							}
							Log("FOUND", type, uri, name);
						}
						return this;
					}
					
					if (opNode != null)
					{
						XmlNode node;
						// After the RPC wrapper, the next key comes from the wrapper's first
						// child; otherwise it comes from the following sibling. Non-element nodes
						// are skipped, and opNode becomes null once the elements run out.
						if (M_rpc && M_partNum == 0)
						{
							node = opNode.FirstChild;
						}
						else
						{
							node = opNode.NextSibling;
						}
						opNode = null;
						
						while (node != null)
						{
							if (NodeSupport.GetNodeType(node) == (int) XmlNodeType.Element)
							{
								opNode = (XmlElement) node;
								break;
							}
							node = node.NextSibling;
						}
					}
					// uniqueOK is false on the way down, so the no-children shortcut never skips a
					// comparison below the root.
					return next.FindMatchingNode(opNode, soapAction, false, log, matchMethod);
				}
				else if (rc > 0)
				{
					if (log)
						Log(rc, type, uri, name);
					
					next = M_lessThan;
				}
				else
				{
					if (log)
						Log(rc, type, uri, name);
					
					next = M_greaterThan;
				}
				
				if (next != null)
				{
					return next.FindMatchingNode(opNode, soapAction, type, uri, name, log, matchMethod);
				}
				else
				{
					if (log)
						Log("NOT FOUND", type, uri, name);
					
					return null;
				}
			}
			
			/// <summary>
			/// Multi-line debug rendering of the subtree. Each node shows its operation name, kind,
			/// namespace:name, RPC flag and position, followed by its lessThan, equalTo and
			/// greaterThan subtrees indented four more spaces, with "null" for empty branches.
			/// </summary>
			public virtual System.String Dump()
			{
				StringBuilder buf = new StringBuilder();
				Dump(this, buf, "", 1);
				return buf.ToString();
			}
			
			private void  Dump(OpTreeNode nd, StringBuilder buf, System.String indent, int level)
			{
				System.String newIndent;
				if (nd == null)
				{
					BrileRix.System_Mappings.StringBuilder.append(buf, indent);
					BrileRix.System_Mappings.StringBuilder.append(buf, "null\n");
					return ;
				}
				
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, level);
				BrileRix.System_Mappings.StringBuilder.append(buf, ": opName : ");
				BrileRix.System_Mappings.StringBuilder.append(buf, nd.M_opExt.GetOperation().GetName());
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
				
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, "partType : ");
				BrileRix.System_Mappings.StringBuilder.append(buf, (nd.M_partType == NULL_PART?"NULL_PART":(nd.M_partType == TYPE_PART?"TYPE_PART":"ELEMENT_PART")));
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
				
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, "name : ");
				if (nd.M_namespace != null)
				{
					BrileRix.System_Mappings.StringBuilder.append(buf, nd.M_namespace);
					BrileRix.System_Mappings.StringBuilder.append(buf, ":");
				}
				BrileRix.System_Mappings.StringBuilder.append(buf, nd.M_name);
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
				
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, "rpc : ");
				buf.Append(StringSupport.ValueOf(nd.M_rpc));
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
				
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, "partNum : ");
				BrileRix.System_Mappings.StringBuilder.append(buf, nd.M_partNum);
				
				newIndent = indent + "    ";
				
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, level);
				BrileRix.System_Mappings.StringBuilder.append(buf, " : lessThan\n");
				Dump(nd.M_lessThan, buf, newIndent, level + 1);
				
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, level);
				BrileRix.System_Mappings.StringBuilder.append(buf, " : equalTo\n");
				Dump(nd.M_equalTo, buf, newIndent, level + 1);
				
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
				BrileRix.System_Mappings.StringBuilder.append(buf, indent);
				BrileRix.System_Mappings.StringBuilder.append(buf, level);
				BrileRix.System_Mappings.StringBuilder.append(buf, " : greaterThan\n");
				Dump(nd.M_greaterThan, buf, newIndent, level + 1);
				
				BrileRix.System_Mappings.StringBuilder.append(buf, "\n");
			}
			
			public override System.String ToString()
			{
				return TypeToString(M_partType) + ":" + M_namespace + ":" + M_name;
			}
			
			/// <summary>
			/// Codes other than NULL, TYPE and ELEMENT all print as SOAPACTION_PART.
			/// </summary>
			public virtual System.String TypeToString(int type)
			{
				if (type == NULL_PART)
				{
					return "NULL_PART";
				}
				else if (type == TYPE_PART)
				{
					return "TYPE_PART";
				}
				else if (type == ELEMENT_PART)
				{
					return "ELEMENT_PART";
				}
				else
				{
					return "SOAPACTION_PART";
				}
			}
			
			/// <summary>
			/// The logging helpers write at FINEST on OperationTable.Logger and check the level
			/// first, so nothing is formatted when that level is off.
			/// </summary>
			internal virtual void  Log(System.String cmp, System.Int32 type, System.String uri, System.String name)
			{
				if (OperationTable.Logger.IsLoggable(Level.FINEST))
				{
					OperationTable.Logger.Log(Level.FINEST, "{0} {1} {2}:{3}:{4}", 
						new System.Object[]{ToString(), 
						cmp, 
						TypeToString(type), 
						uri, name});
				}
			}
			
			/// <summary>
			/// Turns a comparison result into words; the sign is that of this node's key against
			/// the other key.
			/// </summary>
			internal virtual void  Log(int cmp, int type, System.String uri, System.String name)
			{
				if (OperationTable.Logger.IsLoggable(Level.FINEST))
				{
					System.String op;
					if (cmp < 0)
					{
						op = "LESS THAN";
					}
					else
					{
						if (cmp > 0)
						{
							op = "GREATER THAN";
						}
						else
						{
							op = "EQUAL";
						}
					}
					this.Log(op, type, uri, name);
				}
			}
			
			internal virtual void  Log(int cmp, OpTreeNode other)
			{
				if (OperationTable.Logger.IsLoggable(Level.FINEST))
				{
					Log(cmp, other.M_partType, other.M_namespace, other.M_name);
				}
			}
			
			/// <summary>
			/// Test helper: wraps opExt in an Operation named wsName:opName, or just opName, and
			/// makes it a one-node tree using the SOAP protocol instance.
			/// </summary>
			public static OpTreeNode CreateForTest(OperationExtension opExt, System.String wsName)
			{
				System.String opName = opExt.GetOperation().GetName();
				if (wsName != null)
				{
					opName = wsName + ":" + opName;
				}
				Operation op = new Operation(null, opName, null, opExt);
				return new OpTreeNode(SOAPProtocol.GetInstance(), op, opExt);
			}
			
			/// <summary>
			/// Test helper that adds an operation the same way and throws when AddOperation reports
			/// an existing operation with the same key sequence.
			/// </summary>
			public static void  AddForTest(OpTreeNode node, OperationExtension opExt, System.String wsName)
			{
				System.String opName = opExt.GetOperation().GetName();
				if (wsName != null)
				{
					opName = wsName + ":" + opName;
				}
				Operation op = new Operation(null, opName, null, opExt);
				OpTreeNode ret = node.AddOperation(SOAPProtocol.GetInstance(), op, opExt);
				if (ret != null)
				{
					throw new System.SystemException("The soap operation \"" + opExt.GetOperation().GetName() + 
						"\" could not be added to the tree since the operation \"" + 
						ret.M_opExt.GetOperation().GetName() + "\" is already in the tree and it has the same signature.");
				}
			}

			/// <summary>
			/// Test helper: runs AddNomatchReason with the root element of a new document as the
			/// fault, then returns that document serialized.
			/// </summary>
			public virtual System.String GetNomatchReasonForTest(XmlElement opNode, 
				System.String soapAction)
			{
				XmlDocument doc = DocumentInstanceFactory.NewDocument();
				
				XmlElement root = DOM.CreateElement(doc, "http://namespace.brilerix.com/amf", "ap", "testError");
				
				DOM.AddNamespaceAttr(root, "ap", "http://namespace.brilerix.com/amf");
				
				BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(doc, root);
				AddNomatchReason(root, SOAPProtocol.GetInstance(), opNode, soapAction);
				
				DocumentInstance di = DocumentInstanceFactory.Create(doc, false);
				
				return StringSupport.CreateString(di.GetSource());
			}

			/// <summary>
			/// Adds every operation in the subtree to set, visiting each node once.
			/// </summary>
			public virtual void  AddOpsToSet(IJSet @set)
			{
				@set.Add(this.M_op);

				if (this.M_lessThan != null)
					this.M_lessThan.AddOpsToSet(@set);

				if (this.M_equalTo != null)
					this.M_equalTo.AddOpsToSet(@set);

				if (this.M_greaterThan != null)
					this.M_greaterThan.AddOpsToSet(@set);
			}
		}
		/// <summary>
		/// Logger name. MatchLogger appends .matching to it and records matches that ignored a
		/// namespace.
		/// </summary>
		internal static readonly System.String CLASS_NAME = "com.brilerix.agent.backplane" + ".OperationTable";
		internal static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
		internal static readonly Logger MatchLogger = Logger.GetLogger(Support.ToString(CLASS_NAME) + ".matching");
		
		/// <summary>
		/// Error texts for the unknown-operation fault are read from this text manager by key.
		/// </summary>
		private static readonly TextManager TxtMgr = Package.Errors;
		
		/// <summary>
		/// Maps a dispatch key to the list of web services registered under it; the same service
		/// object appears at most once per key.
		/// </summary>
		private JHashMap WebServicesByURL;
		
		/// <summary>
		/// Maps a dispatch key to the ProtocolGroupList for that key, created on first use by
		/// AddOperation or RegisterWebService.
		/// </summary>
		private JHashMap ProtocolGroupListByURL;
		
		/// <summary>
		/// Read-only view of the services at one dispatch key, as returned by GetWebServicesByURL.
		/// </summary>
		public interface WebServiceCollection
		{
			
			int Size();
			
			UserWebService Get(System.String name);
			
			UserWebService GetFirst();
			
			System.String GetNames();
		}
		
		/// <summary>
		/// True when either logger would record FINE messages.
		/// </summary>
		internal static bool IsLoggable()
		{
			return MatchLogger.IsLoggable(Level.FINE) || Logger.IsLoggable(Level.FINE);
		}
		
		/// <summary>
		/// Places an operation in the group list for the dispatch key that its protocol computes
		/// from the service and operation, creating the group list if needed. The group list's
		/// result is returned unchanged.
		/// </summary>
		internal virtual Operation AddOperation(AgentConfig conf, UserWebService ws, 
			OperationExtension opExt, Operation op)
		{
			Protocol protocol = ws.GetProtocol();
			System.String dispatchKey = protocol.GetDispatchKey(ws, opExt);
			Logger.Log(Level.FINE, "Add operation {0} for web service {1} using URL {2}", new System.Object[]{op.GetFullACFName(), ws.GetName(), dispatchKey});
			
			ProtocolGroupList grp = (ProtocolGroupList) ProtocolGroupListByURL.Get(dispatchKey);
			if (grp == null)
			{
				grp = new ProtocolGroupList(dispatchKey);
				ProtocolGroupListByURL.Put(dispatchKey, grp);
			}
			return grp.AddOperation(conf, protocol, ws, opExt, op);
		}
		
		/// <summary>
		/// Registers a service under its listener and runtime URL. A service on any listener other
		/// than defaultListener is also registered under defaultListener with its WSDL runtime URL,
		/// when it has one.
		/// </summary>
		internal virtual void  RegisterWebService(AgentConfig conf, UserWebService ws)
		{
			System.String listenerName = ws.GetListenerName();
			System.String serviceURL = ws.GetRuntimeURL();
			
			System.String dispatchKey = MakeDispatchKey(listenerName, serviceURL);
			Logger.Log(Level.FINE, "Runtime URL for web service \"{0}\" is \"{1}\"", new System.Object[]{ws.GetName(), dispatchKey});
			RegisterWebService(conf, ws, dispatchKey);
			
			if (!listenerName.Equals("defaultListener"))
			{
				System.String relativeURL = ws.GetWSDLRuntimeURL();
				if (relativeURL != null)
				{
					dispatchKey = MakeDispatchKey("defaultListener", relativeURL);
					RegisterWebService(conf, ws, dispatchKey);
				}
			}
		}
		
		/// <summary>
		/// A service already listed for this key, compared by reference, is ignored, so registering
		/// it twice does not add it to the group list twice.
		/// </summary>
		private void  RegisterWebService(AgentConfig conf, UserWebService ws, System.String dispatchKey)
		{
			JLinkedList matchingWS = (JLinkedList) WebServicesByURL.Get(dispatchKey);
			if (matchingWS == null)
			{
				matchingWS = new JLinkedList();
				WebServicesByURL.Put(dispatchKey, matchingWS);
			}
			for (IJIterator i = matchingWS.Iterator(); i.HasNext(); )
			{
				if (i.Next() == ws)
				{
					return ;
				}
			}
			matchingWS.Add(ws);
			
			ProtocolGroupList grp = (ProtocolGroupList) ProtocolGroupListByURL.Get(dispatchKey);
			if (grp == null)
			{
				grp = new ProtocolGroupList(dispatchKey);
				ProtocolGroupListByURL.Put(dispatchKey, grp);
			}
			
			grp.AddWebService(conf, ws.GetProtocol(), ws);
		}
		
		/// <summary>
		/// True when more than one service is registered at this service's WSDL dispatch key.
		/// </summary>
		internal virtual bool HasSharedWSDLRelativeURL(AgentConfig conf, UserWebService ws)
		{
			System.String dispatchKey = ws.GetWSDLDispatchKey();
			if (dispatchKey != null)
			{
				JLinkedList webservices = (JLinkedList) WebServicesByURL.Get(dispatchKey);
				if (webservices != null && webservices.Size() > 1)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Returns the group list for an exact dispatch key, or null. The key is not rebuilt or
		/// lower-cased here.
		/// </summary>
		internal virtual WebServiceCollection GetWebServicesByURL(System.String url)
		{
			return (ProtocolGroupList) ProtocolGroupListByURL.Get(url);
		}
		
		/// <summary>
		/// Looks up the group list for a request on the given listener and path, lower-casing the
		/// path through MakeDispatchKey. When asked, it logs the hit or miss at FINER.
		/// </summary>
		public virtual ProtocolGroupList GetGroupListFor(AgentConfigStandard curConfig, 
			MessageListener listener, System.String path, bool log)
		{
			ProtocolGroupList ret;
			System.String dispatchKey = MakeDispatchKey(listener.GetName(), path);
			
			ret = (ProtocolGroupList) ProtocolGroupListByURL.Get(dispatchKey);
			if (ret == null)
			{
				if (log)
				{
					Logger.Log(Level.FINER, 
						"No web-service found for dispatch key \"{0}\"", 
						new System.Object[]{dispatchKey});
				}
				return null;
			}
			else
			{
				if (log)
				{
					Logger.Log(Level.FINER, 
						"Found web-service(s) \"{0}\" for dispatch key \"{1}\"", 
						new System.Object[]{ret.GetWebServiceNames(), dispatchKey});
				}
				return ret;
			}
		}
		
		/// <summary>
		/// An unknown dispatch key counts as all disabled.
		/// </summary>
		public virtual bool AllDisabled(System.String listener, System.String url)
		{
			System.String dispatchKey = MakeDispatchKey(listener, url);
			ProtocolGroupList list = (ProtocolGroupList) ProtocolGroupListByURL.Get(dispatchKey);
			return list == null || list.AllDisabled();
		}
		
		/// <summary>
		/// The key is the listener name, two colons, then the lower-cased URL. For example,
		/// listener "defaultListener" and URL "/Service/Orders" give
		/// "defaultListener::/service/orders"; the listener name keeps its case.
		/// </summary>
		public static System.String MakeDispatchKey(System.String listenerName, 
			System.String runtimeURL)
		{
			System.String lowerURL = (runtimeURL == null?null:runtimeURL.ToLower());
			return Support.ToString(listenerName) + "::" + Support.ToString(lowerURL);
		}
		
		/// <summary>
		/// For example, "Orders" gives "/service/Orders"; MakeDispatchKey lower-cases it later.
		/// </summary>
		public static System.String MakeDefaultRuntimeURL(System.String serviceName)
		{
			return "/service/" + Support.ToString(serviceName);
		}
		
		/// <summary>
		/// Gathers operations from every group list into one sorted set, so an operation shared by
		/// several keys is written once. Each is then dumped under an "Operations:" heading,
		/// indented four more spaces.
		/// </summary>
		public virtual void  DumpToStr(StringBuilder buf, System.String indent)
		{
			JTreeSet pgs = new JTreeSet();
			for (IJIterator i = ProtocolGroupListByURL.Values().Iterator(); i.HasNext(); )
			{
				ProtocolGroupList pg = (ProtocolGroupList) i.Next();
				pg.AddOpsToSet(pgs);
			}
			BrileRix.System_Mappings.StringBuilder.append(buf, indent);
			BrileRix.System_Mappings.StringBuilder.append(buf, "Operations:\n");
			indent = Support.ToString(indent) + "    ";
			
			for (IJIterator iter1 = pgs.Iterator(); iter1.HasNext(); )
			{
				Operation op = (Operation) iter1.Next();
				op.DumpToStr(buf, indent);
			}
		}
		/// <summary>
		/// Both maps are created here and start empty.
		/// </summary>
		public OperationTable()
		{
			InitBlock();
		}
		private void  InitBlock()
		{
			WebServicesByURL = new JHashMap();
			ProtocolGroupListByURL = new JHashMap();
		}
	}
}
