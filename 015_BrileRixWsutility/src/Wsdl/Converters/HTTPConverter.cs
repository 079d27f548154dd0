/*
 * Converts between an abstract WSDL message document, whose root holds one child element per
 * message part, and a concrete HTTP message, for a port whose binding extension is an HTTPBinding.
 * ToConcrete builds the request path from the port address and the operation location. It fills
 * "(name)" placeholders with part values, and sends leftover parts as a query string, a
 * form-urlencoded body or a MIME body, depending on the verb and the input phase contents.
 * ToAbstract reverses this, matching the incoming path against the same pattern and parsing the
 * query or form body. MIME bodies go through the registered MimeTypeConverter list, tried in
 * registration order. The parts list is shared and mutated: ReplaceUrlParts and FindMatchingPart
 * remove the elements they consume, so later steps see only the leftovers.
 */
using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Protocol.Mime;
using BrileRix.System_Mappings;
using BrileRix.System_Mappings.Xml_Mappings;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsdl.Converters;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using StringBuilder = System.Text.StringBuilder;
using XmlDocument = System.Xml.XmlDocument;
using XmlElement = System.Xml.XmlElement;

namespace BrileRix.Wsutility.Wsdl.Converters
{
    using Message = BrileRix.Wsutility.Messaging.Messages.Message;
    /// <summary> Wsdl converter for HTTP GET and POST requests./// <seealso cref="HTTPBinding" />/// </summary>
    public class HTTPConverter : Converter
    {
        /// Creates a new {@link HTTPConverter HTTPConverter}instance.

        ///  @paramreader the {@link WSDLReader WSDL}description in which the /// converter is created. Cannot be null.
        ///  @paramport the {@link Port Port}to convert for.

        public HTTPConverter(WSDLReader reader, Port port)
            : base(reader, port)
        {
            // _AP_Init must run first, because it creates the converter list that
            // AddMimeTypeConverter appends to and resets _binding to null, so the binding
            // assignment has to follow it; the cast throws if the port's binding extension is not
            // an HTTPBinding.
            _AP_Init();
            _binding = (HTTPBinding) port.GetBinding().GetExtension();
            AddMimeTypeConverter(new XMLMimeTypeConverter());
        }

        /// Returns the WSDL {@link HTTPAddress HTTPAddress}for this port.

        public virtual HTTPAddress GetHTTPAddress()
        {
            return (HTTPAddress) GetPort().GetAddress();
        }


        /// Returns the WSDL {@link HTTPOperation HTTPOperation}for this
        /// operation.

        public virtual HTTPOperation GetHTTPOperation(Operation operation)
        {
            // Linear search over the binding's operations, comparing base names; the first match
            // wins, and null is returned when no operation of the binding has that base name.
            IJIterator iter = _binding.GetOperations().Iterator();
            while (iter.HasNext())
            {
                HTTPOperation httpOperation = (HTTPOperation) iter.Next();
                if (operation.GetBaseName().Equals(httpOperation.GetOperation().GetBaseName()))
                    return httpOperation;
            }
            return null;
        }


        /// Return true iff all the parts in the abstract message bound
        /// to location in the http location, i.e. to the HTTP request URL.

        private bool IsPartsInLocation(HTTPPhase requestPhase)
        {
            // True only when the input phase has exactly one content and it is a URL-encoded or
            // URL-replacement element; zero or several contents give false.
            IJCollection contents = requestPhase.GetContents();
            if (contents.Size() == 1)
            {
                HTTPPhaseContent content = (HTTPPhaseContent) contents.Iterator().Next();
                if (content is HTTPURLEncoded || content is HTTPURLReplacement)
                    return true;
            }
            return false;
        }


        /// Return true iff all the parts for this request phase
        /// are post'ed as form data, i.e. mime content with
        /// type is x-www-form-urlencoded.

        private bool IsPartsInFormPost(HTTPPhase requestPhase)
        {
            // True only for a single MimeContent whose type string equals MIME_TYPE_WWW_URLENCODED
            // exactly, so a differently cased type or one carrying parameters does not count.
            IJCollection contents = requestPhase.GetContents();
            if (contents.Size() == 1)
            {
                HTTPPhaseContent phaseContent = (HTTPPhaseContent) contents.Iterator().Next();
                if (phaseContent is MimeContent)
                {
                    MimeContent mimeContent = (MimeContent) phaseContent;
                    return MIME_TYPE_WWW_URLENCODED.Equals(mimeContent.getType());
                }
            }
            return false;
        }

        /// <summary>
        /// Joins each part as localName=value with '&amp;' between them, in list order; names are
        /// not encoded, values are encoded by GetSimpleValue. For parts
        /// &lt;a&gt;1&lt;/a&gt;&lt;b&gt;2&lt;/b&gt; the result is "a=1&amp;b=2"; an empty list
        /// gives "".
        /// </summary>
        private string CreateQueryString(IJList parts)
        {
            StringBuilder sb = new StringBuilder();
            for (IJIterator iter = parts.Iterator(); iter.HasNext();)
            {
                XmlElement part = (XmlElement) iter.Next();
                sb.Append(part.LocalName).Append('=').Append(GetSimpleValue(part));
                if (iter.HasNext())
                    sb.Append('&');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only leaf parts can be placed in a URL: any child element throws, otherwise the
        /// element's text is URL-encoded.
        /// </summary>
        private string GetSimpleValue(XmlElement part)
        {
            IJList elements = GetChildElements(part);
            if (elements.Size() > 0)
                throw new ConverterException("Expected simple type");
            return JURLEncoder.Encode(XMLUtils.GetNodeString(part));
        }

        private string GetRequestPath(Phase phase)
        {
            string address = GetHTTPAddress().GetLocation();
            if (!address.EndsWith("/"))
                address = address + "/";
            string location = GetHTTPOperation(phase.GetOperation()).GetLocation();
            if (location.StartsWith("/"))
                location = location.Substring(1);
            try
            {
                JUrl url = new JUrl(address + location);
                string urlpath = url.GetPath();
                string query = url.GetQuery();
                return query != null ? urlpath + "?" + query : urlpath;
            }
            catch (UriFormatException e)
            {
                // A malformed combined URL surfaces as a ConverterException rather than a
                // UriFormatException.
                throw new ConverterException(e);
            }
        }

        /// <summary>
        /// Fills the given message in place from the abstract document; the message must already be
        /// a RequestMessage for input phases.
        /// </summary>
        public override void ToConcrete(Phase phase, DocumentInstance abstractDocument, Message message)
        {
            try
            {
                HTTPOperation hattrs = GetHTTPOperation(phase.GetOperation());
                XmlElement abstractRoot = abstractDocument.GetDOM().DocumentElement;
                // This list is passed by reference to ReplaceUrlParts and FindMatchingPart, which
                // remove consumed elements, so the order of the calls below decides which parts
                // end up in the path, the query or the body.
                IJList abstractParts = GetChildElements(abstractRoot);
                HTTPPhase requestPhase = null;
                // Phases that are neither INPUT nor OUTPUT leave the message untouched.
                if (phase.getType() == Phase.Type.INPUT)
                {
                    requestPhase = hattrs.GetInputPhase();
                    string requestPath = GetRequestPath(phase);
                    string verb = hattrs.GetVerb();
                    if ("GET".Equals(verb))
                    {
                        // For GET, every part not used by a placeholder goes to the query string.
                        requestPath = ReplaceUrlParts(requestPath, abstractParts, true);
                        RequestMessage httpReqMessage = (RequestMessage) message;
                        httpReqMessage.SetWebMethod(WebMethod.GET);
                        httpReqMessage.SetRequestPath(requestPath);
                    }
                    else if ("POST".Equals(verb))
                    {
                        RequestMessage httpReqMessage = (RequestMessage) message;
                        httpReqMessage.SetWebMethod(WebMethod.POST);
                        // A location-bound POST is handled like GET: parts go in the URL and no
                        // body is set.
                        if (IsPartsInLocation(requestPhase))
                        {
                            requestPath = ReplaceUrlParts(requestPath, abstractParts, true);
                            httpReqMessage.SetRequestPath(requestPath);
                        }
                        else if (IsPartsInFormPost(requestPhase))
                        {
                            // For a form POST, placeholders are still filled from the parts, but
                            // the remaining parts form the body instead of the query.
                            requestPath = ReplaceUrlParts(requestPath, abstractParts, false);
                            httpReqMessage.SetRequestPath(requestPath);
                            // If every part was consumed by the path, no body or media type is
                            // set.
                            if (abstractParts.Size() > 0)
                            {
                                httpReqMessage.SetMediaType(new MimeType("application", "x-www-form-urlencoded"));
                                httpReqMessage.GetMessageContent().SetStringContent(CreateQueryString(abstractParts));
                            }
                        }
                        else
                        {
                            // Any other POST input is sent as a MIME body built from the phase
                            // contents and the parts left after placeholder substitution.
                            requestPath = ReplaceUrlParts(requestPath, abstractParts, false);
                            httpReqMessage.SetRequestPath(requestPath);
                            ConstructMimeParts(phase, requestPhase.GetContents(), abstractParts, httpReqMessage);
                        }
                    }
                    else
                        throw new ConverterException("HTTP verb not supported: " + verb);
                }
                else if (phase.getType() == Phase.Type.OUTPUT)
                {
                    requestPhase = hattrs.GetOutputPhase();
                    // Responses have no URL to carry parts, so output phases only ever produce a
                    // MIME body.
                    ConstructMimeParts(phase, requestPhase.GetContents(), abstractParts, message);
                }
            }
            catch (MimeTypeFormatException e)
            {
                // Both MIME and message conversion failures are rethrown wrapped, so callers only
                // need to handle ConverterException.
                throw new ConverterException(e);
            }
            catch (MessageConversionException e)
            {
                throw new ConverterException(e);
            }
        }

        /// <summary>
        /// Builds a fresh abstract document from a concrete HttpMessage, mirroring the choices
        /// ToConcrete makes for the same phase and verb.
        /// </summary>
        public override DocumentInstance ToAbstract(Phase phase, Message concreteMessage)
        {
            if (!(concreteMessage is HttpMessage))
                throw new ConverterException("Expected HttPMessage, but got: " + concreteMessage);
            try
            {
                HTTPOperation hattrs = GetHTTPOperation(phase.GetOperation());
                // The wrapper's root element receives every extracted part, either through
                // AddPartsFromRequestPath or through appendChild below.
                DocumentInstance abstractDocument = BuildMessageWrapper(phase);
                XmlElement abstractRoot = abstractDocument.GetDOM().DocumentElement;
                if (phase.getType() == Phase.Type.INPUT)
                {
                    if (!(concreteMessage is HttpRequestMessage))
                        throw new ConverterException("Expected HttpRequestMessage, but got: " + concreteMessage);
                    HttpRequestMessage concreteRequestMessage = (HttpRequestMessage) concreteMessage;
                    HTTPPhase requestPhase = hattrs.GetInputPhase();
                    string fullPath = concreteRequestMessage.GetRequestPath();
                    string path = fullPath;
                    string queryString = "";
                    // Splits at the first '?': "/svc/op/42?x=1" gives the path "/svc/op/42" and
                    // the query "x=1"; without '?' the query stays "".
                    int idx = fullPath.IndexOf('?');
                    if (idx != -1)
                    {
                        path = fullPath.Substring(0, idx);
                        queryString = fullPath.Substring(idx + 1);
                    }
                    // Placeholder values are taken from the path only, matched against the same
                    // pattern ToConcrete substitutes into; they are collected here for every verb
                    // but used only by the URL and form branches.
                    IJMap undershotUrlParts = ExtractUrlParts(GetRequestPath(phase), path);
                    string verb = hattrs.GetVerb();
                    if ("GET".Equals(verb))
                    {
                        IJMap overshotUrlParts = ExtractQueryString(queryString);
                        AddPartsFromRequestPath(phase, abstractRoot, undershotUrlParts, overshotUrlParts);
                    }
                    else if ("POST".Equals(verb))
                    {
                        if (IsPartsInLocation(requestPhase))
                        {
                            IJMap overshotUrlParts = ExtractQueryString(queryString);
                            AddPartsFromRequestPath(phase, abstractRoot, undershotUrlParts, overshotUrlParts);
                        }
                        else if (IsPartsInFormPost(requestPhase))
                        {
                            // The form branch checks the incoming media type before parsing the
                            // body, and throws if it is not application/x-www-form-urlencoded.
                            if (!concreteRequestMessage.GetMediaType().IsType("application", "x-www-form-urlencoded"))
                                throw new ConverterException(
                                    "FORM Post content type must be application/x-www-form-urlencoded");
                            string content = concreteRequestMessage.GetMessageContent().GetStringContent();
                            // The form body is parsed with the same parser as a URL query string,
                            // since both use the name=value&name=value format.
                            IJMap overshotUrlParts = ExtractQueryString(content);
                            AddPartsFromRequestPath(phase, abstractRoot, undershotUrlParts, overshotUrlParts);
                        }
                        else
                        {
                            // The converter is chosen by the message's own media type, and every
                            // element it returns is appended to the wrapper root.
                            for (IJIterator iter = ExtractMimeParts(abstractDocument.GetDOM(), concreteMessage).Iterator();
                                 iter.HasNext();)
                                abstractRoot.appendChild((XmlElement) iter.Next());
                        }
                    }
                    else
                        throw new ConverterException("HTTP verb not supported: " + verb);
                }
                else if (phase.getType() == Phase.Type.OUTPUT)
                {
                    for (IJIterator iter = ExtractMimeParts(abstractDocument.GetDOM(), concreteMessage).Iterator();
                         iter.HasNext();)
                        abstractRoot.appendChild((XmlElement) iter.Next());
                }
                // For a phase type that is neither INPUT nor OUTPUT, the empty wrapper is
                // returned.
                return abstractDocument;
            }
            catch (MessageConversionException e)
            {
                throw new ConverterException(e);
            }
        }

        /// <param name="phase"></param>
        /// <param name="phaseItems"></param>
        /// <param name="abstractParts"></param>
        /// <param name="message"></param>
        private void ConstructMimeParts(Phase phase, IJCollection phaseItems, IJList abstractParts, Message message)
        {
            // Stops after the first phase content that converts successfully. Contents whose part
            // is not among the abstract parts are skipped, so the message may be left without a
            // body.
            bool converted = false;
            IJIterator iter = phaseItems.Iterator();
            while (iter.HasNext() && !converted)
            {
                HTTPPhaseContent phaseItem = (HTTPPhaseContent) iter.Next();
                // A multipart/related content throws only if it is reached before a successful
                // conversion.
                if (phaseItem is MimeMultiRelated)
                    throw new ConverterException("multipart mime not supported in HTTP converter");
                else if (phaseItem is MimeXML)
                {
                    MimeXML mimeXML = (MimeXML) phaseItem;
                    // The abstract part is copied into a new document as its root element and sent
                    // as text/xml.
                    XmlElement abstractPart = FindMatchingPart(mimeXML.GetPart(), abstractParts);
                    if (abstractPart != null)
                    {
                        MessageContent messageContent = message.GetMessageContent();
                        XmlDocument document = DocumentInstanceFactory.NewDocument();
                        XmlElement newElement = (XmlElement) XMLUtils.ImportNode(abstractPart, document);
                        // A document can hold only one root element, so any root the factory
                        // created is removed before the copy is appended.
                        if (document.DocumentElement != null)
                            document.removeChild(document.DocumentElement);
                        document.appendChild(newElement);
                        DocumentInstance createdDocument = DocumentInstanceFactory.Create(document, false);
                        message.SetMediaType(new MimeType("text/xml"));
                        messageContent.SetDocumentContent(createdDocument);
                        converted = true;
                    }
                }
                else if (phaseItem is MimeContent)
                {
                    MimeContent mimeContent = (MimeContent) phaseItem;
                    Part messagePart = null;
                    string partName = mimeContent.GetPart();
                    // An empty or missing part name is accepted only when the message has exactly
                    // one part; otherwise no part is chosen and the exception below is thrown.
                    if (partName == null || partName.Length == 0)
                    {
                        IJCollection parts = phase.GetMessage().GetParts();
                        if (parts.Size() == 1)
                            messagePart = (Part) parts.Iterator().Next();
                    }
                    else
                        messagePart = phase.GetMessage().GetPart(partName);
                    if (messagePart == null)
                        throw new ConverterException("No matching part found for mime:content: partName=" + partName);
                    XmlElement abstractPart = FindMatchingPart(messagePart, abstractParts);
                    if (abstractPart != null)
                    {
                        // The converter is picked by the type declared in the WSDL content, not by
                        // any type already set on the message.
                        MimeTypeConverter mimeTypeConverter = FindMatchingMimeTypeConverter(new MimeType(mimeContent.getType()));
                        if (mimeTypeConverter == null)
                            throw new ConverterException("No mime type converter to convert to mime type: " + mimeContent.getType());
                        mimeTypeConverter.ToMimeType(abstractPart, message);
                        converted = true;
                    }
                }
            }
        }


        /// <summary>
        /// Matches an abstract part element to a WSDL part by comparing the element's local name
        /// with the part's message part name. The match is removed from the list so it cannot be
        /// used twice, and null means no element has that name.
        /// </summary>
        private XmlElement FindMatchingPart(Part part, IJList abstractParts)
        {
            for (IJIterator iter = abstractParts.Iterator(); iter.HasNext();)
            {
                XmlElement abstractPart = (XmlElement) iter.Next();
                string partName = abstractPart.LocalName;
                string messagePartName = GetMessagePartName(part);
                if (partName.Equals(messagePartName))
                {
                    iter.Remove();
                    return abstractPart;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a one-element list holding whatever the first converter that accepts the
        /// message's media type produces; if no converter accepts it, an exception is thrown.
        /// </summary>
        private IJCollection ExtractMimeParts(XmlDocument document, Message concreteMessage)
        {
            MimeTypeConverter mimeTypeConverter = FindMatchingMimeTypeConverter(concreteMessage.GetMediaType());
            if (mimeTypeConverter == null)
                throw new ConverterException("No mime type converter to convert from mime type: " +
                                             concreteMessage.GetMediaType());
            IJList retVal = new JLinkedList();
            retVal.Add(mimeTypeConverter.FromMimeType(document, concreteMessage));
            return retVal;
        }

        /// <summary>
        /// The first converter that accepts the type wins, so the XML converter registered in the
        /// constructor takes precedence over any later one that also accepts XML.
        /// </summary>
        private MimeTypeConverter FindMatchingMimeTypeConverter(MimeType mimeType)
        {
            for (IJIterator i = GetMimeTypeConverters().Iterator(); i.HasNext();)
            {
                MimeTypeConverter converter = (MimeTypeConverter) i.Next();
                if (converter.Accepts(mimeType))
                    return converter;
            }
            return null;
        }


        public virtual void AddMimeTypeConverter(MimeTypeConverter converter)
        {
            // Appending keeps registration order, which is the order FindMatchingMimeTypeConverter
            // tries converters in.
            _mimeTypeConverters.AddLast(converter);
        }


        public virtual void RemoveMimeTypeConverters(MimeTypeConverter converter)
        {
            // Removes the given converter instance from the lookup list.
            _mimeTypeConverters.Remove(converter);
        }


        public virtual IJCollection GetMimeTypeConverters()
        {
            // Returns the live list, so changes made through it affect later lookups.
            return _mimeTypeConverters;
        }


        /// <summary>
        /// Replaces http url parts with body parts.
        /// </summary>
        /// <param name="location">Contains the location to substitute on.</param>
        /// <param name="parts"></param>
        /// <returns></returns>
        private string ReplaceUrlParts(string location, IJList parts, bool addUncitedAsQuery)
        {
            // For each part, the first "(name)" occurrence is replaced with the part's encoded
            // value and the part is removed from the list. With location "/op/(id)", parts
            // <id>42</id><q>x</q> and addUncitedAsQuery true, the result is "/op/42?q=x".
            for (IJIterator iter = parts.Iterator(); iter.HasNext();)
            {
                XmlElement part = (XmlElement) iter.Next();
                string partName = part.LocalName;
                string partPattern = "(" + partName + ")";
                int idx = location.IndexOf(partPattern);
                if (idx >= 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(location.Substring(0, idx));
                    sb.Append(GetSimpleValue(part));
                    sb.Append(location.Substring(idx + partPattern.Length));
                    location = sb.ToString();
                    iter.Remove();
                }
            }
            if (addUncitedAsQuery)
            {
                string queryString = CreateQueryString(parts);
                // If the location already has a query, the leftover parts are joined to it with
                // '&' instead of a second '?'.
                if (location.IndexOf('?') < 0)
                    location = location + "?" + queryString;
                else
                    location = location + "&" + queryString;
            }
            return location;
        }

        /// <summary>
        /// Walks the pattern and the location in step, and literal characters must match. A
        /// "(name)" placeholder takes location text up to the next literal token, meaning the
        /// pattern text between ')' and the next '(' or the pattern's end, or takes the rest of the
        /// location if the placeholder ends the pattern.
        /// </summary>
        private IJMap ExtractUrlParts(string pattern, string location)
        {
            IJMap map = new JHashMap();
            char patternChar, locationChar;
            int patternIndex = 0, locationIndex = 0;
            do
            {
                patternChar = pattern[patternIndex];
                locationChar = location[locationIndex];
                // Example: pattern "/op/(a)-(b)" against "/op/1-2". At "(a)" the end token is "-",
                // found at location index 5, so a="1". The literal "-" then matches, and "(b)"
                // ends the pattern, so b="2".
                if (patternChar == '(')
                {
                    int closeParenPatternIndex = pattern.IndexOf(')', patternIndex);
                    // Scanning stops at an unbalanced '(', an end token that is not found, or a
                    // literal mismatch; placeholders matched before that are still returned.
                    if (closeParenPatternIndex < 0) // unbalanced parentheses
                        break;
                    // The substring call takes an end index, so this yields the text between the
                    // parentheses.
                    string partName = StringSupport.Substring(pattern, patternIndex + 1, closeParenPatternIndex);
                    string partValue = null;
                    if (closeParenPatternIndex == pattern.Length - 1)
                        partValue = location.Substring(locationIndex);
                    else
                    {
                        int openParenPatternIndex = pattern.IndexOf('(', closeParenPatternIndex);
                        string endTokenPattern = null;
                        if (openParenPatternIndex < 0)
                            endTokenPattern = pattern.Substring(closeParenPatternIndex + 1);
                        else
                        {
                            endTokenPattern = StringSupport.Substring(pattern, closeParenPatternIndex + 1, openParenPatternIndex);
                        }
                        int endTokenLocationIndex = location.IndexOf(endTokenPattern, locationIndex);
                        if (endTokenLocationIndex < 0)
                            break;
                        partValue = StringSupport.Substring(location, locationIndex, endTokenLocationIndex);
                    }

                    // Values are URL-decoded, undoing the encoding that GetSimpleValue applied in
                    // ToConcrete.
                    map.Put(partName, JURLDecoder.Decode(partValue));
                    patternIndex += partName.Length + 2; // "(".length() + ")".length()
                    locationIndex += partValue.Length;
                }
                else if (patternChar != locationChar)
                    break;
                else // patternChar == locationChar
                {
                    ++patternIndex;
                    ++locationIndex;
                }
            }
            while (patternIndex < pattern.Length && locationIndex < location.Length);
            return map;
        }

        /// <summary>
        /// Splits on '&amp;' and maps each name to a list of its values in order, so repeated names
        /// keep every value: "a=1&amp;a=2&amp;b" gives a:["1","2"] and b:[""]. A null or empty
        /// string gives an empty map.
        /// </summary>
        private IJMap ExtractQueryString(string queryString)
        {
            IJMap queryMap = new JHashMap();
            if ((queryString != null) && (queryString.Length > 0))
            {
                JStringTokenizer st = new JStringTokenizer(queryString, "&");
                while (st.HasMoreTokens())
                {
                    string attrAssignment = st.NextToken();
                    string attrName = null;
                    string attrValue = null;
                    int idx = attrAssignment.IndexOf('=');
                    // Requires a non-empty name before "=". A token without "=", or one starting
                    // with "=", is stored whole as the name with an empty value. Values are
                    // URL-decoded, as ToConcrete encodes them.
                    if (idx > 0)
                    {
                        attrName = attrAssignment.Substring(0, idx);
                        attrValue = JURLDecoder.Decode(attrAssignment.Substring(idx + 1));
                    }
                    else
                    {
                        attrName = attrAssignment;
                        attrValue = "";
                    }
                    // Names are stored as they appear, without decoding; only values are decoded.
                    IJList items = (IJList) queryMap.Get(attrName);
                    if (items == null)
                    {
                        items = new JArrayList();
                        queryMap.Put(attrName, items);
                    }
                    items.Add(attrValue);
                }
            }
            return queryMap;
        }

        /// <summary>
        /// Adds parts in the WSDL message's part order. A path placeholder value takes precedence
        /// over query values of the same name, and parts found in neither map are left out of the
        /// abstract document.
        /// </summary>
        private void AddPartsFromRequestPath(Phase phase, XmlElement absPartRoot, IJMap urlParts, IJMap urlQueryParts)
        {
            for (IJIterator iter = phase.GetMessage().GetParts().Iterator(); iter.HasNext();)
            {
                Part part = (Part) iter.Next();
                string partName = GetMessagePartName(part);
                if (urlParts.ContainsKey(partName))
                {
                    AddMessagePart(absPartRoot, partName, (string) urlParts.Get(partName));
                }
                else if (urlQueryParts.ContainsKey(partName))
                {
                    // A name repeated in the query produces one part element per value, in query
                    // order.
                    IJList values = (IJList) urlQueryParts.Get(partName);
                    for (IJIterator valueIter = values.Iterator(); valueIter.HasNext();)
                        AddMessagePart(absPartRoot, partName, (string) valueIter.Next());
                }
            }
        }


        /// <summary>
        /// Exposes the binding extension type that this converter handles, and creates a converter
        /// for a port whose binding uses it.
        /// </summary>
        public class Factory : ConverterFactory
        {
            public Factory()
            {
            }


            public virtual Type GetBindingExtensionClass()
            {
                return typeof (HTTPBinding);
            }


            public virtual Converter Create(WSDLReader reader, Port port)
            {
                return new HTTPConverter(reader, port);
            }
        }


        /// <summary>
        /// Contract for mapping a single abstract part to and from a message body of one media
        /// type; Accepts decides which converter the lookups choose.
        /// </summary>
        public interface MimeTypeConverter
        {
            bool Accepts(MimeType mimeType);

            void ToMimeType(XmlElement abstractPart, Message message);

            XmlElement FromMimeType(XmlDocument document, Message message);
        }


        /// <summary>
        /// Handles media types that MimeHelper classifies as XML, moving a single element between
        /// the abstract document and the message's document content.
        /// </summary>
        public class XMLMimeTypeConverter : MimeTypeConverter
        {
            public virtual bool Accepts(MimeType mimeType)
            {
                return MimeHelper.IsXML(mimeType);
            }


            public virtual void ToMimeType(XmlElement abstractPart, Message message)
            {
                // The abstract part is copied into a new document as its root element, in the same
                // way as the MimeXML branch of ConstructMimeParts.
                XmlDocument document = DocumentInstanceFactory.NewDocument();
                XmlElement element = (XmlElement) XMLUtils.ImportNode(abstractPart, document);
                if (document.DocumentElement != null)
                    document.removeChild(document.DocumentElement);
                document.appendChild(element);
                DocumentInstance clientMessage = DocumentInstanceFactory.Create(document, false);
                message.SetMediaType(new MimeType("text", "xml"));
                message.GetMessageContent().SetDocumentContent(clientMessage);
            }


            /// <summary>
            /// The imported element is not appended to the target document here; ToAbstract appends
            /// it to the wrapper root.
            /// </summary>
            public virtual XmlElement FromMimeType(XmlDocument document, Message message)
            {
                DocumentInstance documentInstance = message.GetMessageContent().GetDocumentContent();
                return (XmlElement) XMLUtils.ImportNode(documentInstance.GetDOM().DocumentElement, document);
            }
        }

        /// <summary>
        /// Compared by exact string equality in IsPartsInFormPost.
        /// </summary>
        public const string MIME_TYPE_WWW_URLENCODED = "application/x-www-form-urlencoded";
        private HTTPBinding _binding;
        /// <summary>
        /// Ordered converter list owned by this instance; lookup order follows insertion order.
        /// </summary>
        private JLinkedList _mimeTypeConverters;

        /// <summary>
        /// Called at the start of the constructor, before any field is used.
        /// </summary>
        private void _AP_Init()
        {
            _binding = null;
            _mimeTypeConverters = new JLinkedList();
        }
    }
}
