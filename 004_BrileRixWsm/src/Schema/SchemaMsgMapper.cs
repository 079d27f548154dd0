/*
 * Turns the XML Schemas embedded in a WSDL document into template SOAP message trees (VNode) for
 * each operation's request, response and faults, and stores them on the operation definitions.
 * GenerateMessagesFromSchema loads the schemas into a namespace-keyed map, checks each operation's
 * binding style and body use, and calls ProcessPhase once per input, output and fault phase.
 * ProcessPhase builds the Envelope/Body skeleton and hands each message part to
 * BuildInnerInstance. That method enters a recursive descent through ExpressElement,
 * ExpressElementByType, ExpressComplexElement, ExpressModelGroup and ExpressArray. The descent
 * adds child nodes, attributes, prefixes and type names. The only shared state is the static
 * logger and the indent strings used in log messages.
 */
using System;
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsm.Model;
using BrileRix.Wsutility.Wsdl;
using BrileRix.XmlSchema;
using BrileRix.XmlSchema.Vmap;
using BrileRix.Xmlaccess.Xml;
namespace BrileRix.Wsm.Schema {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    /// <summary>
    /// Holds no instance state; all mapping goes through the static GenerateMessagesFromSchema, and
    /// the other methods are private helpers it reaches.
    /// </summary>
    public class SchemaMsgMapper {
        public SchemaMsgMapper() {
        }
        /// <summary>
        /// Entry point: fills in request, response, fault and one-way data on every
        /// WebServiceOperationDef of every service in wsdlDoc. The WSDL must already be parsed,
        /// because the schema list, schema URL map and service definitions are all read from it.
        /// </summary>
        public static void GenerateMessagesFromSchema(WSDLDocument wsdlDoc) {
            JArrayList schemaList = wsdlDoc.GetSchemaList();
            IJMap tempSchemaMap = wsdlDoc.GetSchemaMap();
            // Holds only the schemas that declare a targetNamespace, each mapped to its source
            // URL; this filtered map, not tempSchemaMap, is what gets loaded.
            JHashMap schemaMap = new JHashMap();
            
            Lgr.Fine("GenerateMessagesFromSchema for WSDL at " + Support.ToString(wsdlDoc.GetTargetNamespace()));
            int k1 = 0;
            int endIndex = schemaList.Size();
            
            while(k1 < endIndex)
            {
                XmlElement schemaEl = (XmlElement)schemaList.Get(k1);
                string sNamespace = DOM.GetAttr(schemaEl, null, "targetNamespace");
                // A schema without targetNamespace is logged and left out, so its types cannot be
                // resolved later; the number in the log is 1-based (the first schema is "Schema
                // 1").
                if(sNamespace == null)
                {
                    Lgr.Severe(Support.ToString(Indent1) + "!!!!! Schema " + (k1 + 1) + " has no targetNamespace");
                    k1++;
                    continue;
                }
                // tempSchemaMap is keyed by the schema XmlElement itself, so the same element
                // object from the list is the lookup key.
                JUrl url = (JUrl)tempSchemaMap.Get(schemaEl);
                Lgr.Fine(Support.ToString(Indent1) + "Schema ns=" + Support.ToString(sNamespace));
                schemaMap.Put(schemaEl, url);
                k1++;
            }
            // The loaded map is read below with namespace strings as keys and XSSchema values, so
            // every later lookup of a type or element goes through its namespace URI.
            IJMap xsSchemaMap = XSSchemaFactory.Load(schemaMap, null);
            JArrayList services = wsdlDoc.GetWebServices();
            IJIterator servicesIt = services.Iterator();
            
            
            while(servicesIt.HasNext())
            {
                WebServiceDef serviceDef = (WebServiceDef)servicesIt.Next();
                IJCollection ops = serviceDef.GetOperations();
                IJIterator opsIt = ops.Iterator();
                Lgr.Fine(Support.ToString(Indent2) + "Service '" + Support.ToString(serviceDef.GetDisplayName()) + "' ");
                
                while(opsIt.HasNext())
                {
                    WebServiceOperationDef opDef = (WebServiceOperationDef)opsIt.Next();
					bool isDocument;
					string inputBodyUse;
                    SOAPOperation soapOp = opDef.GetSOAPOperation();
                    Operation op = soapOp.GetOperation();
                    // The one-way flag is set before the style and use checks, so an operation
                    // skipped by them still has it.
                    opDef.SetOneWay(op.getType() == Operation.Type.ONE_WAY);
                    // Only DOCUMENT and RPC styles are handled; any other value logs a warning and
                    // continues to the next operation, leaving its request, response and faults
                    // unset.
                    if(SOAPBinding.Style.DOCUMENT.Equals(soapOp.GetStyle()))
                    {
                        isDocument = true;
                    }else
                    {
                        if(SOAPBinding.Style.RPC.Equals(soapOp.GetStyle()))
                        {
                            isDocument = false;
                        }else
                        {
                            Lgr.Warning(Support.ToString(Indent3) + "NO STYLE - " + Support.ToString(soapOp.GetStyle()));
                            continue;
                        }
                    }
                    // The input body use decides the literal flag for all phases of the operation,
                    // including output and faults; an operation with neither LITERAL nor ENCODED
                    // input is skipped like an unknown style.
                    if(SOAPBody.Use.LITERAL.Equals(soapOp.GetInputBodyUse()))
                    {
                        inputBodyUse = "LITERAL";
                    }else
                    {
                        if(SOAPBody.Use.ENCODED.Equals(soapOp.GetInputBodyUse()))
                        {
                            inputBodyUse = "ENCODED";
                        }else
                        {
                            Lgr.Warning(Support.ToString(Indent3) + "NO USE - " + Support.ToString(soapOp.GetInputBodyUse()));
                            continue;
                        }
                    }
                    string opName = op.GetName();
                    Lgr.Fine(Support.ToString(Indent3) + "Operation '" + Support.ToString(opName) + "' " + Support.ToString(isDocument ? "DOCUMENT" : "RPC") + " " + Support.ToString(inputBodyUse == "LITERAL" ? "LITERAL" : "ENCODED"));
                    // Request and response are built independently; ProcessPhase returns null when
                    // the phase is absent, and that null is stored as-is.
                    VNode request = SchemaMsgMapper.ProcessPhase(xsSchemaMap, opName, "Input", op.GetInput(), isDocument, inputBodyUse == "LITERAL", soapOp.GetRuntimeNS());
                    opDef.SetRequest(request);
                    VNode response = SchemaMsgMapper.ProcessPhase(xsSchemaMap, opName, "Output", op.GetOutput(), isDocument, inputBodyUse == "LITERAL", soapOp.GetRuntimeNS());
                    opDef.SetResponse(response);
                    IJCollection faults = op.GetFaults();
                    IJIterator faultsIt = faults.Iterator();
                    // Fault names are numbered from 1 in iteration order, e.g. the second fault
                    // phase is processed as "Fault2"; only non-null results are added to the
                    // operation.
                    int idx = 1;
                    while(faultsIt.HasNext())
                    {
                        Phase phase = (Phase)faultsIt.Next();
                        VNode fault = SchemaMsgMapper.ProcessPhase(xsSchemaMap, opName, "Fault" + idx++, phase, isDocument, inputBodyUse == "LITERAL", soapOp.GetRuntimeNS());
                        if(fault != null)
                        {
                            opDef.AddFault(fault);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds one message template for a phase, or returns null when phase is null. The result
        /// is an Envelope node whose Body holds the parts, either directly (document style) or
        /// under an RPC wrapper element. schemaHash must map namespace strings to XSSchema.
        /// isLiteral does not affect the tree built here.
        /// </summary>
        private static VNode ProcessPhase(IJMap schemaHash, string opName, string phaseName, Phase phase, bool isDocument, bool isLiteral, string @namespace) {
            VNode phaseNode = null;
            if(phase != null)
            {
                Message message = phase.GetMessage();
                Lgr.Fine(Support.ToString(Indent4) + Support.ToString(phaseName) + " Phase '" + Support.ToString(phase.GetName()) + "'");
                Lgr.Fine(Support.ToString(Indent4) + "Name '" + Support.ToString(phase.GetName()) + "'");
                Lgr.Fine(Support.ToString(Indent4) + "Message '" + Support.ToString(message.GetLocalname()) + "'");
                Lgr.Fine(Support.ToString(Indent4) + "Namespace '" + Support.ToString(@namespace) + "'");
                IJCollection parts = message.GetParts();
                IJIterator partIt = parts.Iterator();
                // Every template gets the same skeleton: soapenv:Envelope declaring the SOAP 1.1
                // envelope namespace, with a single soapenv:Body child.
                VNode soapNode = new VNode();
                VNode bodyNode = new VNode();
                VNode opNode = null;
                soapNode.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
                soapNode.SetName("Envelope");
                soapNode.SetPrefix("soapenv");
                bodyNode.SetName("Body");
                bodyNode.SetPrefix("soapenv");
                soapNode.AddChild(bodyNode);
                // In document style the parts go straight into Body, and the message namespace is
                // declared there as "msg". In RPC style a wrapper element prefixed "msg" is
                // inserted.
                if(isDocument)
                {
                    opNode = bodyNode;
                    opNode.AddNamespace("msg", @namespace);
                }else
                {
                    opNode = new VNode();
                    opNode.SetRpcWrapper(true);
                    // RPC wrapper naming: for operation "GetQuote" the Output phase gets
                    // "GetQuoteResponse", while Input and every FaultN phase get "GetQuote".
                    if(phaseName.Equals("Output"))
                    {
                        opNode.SetName(Support.ToString(opName) + "Response");
                    }else
                    {
                        opNode.SetName(opName);
                    }
                    opNode.AddNamespace("msg", @namespace);
                    opNode.SetPrefix("msg");
                    bodyNode.AddChild(opNode);
                }
                // Gives each loaded schema namespace a prefix on opNode unless one already
                // resolves. With schemas for namespaces A and B and a runtime namespace equal to
                // A, A keeps "msg" and B becomes "tns1". Numbers follow the key set's iteration
                // order and only advance when a prefix is added.
                IJIterator schemaKeyIt = schemaHash.KeySet().Iterator();
                int ns = 1;
                while(schemaKeyIt.HasNext())
                {
                    string schemaNS = (string)schemaKeyIt.Next();
                    if(opNode.GetPrefixByNamespace(schemaNS) == null)
                    {
                        opNode.AddNamespace("tns" + ns, schemaNS);
                        ns++;
                    }
                }
                // Each part becomes one child of opNode, added before its content is resolved, so
                // a part whose type cannot be found still leaves a node in the tree.
                while(partIt.HasNext())
                {
                    Part part = (Part)partIt.Next();
                    Lgr.Fine(Support.ToString(Indent5) + "Part '" + Support.ToString(part.GetName()) + "'");
                    QName element = part.GetElement();
                    QName type = part.getType();
                    string localname = null;
                    string ns2 = null;
                    VNode partNode = new VNode();
                    opNode.AddChild(partNode);
                    // A type-based part takes precedence over an element-based one and is named
                    // after the part; an element-based part is named later from the schema element
                    // declaration.
                    if(type != null)
                    {
                        partNode.SetName(part.GetName());
                        localname = type.GetLocalname();
                        ns2 = type.GetNamespace();
                    }else
                    {
                        if(element != null)
                        {
                            localname = element.GetLocalname();
                            ns2 = element.GetNamespace();
                        }
                    }
                    if(localname != null)
                    {
                        Lgr.Fine(Support.ToString(Indent5) + Support.ToString(type != null ? "Type" : "Element") + " '" + Support.ToString(localname) + "' from namespace '" + Support.ToString(ns2) + "'");
                        // The part's namespace picks the schema; a part from an unloaded namespace
                        // can only be resolved if it is a built-in XML Schema type.
                        XSSchema schema = (XSSchema)schemaHash.Get(ns2);
                        if(schema == null)
                        {
                            // Built-in types such as xsd:string have no loaded schema, so the node
                            // just records the local name (e.g. "string") as its type name and is
                            // not expanded.
                            if(ns2.Equals("http://www.w3.org/2001/XMLSchema"))
                            {
                                partNode.SetTypeDefName(localname);
                            }else
                            {
                                Lgr.Warning(Support.ToString(Indent5) + "No Schema Found! ns=" + Support.ToString(ns2));
                            }
                        }else
                        {
                            // Set when the part's schema has elementFormDefault "qualified"; only
                            // in that case do the Express methods assign element prefixes
                            // themselves.
                            bool hasDefaultNS = false;
                            if(schema.GetElementFormDefault().Equals("qualified"))
                            {
                                hasDefaultNS = true;
                            }
                            SchemaMsgMapper.BuildInnerInstance(Indent6, partNode, schemaHash, localname, ns2, schema);
                            // For document-style messages from an unqualified schema, the part
                            // element gets the "msg" prefix bound to its own namespace, so the
                            // top-level element is still namespace-qualified.
                            if(isDocument && !hasDefaultNS)
                            {
                                if(ns2 != null)
                                {
                                    partNode.AddNamespace("msg", ns2);
                                    partNode.SetPrefix("msg");
                                }
                            }
                        }
                    }else
                    {
                        Lgr.Fine(Support.ToString(Indent5) + "No Type or Element!");
                    }
                }
                // The Envelope, not the Body or wrapper, is what callers store as the request,
                // response or fault.
                phaseNode = soapNode;
            }else
            {
                Lgr.Fine(Support.ToString(Indent4) + "No Phase parameter");
            }
            return phaseNode;
        }
        
        /// <summary>
        /// Expands one named root, trying a global element declaration first and a global type
        /// second. root is the part node already attached to the message tree.
        /// </summary>
        private static void BuildInnerInstance(string indent, VNode root, IJMap schemaHash, string rootElementName, string rootNamespace, XSSchema schema) {
            QName qn = new QName(rootNamespace, rootElementName);
            XSElementDeclaration elemDecl = schema.GetElementDeclaration(qn);
            if(elemDecl != null)
            {
                // An element declaration always renames the node, so an element part ends up named
                // after the schema element.
                root.SetName(rootElementName);
                SchemaMsgMapper.ExpressElement(root, schemaHash, indent, schema, elemDecl);
            }else
            {
                XSType rootType = schema.GetSchemaType(qn);
                if(rootType != null)
                {
                    // A type-based part was already named after the WSDL part in ProcessPhase;
                    // that name is kept, and the type name is used only when none was set.
                    if(root.GetName() == null)
                    {
                        root.SetName(rootElementName);
                    }
                    SchemaMsgMapper.ExpressElementByType(root, schemaHash, indent, schema, rootType, rootNamespace);
                }else
                {
                    Lgr.Warning(Support.ToString(indent) + "No Element or Type Declaration found for " + Support.ToString(rootElementName) + " ns=" + Support.ToString(rootNamespace));
                }
            }
        }
        
        /// <summary>
        /// Treats a complex type whose local name starts with "ArrayOf" as an array. Returns true
        /// when it added the item node, telling the caller to skip normal attribute and content
        /// expansion. A null name (anonymous type) always returns false.
        /// </summary>
        private static bool ExpressArray(QName qnType, VNode vNode, IJMap schemaHash, string indent, XSSchema schema) {
            if(qnType != null && qnType.GetLocalname().StartsWith("ArrayOf"))
            {
                // Seven characters is the length of "ArrayOf", so "ArrayOfString" yields the item
                // type "String", looked up in the array type's own namespace.
                string arrayType = BrileRix.System_Mappings.String.substring(qnType.GetLocalname(), 7);
                string typeNamespace = qnType.GetNamespace();
                QName qnArrayType = new QName(typeNamespace, arrayType);
                XSType elemType = schema.GetSchemaType(qnArrayType);
                VNode newVN = new VNode();
                vNode.AddChild(newVN);
                vNode.SetArrayDataType(arrayType);
                // The item node gets one child named after the item type with '$' replaced by '_',
                // e.g. "Foo$Bar" becomes "Foo_Bar"; only one item node is created regardless of
                // occurrence limits.
                string rawName = arrayType.Replace('$', '_');
                newVN.SetName(rawName);
                if(elemType != null)
                {
                    Lgr.Finer(Support.ToString(indent) + "Element " + Support.ToString(vNode.GetName()) + " is an Array of type '" + Support.ToString(arrayType) + "'");
                    SchemaMsgMapper.ExpressElementByType(newVN, schemaHash, Support.ToString(indent) + " ", schema, elemType, null);
                }else
                {
                    // When the item type is not in the schema, the node keeps the raw name, '$'
                    // included, and records it as its type name; it is not expanded further.
                    newVN.SetName(arrayType);
                    newVN.SetTypeDefName(arrayType);
                    Lgr.Finer(Support.ToString(indent) + "Element " + Support.ToString(vNode.GetName()) + " is an Array of unknown type '" + Support.ToString(arrayType) + "'");
                }
                return true;
            }else
            {
                return false;
            }
        }
        /// <summary>
        /// Fills vNode from an element declaration: resolves references, sets the name, prefix and
        /// type, and expands complex content. vNode is already attached to its parent by the
        /// caller, which lets prefix lookups and the recursion check in ExpressComplexElement see
        /// its ancestors.
        /// </summary>
        private static void ExpressElement(VNode vNode, IJMap schemaHash, string indent, XSSchema schema, XSElementDeclaration elemDecl) {
            QName qn = elemDecl.GetName();
            XSType typeDef = elemDecl.GetElementType();
            // A ref is resolved first as a global type with the referenced name, then as a global
            // element. In the type case the node takes the referenced name. In the element case it
            // keeps the local declaration's name but uses the global element's declaration and
            // type.
            if(elemDecl.IsReference())
            {
                XSElementDeclaration refElem = elemDecl.GetReference();
                QName refName = refElem.GetName();
                typeDef = schema.GetSchemaType(refName);
                if(typeDef != null)
                {
                    Lgr.Finer(Support.ToString(indent) + "Element '" + Support.ToString((qn).ToString()) + "' refers to global type '" + Support.ToString((typeDef).ToString("")) + "'");
                    qn = refName;
                }else
                {
                    XSElementDeclaration globalDecl = schema.GetElementDeclaration(refName);
                    if(globalDecl != null)
                    {
                        elemDecl = globalDecl;
                        typeDef = elemDecl.GetElementType();
                        Lgr.Finer(Support.ToString(indent) + "Element '" + Support.ToString((qn).ToString()) + "' refers to global element '" + Support.ToString((typeDef).ToString("")) + "'");
                    }else
                    {
                        Lgr.Severe(Support.ToString(indent) + "!!!!! No Element or Type Declaration found for reference '" + Support.ToString((qn).ToString()) + "'");
                        // An unresolved reference stops here, so the already attached node stays
                        // without name or type.
                        return;
                    }
                }
            }
            vNode.SetName(qn.GetLocalname());
            string ns = qn.GetNamespace();
            // When the element's namespace has its own loaded schema, expansion continues in that
            // schema. A qualified schema makes the node use the prefix it resolves for that
            // namespace, e.g. "tns1".
            XSSchema newSchema = (XSSchema)schemaHash.Get(ns);
            if(newSchema != null)
            {
                schema = newSchema;
                if(schema.GetElementFormDefault().Equals("qualified"))
                {
                    vNode.SetPrefix(vNode.GetPrefixByNamespace(ns));
                }
            }
            vNode.SetTypeDef(typeDef);
            if(typeDef is XSComplexType)
            {
                XSComplexType complexDecl = (XSComplexType)typeDef;
                Lgr.Finer(Support.ToString(indent) + "Generate Element '" + Support.ToString(vNode.GetName()) + "' of ComplexType '" + Support.ToString((qn).ToString()) + "'");
                QName ctName = complexDecl.GetName();
                // Array types replace the normal expansion entirely, so an ArrayOf type's own
                // attributes and content model are not mapped.
                bool isArray = SchemaMsgMapper.ExpressArray(ctName, vNode, schemaHash, indent, schema);
                if(!isArray)
                {
                    if(ctName != null)
                    {
                        vNode.SetTypeDefName(ctName.GetLocalname());
                    }
                    IJCollection attDecls = complexDecl.GetAttributeDeclarations();
                    IJIterator attIt = attDecls.Iterator();
                    // Each attribute becomes a VAttr. A namespaced attribute gets whatever prefix
                    // the node resolves for its namespace; an unqualified one has no prefix.
                    while(attIt.HasNext())
                    {
                        XSAttributeDeclaration attDecl = (XSAttributeDeclaration)attIt.Next();
                        QName attQName = attDecl.GetName();
                        Lgr.Finer(Support.ToString(indent) + "-Attribute '" + Support.ToString((attQName).ToString()) + "' of type " + Support.ToString((attDecl.GetAttributeType()).ToString()));
                        VAttr newAttr = new VAttr();
                        if(attQName.GetNamespace() != null)
                        {
                            newAttr.SetPrefix(vNode.GetPrefixByNamespace(attQName.GetNamespace()));
                        }
                        newAttr.SetName(attQName.GetLocalname());
                        vNode.AddAttribute(newAttr);
                    }
                    // Children are expanded one indent level deeper; elemDecl is passed on so
                    // ExpressComplexElement can reapply the element name.
                    SchemaMsgMapper.ExpressComplexElement(vNode, schemaHash, Support.ToString(indent) + " ", schema, elemDecl, complexDecl);
                }
            }else
            {
                if(typeDef is XSSimpleType)
                {
                    XSSimpleType simpleDecl = (XSSimpleType)typeDef;
                    Lgr.Finer(Support.ToString(indent) + "Generate Simple Element '" + Support.ToString(vNode.GetName()) + "' of SimpleType " + Support.ToString(simpleDecl.GetName()));
                    // Anonymous simple types have no name, so such elements get no type name, only
                    // the type definition set above.
                    if(simpleDecl.GetName() != null)
                    {
                        vNode.SetTypeDefName(simpleDecl.GetName().GetLocalname());
                    }
                }else
                {
                    if(typeDef is XSAnyType)
                    {
                        XSAnyType anyDecl = (XSAnyType)typeDef;
                        Lgr.Finer(Support.ToString(indent) + "Generate Simple Element " + Support.ToString(vNode.GetName()) + " of anyType " + Support.ToString((anyDecl.GetName()).ToString()));
                        vNode.SetTypeDefName(anyDecl.GetName().GetLocalname());
                    }else
                    {
                        if(typeDef == null)
                        {
                            // Null and unknown type definitions are only logged; the node keeps
                            // its name and whatever prefix was set.
                            Lgr.Severe(Support.ToString(indent) + "!!!!! Element '" + Support.ToString(vNode.GetName()) + "' has null type definition");
                        }else
                        {
                            Lgr.Severe(Support.ToString(indent) + "!!!!! Element '" + Support.ToString(vNode.GetName()) + "' has unknown type definition " + Support.ToString((typeDef).ToString()));
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds children for a complex type's content model, or records a built-in simple-content
        /// base type. A null elemDecl (the type-only path) leaves the node's current name
        /// untouched.
        /// </summary>
        private static void ExpressComplexElement(VNode vNode, IJMap schemaHash, string indent, XSSchema schema, XSElementDeclaration elemDecl, XSComplexType complexDecl) {
            XSParticle content = complexDecl.GetParticle();
            if(elemDecl != null)
            {
                QName elName = elemDecl.GetName();
                vNode.SetName(elName.GetLocalname());
            }
            Lgr.Finer(Support.ToString(indent) + "Generate children of Element '" + Support.ToString(vNode.GetName()) + "' of ComplexType " + Support.ToString(complexDecl.GetName()));
            // Recursion guard: if any ancestor node carries a type with the same QName, descent
            // stops. For a type Node containing an element of type Node, the inner Node gets its
            // name and attributes but no children, which ends the otherwise endless expansion.
            // Anonymous types are not checked.
            XSType thisType = (XSType)vNode.GetTypeDef();
            if(thisType != null)
            {
                QName thisName = thisType.GetName();
                if(thisName != null)
                {
                    VNode parent = vNode.GetParent();
                    while(parent != null)
                    {
                        XSType parentType = (XSType)parent.GetTypeDef();
                        if(parentType != null)
                        {
                            QName parentName = parentType.GetName();
                            if(thisName.Equals(parentName))
                            {
                                Lgr.Finer(Support.ToString(indent) + "Found recursive use of type " + Support.ToString((thisName).ToString()) + " - terminate descent");
                                return;
                            }
                        }
                        parent = parent.GetParent();
                    }
                }
            }
            // A content model is a group, a single element, or a wildcard; wildcards add nothing
            // to the template.
            if(content is XSGroup)
            {
                SchemaMsgMapper.ExpressModelGroup(vNode, schemaHash, indent, schema, elemDecl, complexDecl, (XSGroup)content);
            }else
            {
                if(content is XSElementDeclaration)
                {
                    VNode newVN = new VNode();
                    vNode.AddChild(newVN);
                    SchemaMsgMapper.ExpressElement(newVN, schemaHash, Support.ToString(indent) + " ", schema, (XSElementDeclaration)content);
                }else
                {
                    if(content is XSWildcard)
                    {
                        Lgr.Finer(Support.ToString(indent) + "Wildcard Particle");
                    }else
                    {
                        if(content != null)
                        {
                            Lgr.Severe(Support.ToString(indent) + "!!!!! Particle Unknown" + Support.ToString((content).ToString()));
                        }else
                        {
                            // No particle means no element content; simple content whose base type
                            // is in the XML Schema namespace sets that type name (e.g. "decimal")
                            // and returns.
                            XSSimpleContent simpleContent = complexDecl.GetSimpleContent();
                            if(simpleContent != null)
                            {
                                XSSimpleType simpleType = simpleContent.GetBaseType();
                                if(simpleType != null)
                                {
                                    QName typeName = simpleType.GetName();
                                    if(typeName != null)
                                    {
                                        if("http://www.w3.org/2001/XMLSchema".Equals(typeName.GetNamespace()))
                                        {
                                            Lgr.Finer(Support.ToString(indent) + "SimpleType=" + Support.ToString(typeName.GetLocalname()));
                                            vNode.SetTypeDefName(typeName.GetLocalname());
                                            return;
                                        }
                                    }
                                    // A simple-content base type outside the XML Schema namespace
                                    // is logged and then falls through to the "no particle"
                                    // message, adding nothing to the node.
                                    Lgr.Severe(Support.ToString(indent) + "simpleType=" + Support.ToString((simpleType.GetName()).ToString()));
                                }
                            }
                            if(complexDecl.GetName() != null)
                            {
                                Lgr.Fine(Support.ToString(indent) + "expressComplexElement: " + Support.ToString((complexDecl.GetName()).ToString()) + " has no Particle or Content");
                            }else
                            {
                                Lgr.Fine(Support.ToString(indent) + "expressComplexElement: Unnames complex declaration has no Particle or Content");
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Expands a sequence, all or choice group into children of vNode. Nested groups recurse
        /// with the same vNode, so their items are flattened into one child list. All alternatives
        /// of a choice are expanded, not just one.
        /// </summary>
        private static void ExpressModelGroup(VNode vNode, IJMap schemaHash, string indent, XSSchema schema, XSElementDeclaration elemDecl, XSComplexType complexDecl, XSGroup modelGroup) {
            string type = "";
            // The group kind is used only for the log text; an unrecognised kind leaves it empty
            // and the items are expanded the same way.
            switch(modelGroup.GetGroupType())
            {
                case XSGroup_Constants.SEQUENCE:
                {
                    type = "SEQUENCE";
                    break;

                }
                case XSGroup_Constants.ALL:
                {
                    type = "ALL";
                    break;

                }
                case XSGroup_Constants.CHOICE:
                {
                    type = "CHOICE";
                    break;

                }
            }
            Lgr.Finer(Support.ToString(indent) + "Element '" + Support.ToString(vNode.GetName()) + "' of ComplexType '" + Support.ToString(complexDecl.GetName()) + "' contains " + Support.ToString(type) + " Group");
            IJCollection items = modelGroup.GetItems();
            IJIterator itemsIt = items.Iterator();
            while(itemsIt.HasNext())
            {
                XSParticle obj = (XSParticle)itemsIt.Next();
                QName complexName = complexDecl.GetName();
                // Both paths into here already ran this check on the same complexDecl name and got
                // false, so with that same name it returns false and the item is expanded.
                bool isArray = SchemaMsgMapper.ExpressArray(complexName, vNode, schemaHash, indent, schema);
                if(!isArray)
                {
                    if(obj is XSGroup)
                    {
                        SchemaMsgMapper.ExpressModelGroup(vNode, schemaHash, Support.ToString(indent) + " ", schema, elemDecl, complexDecl, (XSGroup)obj);
                    }else
                    {
                        if(obj is XSElementDeclaration)
                        {
                            VNode newVN = new VNode();
                            vNode.AddChild(newVN);
                            // Every element item gets its own fresh child node, attached before
                            // expansion so the recursion guard can see its ancestors.
                            SchemaMsgMapper.ExpressElement(newVN, schemaHash, Support.ToString(indent) + " ", schema, (XSElementDeclaration)obj);
                        }else
                        {
                            if(obj is XSWildcard)
                            {
                                Lgr.Finer(Support.ToString(indent) + "Wildcard Particle");
                            }else
                            {
                                if(obj != null)
                                {
                                    Lgr.Severe(Support.ToString(indent) + "!!!!! Particle Unknown" + Support.ToString((obj).ToString()));
                                }else
                                {
                                    Lgr.Fine(Support.ToString(indent) + "expressModelGroup: " + Support.ToString((complexName).ToString()) + " has no Particle");
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Fills vNode from a named global type when a part or array item has no element
        /// declaration. Only complex types are expanded. Simple and any types are logged and keep
        /// just their type definition, so a type-based part of a simple schema type gets no type
        /// name here.
        /// </summary>
        private static void ExpressElementByType(VNode vNode, IJMap schemaHash, string indent, XSSchema schema, XSType typeDef, string eNamespace) {
            QName tName = typeDef.GetName();
            string tNamespace = tName.GetNamespace();
            // As in ExpressElement, the type's own namespace selects the schema for further
            // lookups and decides whether the node is prefixed.
            XSSchema newSchema = (XSSchema)schemaHash.Get(tNamespace);
            if(newSchema != null)
            {
                schema = newSchema;
                if(schema.GetElementFormDefault().Equals("qualified"))
                {
                    vNode.SetPrefix(vNode.GetPrefixByNamespace(tNamespace));
                }
            }
            vNode.SetTypeDef(typeDef);
            if(typeDef is XSComplexType)
            {
                XSComplexType complexDecl = (XSComplexType)typeDef;
                QName cTypeName = complexDecl.GetName();
                Lgr.Fine(Support.ToString(indent) + "Generate Element '" + Support.ToString(vNode.GetName()) + "' using ComplexType " + Support.ToString((cTypeName).ToString()));
                bool isArray = SchemaMsgMapper.ExpressArray(cTypeName, vNode, schemaHash, indent, schema);
                if(!isArray)
                {
                    IJCollection attDecls = complexDecl.GetAttributeDeclarations();
                    IJIterator attIt = attDecls.Iterator();
                    while(attIt.HasNext())
                    {
                        XSAttributeDeclaration attDecl = (XSAttributeDeclaration)attIt.Next();
                        QName attQName = attDecl.GetName();
                        Lgr.Fine(Support.ToString(indent) + "-Attribute '" + Support.ToString((attQName).ToString()) + "' of type " + Support.ToString((attDecl.GetAttributeType()).ToString()));
                        VAttr newAttr = new VAttr();
                        if(attQName.GetNamespace() != null)
                        {
                            newAttr.SetPrefix(vNode.GetPrefixByNamespace(attQName.GetNamespace()));
                        }
                        newAttr.SetName(attQName.GetLocalname());
                        vNode.AddAttribute(newAttr);
                    }
                    // elemDecl is null here, so ExpressComplexElement keeps the name already on
                    // the node (the part name, type name or array item name).
                    SchemaMsgMapper.ExpressComplexElement(vNode, schemaHash, Support.ToString(indent) + " ", schema, null, complexDecl);
                }
            }else
            {
                if(typeDef is XSSimpleType)
                {
                    Lgr.Warning(Support.ToString(indent) + "Tried to generate Element '" + Support.ToString(vNode.GetName()) + "' using SimpleType " + Support.ToString((tName).ToString()));
                }else
                {
                    if(typeDef is XSAnyType)
                    {
                        Lgr.Warning(Support.ToString(indent) + "Tried to generate Element '" + Support.ToString(vNode.GetName()) + "' using AnyType " + Support.ToString((tName).ToString()));
                    }else
                    {
                        Lgr.Severe(Support.ToString(indent) + "!!!!! Element '" + Support.ToString(vNode.GetName()) + "' has unknown type definition " + Support.ToString((tName).ToString()));
                    }
                }
            }
        }
        /// <summary>
        /// Shared static logger; the Fine, Finer, Warning and Severe calls throughout trace the
        /// mapping without changing it.
        /// </summary>
        private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.schema.SchemaMsgMapper");
        /// <summary>
        /// Indent1 to Indent6 hold one to six spaces and mark nesting depth in log lines; deeper
        /// recursion appends one more space per level.
        /// </summary>
        private const string Indent1 = " ";
        private const string Indent2 = "  ";
        private const string Indent3 = "   ";
        private const string Indent4 = "    ";
        private const string Indent5 = "     ";
        private const string Indent6 = "      ";
    }

}
