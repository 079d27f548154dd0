/*
 * Handles monitoring service requests. Notify takes the message body and picks the first
 * recognized request child in the amf namespace. It then builds a nested MessagingHelper whose
 * GenerateResponse writes a SOAP reply through the shared M_creator. The list helpers read
 * instruments and instrument types from the monitoring facility's document instance manager and
 * write them sorted. ShowInstruments resolves requested names to instrument elements and writes
 * their current values, SetInstruments validates every requested value before writing any of them
 * into instruments, and FetchFromSnapshotBuffer copies a configured snapshot buffer's output into
 * the reply. Validation failures call SoapFault and return before SoapHeader is written, and any
 * other exception leaving a helper is turned into a fault by Notify, which then sends the helper's
 * response.
 */
using System;
using System.Xml;

namespace BrileRix.Monitoring {
  using BrileRix.AgentNS;
  using BrileRix.Framework;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Text;
  using BrileRix.Framework.Util;
  using BrileRix.Instruments;
  using BrileRix.Logging;
  using BrileRix.Util;
  using BrileRix.Util.Text;
  using BrileRix.Xmlaccess.Intrinsics;
  using BrileRix.Xmlaccess.Soap;
  using BrileRix.Xmlaccess.Xml;

  // Service request handler for monitoring/instrument
  internal class MonitoringRequestAction : BrileRix.AgentNS.Action {
    /// <summary>
    /// Passes a fixed descriptive name to the base Action. The action holds no per-request state of
    /// its own, because Notify builds a fresh helper for each request.
    /// </summary>
    internal MonitoringRequestAction()
        : base("com.brilerix.monitoring Monitoring Request Message Handler") {
    }

    /// <summary>
    /// Chosen by Notify when the body holds none of the five recognized request elements. It writes
    /// only a client fault and no response element.
    /// </summary>
    internal class InvalidRequest : MessagingHelper {
      public override void GenerateResponse() {
        string faultCode;

        faultCode = "Client.invalidRequestFault";

        this.SoapFault(faultCode, "Unrecognized monitoring request", null);
      }
    }

    /// <summary>
    /// Answers listInstruments. The request element's optional kind attribute filters the list by
    /// instrument keyword.
    /// </summary>
    internal class ListInstruments : MessagingHelper {
      private Context Ctx;
      private XmlElement Req;

      internal ListInstruments(Context context, XmlElement request) {
        this.Ctx = context;
        this.Req = request;
      }

      /// <summary>
      /// Generate the xml for the list of instruments
      /// </summary>
      public override void GenerateResponse() {
        bool finest = M_logger.IsLoggable(Level.FINEST);
        string kind = Req.GetAttribute("kind");
        // GetAttribute returns an empty string when kind is absent, and that is mapped to null,
        // meaning no filter. Any value other than user or facility faults before the SOAP header
        // is written.
        if (kind.Equals("")) {
          kind = null;
        } else {
          if (!kind.Equals("user") && !kind.Equals("facility")) {
            this.SoapFault("Client.listInstrumentsFault", "Error in request", new SystemException(
                Support.ToString(kind) + " is not a valid kind of instrument"));
            return;
          }
        }
        // The header and root element are written only after kind has been checked, so a rejected
        // kind gets a fault without any response element.
        SoapHeader();
        M_creator.BeginElement("ap" + ":listInstrumentsResponse");
        // Declaring the ap prefix on the root lets every ap-prefixed child element and every
        // amf-namespace name written by WriteQNameAttr use that prefix without declaring it again.
        M_creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
        DocumentInstanceManager docMgr;
        docMgr = GetDocManager(this.Ctx);
        // The scalar member's instruments are listed with their index values. Indexed members are
        // listed once each, by master instrument, with index names only; both are filtered by kind.
        AppendInstruments(docMgr.GetScalarMember(), kind);
        IJList /* IJDocumentInstanceMember */arrayList;
        IJIterator /* IJDocumentInstanceMember */arrayList2;
        arrayList = docMgr.GetAllIndexedMembers();
        arrayList2 = arrayList.Iterator();
        while (arrayList2.HasNext()) {
          DocumentInstanceMember curMember;
          curMember = (DocumentInstanceMember)arrayList2.Next();
          // An indexed member is skipped when its master instrument lacks the keyword. For
          // example, kind=user keeps only members whose master has the user keyword.
          if (kind != null && (!curMember.GetMasterInstrument().HasKeyword(kind))) {
            continue;
          }
          AppendInstrumentDesc(curMember.GetMasterInstrument(), curMember.GetQName(), false);
        }
        M_creator.EndElement();
        SoapTrailer();
      }

      /// <summary>
      /// Writes one instrument element per entry of the member's instrument map, in
      /// InstElmComparator order and with index values. Entries whose instrument lacks the kind
      /// keyword are skipped, and a null map writes nothing. When FINEST logging is on, the map
      /// size and each instrument's name and qualified name are logged first, in the map's own
      /// iteration order.
      /// </summary>
      private void AppendInstruments(DocumentInstanceMember curMember, string kind) {
        bool finest = M_logger.IsLoggable(Level.FINEST);
        IJMap insts;
        insts = curMember.GetInstsMap();
        if (finest && insts != null) {
          M_logger.Log(Level.FINEST, Errors.GetText("list-inst-total-size", new object[] { new JInteger(insts.Size()) }));
          IJIterator /* IJInstrumentElement */instIterator;
          instIterator = insts.Values().Iterator();
          while (instIterator.HasNext()) {
            InstrumentElement curElement;
            curElement = (InstrumentElement)instIterator.Next();
            M_logger.Log(Level.FINEST, Errors.GetText("inst-name-qname", new object[] { curElement.GetInstrument().GetName(),
                curElement.GetQName() }));
          }
        }

        if (insts != null) {
          IJIterator /* IJInstrumentElement */iterator;
          // Sort copies the values into a tree set, so the output order comes from the comparator
          // rather than from the map's iteration order.
          iterator = Sort(insts.Values(), new InstrumentElement.InstElmComparator());
          while (iterator.HasNext()) {
            InstrumentElement currentElement;
            Instrument curInst;
            currentElement = (InstrumentElement)iterator.Next();
            curInst = currentElement.GetInstrument();
            if (kind != null && (!curInst.HasKeyword(kind))) {
              continue;
            }
            AppendInstrumentDesc(curInst, currentElement.GetQName(), true);
          }
        }
      }

      /// <summary>
      /// Writes name (qualified through WriteQNameAttr), type and keywords as attributes, then the
      /// index children, then a description child. The attributes are added right after
      /// BeginElement, while the instrument element is still the open one and before any child
      /// element starts.
      /// </summary>
      private void AppendInstrumentDesc(Instrument inst, QName qname, bool printIndexValue) {
        int mark;
        mark = M_creator.BeginElement("ap" + ":instrument");

        WriteQNameAttr(M_creator, "name", qname);
        M_creator.AddAttr("type", inst.GetInstrumentType().GetName());
        M_creator.AddAttr("keywords", inst.GetKeywords());

        AppendInstrumentIndices(inst, printIndexValue);

        // The description element is not closed on its own. EndElement(mark) closes back to the
        // instrument element's mark, which ends description and instrument together.
        M_creator.BeginElement("ap" + ":description");
        M_creator.WriteText(inst.GetDescription());

        M_creator.EndElement(mark);
      }

      /// <summary>
      /// Only indexed instruments get index children, one per name in GetIndexNames order. With
      /// printValue false, used for master instruments, only names are written; for example, an
      /// index named disk gives an index element with name="disk" and no value attribute.
      /// </summary>
      private void AppendInstrumentIndices(Instrument inst, bool printValue) {
        if (inst.IsAnIndexedInstrument()) {
          InstrumentIndices indices;
          String[] indexNames;
          indices = inst.GetIndices();
          indexNames = indices.GetIndexNames();
          for (int j = 0; j < indexNames.Length; j++) {
            int mark;
            mark = M_creator.BeginElement("ap" + ":index");
            M_creator.AddAttr("name", indexNames[j]);
            if (printValue) {
              M_creator.AddAttr("value", indices.GetIndexValue(indexNames[j]));
            }
            M_creator.EndElement(mark);
          }
        }
      }
    }

    /// <summary>
    /// Answers listInstrumentTypes by writing the types from InstrumentTypeManager in
    /// NamedEntityComparator order. Each type carries its values, methods, states and alarm states.
    /// </summary>
    internal class ListInstrumentTypes : MessagingHelper {
      private Context Ctx;

      internal ListInstrumentTypes(Context context) {
        this.Ctx = context;
      }

      public override void GenerateResponse() {
        // Prime is called on every request before GetAllTypes is read.
        InstrumentTypeManager.Prime();
        SoapHeader();
        M_creator.BeginElement("ap" + ":listInstrumentTypesResponse");
        M_creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
        IJMap types;
        types = InstrumentTypeManager.GetAllTypes();
        // A null type map still yields an empty response element rather than a fault.
        if (types != null) {
          IJIterator typeIter;
          typeIter = Sort(types.Values(), new NamedEntityComparator());
          while (typeIter.HasNext()) {
            InstrumentType currentType;
            currentType = (InstrumentType)typeIter.Next();
            AppendInstrumentType(currentType);
          }
        }
        M_creator.EndElement();
        SoapTrailer();
      }

      /// <summary>
      /// The primary attribute belongs to the values element, so it is added right after that
      /// element begins and before AppendInstrumentValueDescs writes any value child. The
      /// alarmStates element is left open and is closed together with instrumentType by
      /// EndElement(mark).
      /// </summary>
      private void AppendInstrumentType(InstrumentType type) {
        int mark;
        mark = M_creator.BeginElement("ap" + ":instrumentType");
        M_creator.AddAttr("type", type.GetName());
        M_creator.BeginElement("ap" + ":values");
        InstrumentValue primaryValue;
        primaryValue = type.GetPrimaryValue();
        if (primaryValue != null) {
          M_creator.AddAttr("primary", primaryValue.GetName());
        }
        AppendInstrumentValueDescs(type.GetValues());
        M_creator.EndElement();
        M_creator.BeginElement("ap" + ":methods");
        AppendInstrumentMethodDescs(type.GetMethods());
        M_creator.EndElement();
        M_creator.BeginElement("ap" + ":states");
        AppendInstrumentStateDescs(type.GetStates());
        M_creator.EndElement();
        M_creator.BeginElement("ap" + ":alarmStates");
        AppendInstrumentAlarmStateDescs(type.GetAlarmStates());
        M_creator.EndElement(mark);
      }

      /// <summary>
      /// Each value element carries its name, the XPath type name looked up from its type code, and
      /// isLive rendered through JBoolean. The values are sorted with NamedEntityComparator.
      /// </summary>
      private void AppendInstrumentValueDescs(IJMap values) {
        IJIterator /* IJInstrumentValue */it;
        it = Sort(values.Values(), new NamedEntityComparator());
        while (it.HasNext()) {
          InstrumentValue val;
          val = (InstrumentValue)it.Next();
          M_creator.BeginElement("ap" + ":value");
          M_creator.AddAttr("name", val.GetName());
          M_creator.AddAttr("type", XPathObjectFactory.GetTypeName(val.getType()));
          M_creator.AddAttr("isLive", new JBoolean(val.IsLive()).ToString());
          M_creator.EndElement();
        }
      }

      /// <summary>
      /// numberOfArgs comes from GetNumArgs, while the arg children come from GetArgTypes, one per
      /// array entry. Each arg type goes through the same XPath type-name lookup that values use.
      /// </summary>
      private void AppendInstrumentMethodDescs(IJMap methods) {
        IJIterator /* IJInstrumentMethod */it;
        it = Sort(methods.Values(), new NamedEntityComparator());
        while (it.HasNext()) {
          InstrumentMethod method;
          int[] argTypes;
          method = (InstrumentMethod)it.Next();
          M_creator.BeginElement("ap" + ":method");
          M_creator.AddAttr("name", method.GetName());
          M_creator.AddAttr("numberOfArgs", JInteger.ToString(method.GetNumArgs()));
          argTypes = method.GetArgTypes();
          for (int j = 0; j < argTypes.Length; j++) {
            M_creator.BeginElement("ap" + ":arg");
            M_creator.AddAttr("type", XPathObjectFactory.GetTypeName(argTypes[j]));
            M_creator.EndElement();
          }
          M_creator.EndElement();
        }
      }

      /// <summary>
      /// States are plain strings sorted by the comparer-less Sort, which uses natural ordering.
      /// Alarm states are written the same way below under a different element name.
      /// </summary>
      private void AppendInstrumentStateDescs(IJSet states) {
        IJIterator it;
        it = Sort(states);
        while (it.HasNext()) {
          string curState;
          curState = (string)it.Next();
          M_creator.BeginElement("ap" + ":state");
          M_creator.AddAttr("name", curState);
          M_creator.EndElement();
        }
      }

      private void AppendInstrumentAlarmStateDescs(IJSet states) {
        IJIterator it;
        it = Sort(states);
        while (it.HasNext()) {
          string curState;
          curState = (string)it.Next();
          M_creator.BeginElement("ap" + ":alarmState");
          M_creator.AddAttr("name", curState);
          M_creator.EndElement();
        }
      }
    }

    /// <summary>
    /// Answers showInstruments. Each direct child of the request whose local name is instrument
    /// names one instrument whose values are written; other children and text nodes are passed
    /// over.
    /// </summary>
    internal class ShowInstruments : MessagingHelper {
      private Context Ctx;

      private XmlNode Request;

      internal ShowInstruments(XmlNode req, Context context) {
        this.Request = req;
        this.Ctx = context;
      }

      public override void GenerateResponse() {
        XmlElement request;
        request = (XmlElement)Request;

        SoapHeader();

        M_creator.BeginElement("ap" + ":showInstrumentsResponse");
        M_creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");

        IJMap all;
        // When the document manager returns no instrument map, no request children are read and
        // the response element stays empty.
        all = GetAllInstruments(this.Ctx);

        if (all != null) {
          XmlNode node;
          node = Request.FirstChild;
          while (node != null) {
            if (node is XmlElement) {
              XmlElement e;
              e = (XmlElement)node;

              if ("instrument".Equals(node.LocalName)) {
                IJMap indexValues;
                indexValues = null;

                XmlNodeList indexNodes;
                // Index elements are gathered from all descendants of this instrument element in
                // the amf namespace and keyed by their name attribute, with their value attribute
                // as the value.
                indexNodes = e.GetElementsByTagName("index",
                    "http://namespace.brilerix.com/amf");
                // indexValues stays null when no index element is given, and AppendInstrumentValue
                // then writes every candidate instance.
                if (indexNodes.Count > 0) {
                  indexValues = new JHashMap();

                  for (int j = 0; j < indexNodes.Count; j++) {
                    XmlElement index;
                    index = (XmlElement)indexNodes.Item(j);
                    indexValues.Put(index.GetAttribute("name"), index.GetAttribute("value"));
                  }
                }

                AppendInstrumentValue(e, e.GetAttribute("name"), indexValues, all);
              }
            }

            node = node.NextSibling;
          }
        }

        M_creator.EndElement();
        SoapTrailer();
      }

      /// <summary>
      /// An instrument element with no name attribute writes nothing at all. Otherwise exactly one
      /// instrumentValue element is written, holding either the matching instrument elements or an
      /// instrument marked nonexistent.
      /// </summary>
      private void AppendInstrumentValue(XmlElement elm, string name, IJMap indexValues,
          IJMap allInstruments) {
        if (name.Equals("")) {
          return;
        }

        QName qname;
        qname = null;
        try {
          // An undeclared ap prefix falls back to the amf namespace. Any other undeclared prefix
          // keeps the whole string as a local name with no namespace. For example, ap:cpu becomes
          // cpu in the amf namespace, while x:cpu becomes the local name x:cpu.
          qname = new QName(name, elm);
        } catch (QName.UnknownNamespaceException e) {
          if ("ap".Equals(e.GetPrefix())) {
            string localName;
            localName = name.Substring(name.IndexOf(":") + 1);

            qname = new QName("http://namespace.brilerix.com/amf", localName);
          } else {
            qname = new QName(null, name);
          }
        }

        int mark;
        mark = M_creator.BeginElement("ap" + ":instrumentValue");
        WriteQNameAttr(M_creator, "name", qname);

        InstrumentElement instrumentElement;
        instrumentElement = null;

        // A direct hit in the map of all instruments gives one candidate. Otherwise the name is
        // looked up as a document member, and all of that member's instances become candidates.
        instrumentElement = (InstrumentElement)allInstruments.Get(qname);
        IJList insts;
        insts = new JArrayList();

        if (instrumentElement != null) {
          insts.Add(instrumentElement);
        } else {
          IJMap map = GetAllInstrumentInstances(this.Ctx, qname);
          if (map != null && (!map.IsEmpty())) {
            insts.AddAll(map.Values());
          }
        }

        if (insts.IsEmpty()) {
          M_creator.BeginElement("ap" + ":instrument");
          M_creator.AddAttr("state", "nonexistent");
        } else {
          InstrumentElement firstInstrumentElement;
          firstInstrumentElement = (InstrumentElement)insts.Get(0);
          Instrument firstInstrument;
          firstInstrument = firstInstrumentElement.GetInstrument();

          string indexValue;
          indexValue = null;

          // A combined index string is built only when indices were requested and the first
          // candidate is indexed. The first instrument's indices are copied, the requested values
          // are laid over them, and GetCombinedIndexValues gives the string that each candidate is
          // compared with.
          if (indexValues != null && (!indexValues.IsEmpty()) && firstInstrument.IsAnIndexedInstrument()) {
            InstrumentIndices indices;
            indices = new InstrumentIndices(firstInstrument.GetIndices());
            IJIterator indexNameIter;
            indexNameIter = indexValues.KeySet().Iterator();
            while (indexNameIter.HasNext()) {
              String curIndexName;
              curIndexName = (String)indexNameIter.Next();
              indices.SetIndexValue(curIndexName, (String)indexValues.Get(curIndexName));
            }
            indexValue = indices.GetCombinedIndexValues();
          }

          bool foundOne;
          foundOne = false;

          IJIterator it;
          it = Sort(insts, new InstrumentElement.InstElmComparator());
          while (it.HasNext()) {
            InstrumentElement curInstElement;
            Instrument inst;

            curInstElement = (InstrumentElement)it.Next();
            inst = curInstElement.GetInstrument();

            // With a combined index, the first indexed candidate in comparator order whose
            // combined values match is written, and the loop stops there. Without a combined
            // index, every candidate is written, so a request with no index children shows all
            // instances of an indexed member.
            if (inst.IsAnIndexedInstrument() && indexValue != null) {
              if (indexValue.Equals(curInstElement.GetCombinedIndexValues())) {
                InstrumentElement.CreateElement(inst, curInstElement.GetURI(), M_creator);
                foundOne = true;
                break;
              }
            } else {
              InstrumentElement.CreateElement(inst, curInstElement.GetURI(), M_creator);
              foundOne = true;
            }
          }

          // foundOne can stay false only when a combined index was built and no candidate matched.
          // In that case indexValues is non-null, so its requested names and values are echoed
          // under the nonexistent instrument.
          if (!foundOne) {
            M_creator.BeginElement("ap" + ":instrument");
            M_creator.AddAttr("state", "nonexistent");
            IJIterator indexNameIter;
            indexNameIter = indexValues.KeySet().Iterator();
            while (indexNameIter.HasNext()) {
              String curIndexName;
              curIndexName = (String)indexNameIter.Next();

              M_creator.BeginElement("ap" + ":index");
              M_creator.AddAttr("name", curIndexName);
              M_creator.AddAttr("value", (string)indexValues.Get(curIndexName));
              M_creator.EndElement();
            }
          }
        }

        M_creator.EndElement(mark);
      }
    }

    /// <summary>
    /// Answers fetchFromSnapshotBuffer. The name attribute selects a configured snapshot buffer,
    /// and the optional since attribute is passed to that buffer as a timestamp.
    /// </summary>
    internal class FetchFromSnapshotBuffer : MessagingHelper {
      private Context Ctx;

      private XmlNode Request;

      /// <summary>
      /// SBuffer is set as a side effect of IsBufferNameValid, so that check must run before
      /// GenerateResponse reads the buffer.
      /// </summary>
      private SnapshotBufferHandler SBuffer;

      internal FetchFromSnapshotBuffer(XmlNode req, Context context) {
        this.Request = req;
        this.Ctx = context;
      }

      public override void GenerateResponse() {
        XmlElement request;
        request = (XmlElement)Request;
        JTimestamp since;
        since = null;
        QName qname;
        qname = null;

        string name;
        name = request.GetAttribute("name");
        if (name.Equals("")) {
          name = null;
        }
        // Unlike the other helpers, this one treats an undeclared prefix in the buffer name as a
        // fault rather than falling back.
        if (name != null) {
          try {
            qname = new QName(name, request);
          } catch (QName.UnknownNamespaceException e) {
            this.SoapFault("Client.fetchFromSnapshotBufferFault", "Error in request", e);
            return;
          }
        }
        string dateString;
        dateString = request.GetAttribute("since");
        // since is read as numeric text through JLong. An empty or missing attribute leaves since
        // null when it is passed to FetchFromBuffer.
        if (dateString.Equals("")) {
          dateString = null;
        } else {
          JLong time = new JLong(dateString);
          since = new JTimestamp(time.LongValue());
          since.SetTime(time.LongValue());
        }

        // validate buffer name
        if (qname == null) {
          this.SoapFault("Client.fetchFromSnapshotBufferFault", "Error in request", new System.SystemException(
              "Snapshot buffer name is not specified."));
          return;
        }
        if (!IsBufferNameValid(qname)) {
          this.SoapFault("Client.fetchFromSnapshotBufferFault", "Error in request", new System.SystemException(
              "Snapshot buffer " + Support.ToString(name) + " does not exist."));
          return;
        }

        // send reply
        SoapHeader();

        M_creator.BeginElement("ap" + ":fetchFromSnapshotBufferResponse");
        M_creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");

        // The reply echoes the name attribute exactly as written in the request, not the resolved
        // qualified name.
        M_creator.AddAttr("name", name);
        // SBuffer is non-null here, because IsBufferNameValid returns true only after assigning a
        // non-null handler.
        M_creator.WriteRaw(SBuffer.FetchFromBuffer(since));

        M_creator.EndElement();
        SoapTrailer();
      }

      /// <summary>
      /// Looks the qualified name up in the monitoring facility's snapshot buffer map. An empty map
      /// or a missing entry gives false, and a hit also stores the handler in SBuffer.
      /// </summary>
      private bool IsBufferNameValid(QName qname) {
        bool validity;
        validity = false;

        AgentConfig agentConfig;
        agentConfig = Ctx.GetConfig();
        MonitoringConfigurer monitoringConfigurer;
        monitoringConfigurer = (MonitoringConfigurer)agentConfig.GetFacilityConfig("com.brilerix.monitoring");
        JHashMap snapshotBuffers;
        snapshotBuffers = monitoringConfigurer.GetSnapshotBuffers();

        if (!snapshotBuffers.IsEmpty()) {
          SBuffer = (SnapshotBufferHandler)snapshotBuffers.Get(qname);
          if (SBuffer != null) {
            validity = true;
          }
        }
        return validity;
      }
    }

    /// <summary>
    /// Answers setInstruments in two passes. The first pass validates every instrumentValue
    /// element, collects its state, alarm states and values into insts, and faults and returns on
    /// the first problem. The second pass writes the collected strings into the live instruments,
    /// so a request rejected in the first pass changes no instrument.
    /// </summary>
    internal class SetInstruments : MessagingHelper {
      private Context Ctx;

      private XmlNode Request;

      internal SetInstruments(XmlNode req, Context context) {
        this.Request = req;
        this.Ctx = context;
      }

      public override void GenerateResponse() {
        XmlElement request;
        request = (XmlElement)Request;
        DocumentInstanceManager docMgr;
        docMgr = GetDocManager(this.Ctx);

        // insts maps each instrument's qualified name to a tree map. That tree map goes from an
        // index set to a map of property strings for that index set.
        JTreeMap insts;
        insts = new JTreeMap();
        XmlNodeList nodeList;
        // instrumentValue elements are taken from all descendants of the request in the amf
        // namespace, and a request with none of them is a fault.
        nodeList = request.GetElementsByTagName("instrumentValue", "http://namespace.brilerix.com/amf");
        int nodeLength;
        nodeLength = nodeList.Count;
        if (nodeLength == 0) {
          SoapFault("Client.setInstrumentsFault", "Error in request", new SystemException(
              "There is no \"instrumentValue\" element in the request."));
          return;
        }

        for (int i = 0; i < nodeLength; i++) {
          XmlElement inst;
          inst = (XmlElement)nodeList.Item(i);

          QName name;
          name = GetQName(inst);
          Instrument instrument;
          instrument = docMgr.GetInstrument(name);

          if (instrument == null) {
            SoapFault("Client.setInstrumentsFault", "Error in request", new SystemException(
                JMessageFormat.Format("The instrument \"{0}\" does not exist.", new object[] { name })));
            return;
          }

          // A repeated instrument name adds its values to the map of the earlier ones.
          JTreeMap instMap;
          instMap = (JTreeMap)insts.Get(name);
          if (instMap == null) {
            instMap = new JTreeMap();
            insts.Put(name, instMap);
          }

          string prefix;
          // The instrument's own element is searched among this instrumentValue's descendants by
          // the instrument's local name and the namespace of the requested name; no namespace is
          // searched as the empty URI. The prefix only shapes the fault text.
          prefix = InstrumentElement.GetPrefix(instrument);
          string localName;
          localName = InstrumentElement.GetLocalName(instrument);
          string uri;
          uri = name.GetNamespace();
          if (uri == null) {
            uri = "";
          }
          XmlNodeList instNodeList;
          instNodeList = inst.GetElementsByTagName(localName, uri);

          int instNodeLength;
          instNodeLength = instNodeList.Count;
          // At least one such element is required. Each one found becomes a separate property map,
          // keyed by its index values.
          if (instNodeLength == 0) {
            if (prefix == null || prefix.Equals("")) {
              SoapFault("Client.setInstrumentsFault", "Error in request", new System.SystemException(
                  JMessageFormat.Format("There is no \"{0}\" element specified for instrument \"{1}\".",
                      new object[] { localName, name })));
            } else {
              SoapFault("Client.setInstrumentsFault", "Error in request", new System.SystemException(
                  JMessageFormat.Format("There is no \"{0}:{1}\" element specified for instrument \"{2}\".",
                      new object[] { prefix, localName, name })));
            }
            return;
          }

          for (int j = 0; j < instNodeLength; j++) {
            XmlElement element;
            element = (XmlElement)instNodeList.Item(j);

            string type;
            type = element.GetAttribute("type",
                "http://namespace.brilerix.com/amf");
            InstrumentType instType;
            instType = instrument.GetInstrumentType();
            InstrumentIndices indices;
            // Non-indexed instruments get a one-entry placeholder index, so they can be keyed in
            // instMap in the same way as indexed ones.
            indices = new InstrumentIndices(new string[] { "NotIndexedInstrument" });
            indices.SetIndexValue("NotIndexedInstrument", "NotIndexedInstrument");

            // For indexed instruments the template indices are copied, and each index value is
            // read from the element attribute of the same name. An empty or missing value is a
            // fault unless that index allows blanks. For example, with indices host and disk where
            // only disk allows blanks, host="a" alone is accepted with an empty disk value.
            if (instrument.IsAnIndexedInstrument()) {
              InstrumentIndices instIndices;
              instIndices = instrument.GetIndices();
              indices = new InstrumentIndices(instIndices);

              String[] indicesNames;
              indicesNames = instIndices.GetIndexNames();
              for (int k = 0; k < indicesNames.Length; k++) {
                string indexName;
                indexName = indicesNames[k];
                bool allowBlank;
                allowBlank = instIndices.GetIndexAllowBlankIndicator(indexName);
                string indexValue;
                indexValue = element.GetAttribute(indexName);
                if ((indexValue == null || indexValue.Equals("")) && (!allowBlank)) {
                  SoapFault("Client.setInstrumentsFault", "Error in request", new SystemException(
                      JMessageFormat.Format("The value of the index \"{0}\" is not specified in the request for instrument \"{1}\".",
                          new object[] { indexName, name })));
                  return;
                }

                indices.SetIndexAllowBlankValue(indexName, allowBlank);
                indices.SetIndexValue(indexName, indexValue);
              }
            }

            // The type attribute, in the amf namespace, must equal the agent's type name exactly.
            // A missing attribute reads as an empty string, so it fails here whenever the type
            // name is non-empty. Index checks run before this type check.
            if (!instType.GetName().Equals(type)) {
              SoapFault("Client.setInstrumentsFault", "Error in request", new System.SystemException(
                  JMessageFormat.Format(
                      "The instrument type \"{0}\" specified in the request does not match with the type \"{1}\" defined in the agent for instrument \"{2}\".",
                      new object[] { type, instrument.GetInstrumentType().GetName(), name })));
              return;
            }

            JTreeMap properties;
            properties = new JTreeMap();
            instMap.Put(indices, properties);

            // state and alarmStates come from amf-namespace attributes and are stored under those
            // keys, alongside the value names.
            properties.Put("state", element.GetAttribute("state",
                "http://namespace.brilerix.com/amf"));
            properties.Put("alarmStates", element.GetAttribute("alarmStates",
                "http://namespace.brilerix.com/amf"));

            IJMap values;
            // Every value that the instrument type defines must be present as a descendant element
            // with the value's name. Only the first match's text is kept, so repeated elements are
            // ignored.
            values = instType.GetValues();
            IJIterator it;
            it = values.Values().Iterator();

            while (it.HasNext()) {
              InstrumentValue curValue;
              curValue = (InstrumentValue)it.Next();

              string tag;
              tag = curValue.GetName();
              XmlNodeList valueNodeList;
              valueNodeList = element.GetElementsByTagName(tag);

              int valueNodeLength;
              valueNodeLength = valueNodeList.Count;
              if (valueNodeLength == 0) {
                SoapFault("Client.setInstrumentsFault", "Error in request", new SystemException(
                    JMessageFormat.Format("The instrument value \"{0}\" is not specified in the request for instrument \"{1}\".",
                        new object[] { tag, name })));
                return;
              }

              XmlElement valueElement;
              valueElement = (XmlElement)valueNodeList.Item(0);
              string value;
              value = DOM.GetText(valueElement);

              properties.Put(tag, value);
            }
          }
        }

        // Second pass. The try covers only the applying of values, so an exception here becomes a
        // setInstruments fault; validation faults have already returned before this point.
        try {
          SoapHeader();

          M_creator.BeginElement("ap" + ":setInstrumentsResponse");
          M_creator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");

          IJIterator it;
          it = insts.KeySet().Iterator();

          while (it.HasNext()) {
            QName name;
            name = (QName)it.Next();
            Instrument instrument;
            // The same name passed the non-null check in the first pass, so the lookup is repeated
            // here without a check.
            instrument = docMgr.GetInstrument(name);

            JTreeMap instMap;
            instMap = (JTreeMap)insts.Get(name);
            IJIterator indicesIt;
            indicesIt = instMap.KeySet().Iterator();

            while (indicesIt.HasNext()) {
              InstrumentIndices indices;
              indices = (InstrumentIndices)indicesIt.Next();
              JTreeMap properties;
              properties = (JTreeMap)instMap.Get(indices);

              Instrument inst;
              // Dynamic indexed instruments are looked up with FindInstrument(indices). Static
              // ones use the two-argument form, and an index set without an instance is logged as
              // severe and skipped rather than faulted.
              if (instrument.IsAnIndexedInstrument()) {
                if (instrument.IsDynamic()) {
                  inst = instrument.FindInstrument(indices);
                } else {
                  inst = instrument.FindInstrument(indices, false);
                  if (inst == null) {
                    M_logger.Log(Level.SEVERE, Errors.GetText("skip-set"),
                        new object[] { instrument.GetName(), indices.GetPrintableIndexNameValue() });
                    continue;
                  }
                }
              } else {
                inst = instrument;
              }
              // State is set on every instrument reached here, including Computed ones whose
              // values are left alone. The remaining keys are read by the names each concrete type
              // defines; for example, an Amount reads maxLimit, minLimit, amount, maximum and
              // minimum.
              inst.SetState((string)properties.Get("state"));

              if (inst is Amount) {
                Amount amount;
                amount = (Amount)inst;

                amount.Set_maxLimit((string)properties.Get("maxLimit"));
                amount.Set_minLimit((string)properties.Get("minLimit"));
                amount.ForceSetAmount((string)properties.Get("amount"));
                amount.ForceSetMaxMin((string)properties.Get("maximum"), (string)properties.Get("minimum"));

              } else if (inst is Average) {
                Average average;
                average = (Average)inst;

                average.Set_maxLimit((string)properties.Get("maxLimit"));
                average.Set_minLimit((string)properties.Get("minLimit"));
                average.ForceSetMultiNumeric((string)properties.Get("count"), (string)properties.Get("last"));
                average.ForceSetAverage((string)properties.Get("average"), (string)properties.Get("deviation"));
                average.ForceSetMaxMin((string)properties.Get("maximum"), (string)properties.Get("minimum"));

              } else if (inst is Computed) {
                // Computed inst can't be updated

              } else if (inst is Condition) {
                Condition condition;
                condition = (Condition)inst;

                condition.ForceSetCondition((string)properties.Get("condition"));

              } else if (inst is Counter) {
                Counter counter;
                counter = (Counter)inst;

                counter.Set_maxLimit((string)properties.Get("maxLimit"));
                counter.Set_minLimit((string)properties.Get("minLimit"));
                counter.ForceSetCount((string)properties.Get("count"));
                counter.ForceSetCountMaxMin((string)properties.Get("maximum"), (string)properties.Get("minimum"));

              } else if (inst is TextInstrument) {
                TextInstrument textInst;
                textInst = (TextInstrument)inst;

                textInst.ForceSetText((string)properties.Get("text"));

              } else if (inst is Total) {
                Total total;
                total = (Total)inst;

                total.Set_maxLimit((string)properties.Get("maxLimit"));
                total.Set_minLimit((string)properties.Get("minLimit"));
                total.ForceSetMultiNumeric((string)properties.Get("count"), (string)properties.Get("last"));
                total.ForceSetTotal((string)properties.Get("total"));
                total.ForceSetMaxMin((string)properties.Get("maximum"), (string)properties.Get("minimum"));
              }
            }

            // One setInstrumentOkay element is written per requested instrument name after all its
            // index sets are handled, including sets skipped above.
            M_creator.BeginElement("setInstrumentOkay");
            WriteQNameAttr(M_creator, "name", name);
            M_creator.EndElement();
          }

          M_creator.EndElement();
          SoapTrailer();
        } catch (System.Exception e) {
          SoapFault("Client.setInstrumentsFault", "Error while setting set instruments", e);
        }
      }

      /// <summary>
      /// Resolves names the same way as ShowInstruments. An empty name gives null, an undeclared ap
      /// prefix maps to the amf namespace, and any other undeclared prefix keeps the whole string
      /// as a local name with no namespace.
      /// </summary>
      private QName GetQName(XmlElement elm) {
        QName qname;
        qname = null;
        string name;
        name = elm.GetAttribute("name");
        if (name.Equals("")) {
          return qname;
        }
        try {
          qname = new QName(name, elm);
        } catch (QName.UnknownNamespaceException e) {
          if ("ap".Equals(e.GetPrefix())) {
            string localName;
            localName = name.Substring(name.IndexOf(":") + 1);

            qname = new QName("http://namespace.brilerix.com/amf", localName);
          } else {
            qname = new QName(null, name);
          }
        }

        return qname;
      }
    }

    /// <summary>
    /// CLASS_LOCAL is a compile-time constant, so it can already be used here. CLASS_NAME becomes
    /// com.brilerix.agent.monitoring.MonitoringRequestAction and names the logger that the helpers
    /// share. Errors, taken from Package, supplies the message texts for logs and exceptions.
    /// </summary>
    static MonitoringRequestAction() {
      CLASS_NAME = "com.brilerix.agent.monitoring" + "." + Support.ToString(CLASS_LOCAL);
      M_logger = Logger.GetLogger(CLASS_NAME);
      Errors = Package.Errors;
    }

    private const string CLASS_LOCAL = "MonitoringRequestAction";

    private static readonly string CLASS_NAME;

    /// <summary>
    /// Returns the fixed text listInstruments, whichever request is later handled.
    /// </summary>
    public override string GetSynopsis() {
      return "listInstruments";
    }

    /// <summary>
    /// A null body throws before any helper is chosen. Otherwise the first request child found
    /// chooses the helper and the fault code used if its GenerateResponse throws. Children are
    /// checked in the fixed order listInstruments, listInstrumentTypes, showInstruments,
    /// setInstruments, fetchFromSnapshotBuffer, and later children are not handled.
    /// </summary>
    public override Result Notify(Context ctx) {
      bool loggable;

      loggable = M_logger.IsLoggable(Level.FINE);

      XmlNode msg;
      msg = ctx.GetMessageBody();
      if (msg == null) {
        throw new SystemException(Errors.GetText("MonReqAct-null-msg"));
      }
      XmlNode req;
      MessagingHelper helper;
      helper = null;
      string fault;
      if ((req = XMLUtil.GetChild(msg, "http://namespace.brilerix.com/amf",
          "listInstruments")) != null) {
        helper = new ListInstruments(ctx, (XmlElement)req);
        fault = "Client.listInstrumentsFault";
      } else if ((req = XMLUtil.GetChild(msg, "http://namespace.brilerix.com/amf",
          "listInstrumentTypes")) != null) {
        helper = new ListInstrumentTypes(ctx);
        fault = "Client.listInstrumentTypesFault";
      } else if ((req = XMLUtil.GetChild(msg, "http://namespace.brilerix.com/amf",
          "showInstruments")) != null) {
        helper = new ShowInstruments(req, ctx);
        fault = "Client.showInstrumentsFault";
      } else if ((req = XMLUtil.GetChild(msg, "http://namespace.brilerix.com/amf",
          "setInstruments")) != null) {
        helper = new SetInstruments(req, ctx);
        fault = "Client.setInstrumentsFault";
      } else if ((req = XMLUtil.GetChild(msg, "http://namespace.brilerix.com/amf",
          "fetchFromSnapshotBuffer")) != null) {
        helper = new FetchFromSnapshotBuffer(req, ctx);
        fault = "Client.fetchFromSnapshotBufferFault";
      } else {
        M_logger.Log(Level.SEVERE, Errors.GetText("MonReqAct-invalid-msg"));
        helper = new InvalidRequest();
        fault = "Client.showInstrumentsFault";
      }

      if (loggable) {
        string simpleName;
        // The FullName of a nested helper looks like
        // BrileRix.Monitoring.MonitoringRequestAction+ListInstruments. Cutting at the last dot
        // keeps the dot, which gives .MonitoringRequestAction+ListInstruments.
        simpleName = helper.GetType().FullName;
        simpleName = simpleName.Substring(simpleName.LastIndexOf('.'));
        M_logger.Log(Level.FINE, Errors.GetText("Got-mon-req", new object[] { simpleName }));
      }
      try {
        helper.GenerateResponse();
      } catch (System.Threading.ThreadAbortException) {
        throw;
      } catch (Exception e) {
        ThrowableSupport.printStackTraceToConsole(e);
        helper.SoapFault(fault, "Error in request", e);
      }

      // SendResponse runs whether the helper wrote a response or a fault, and STOP_PHASE is
      // returned in both cases.
      helper.SendResponse(ctx);

      return Result.STOP_PHASE;
    }

    /// <summary>
    /// Casts the monitoring facility's config to MonitoringConfigurer. A config of any other type
    /// makes the cast throw InvalidCastException, which Notify turns into a fault when this is
    /// reached from a helper.
    /// </summary>
    private static DocumentInstanceManager GetDocManager(Context ctx) {
      AgentConfig config;
      config = ctx.GetConfig();
      MonitoringConfigurer conf;
      conf = (MonitoringConfigurer)config.GetFacilityConfig("com.brilerix.monitoring");

      DocumentInstanceManager docManager;
      docManager = conf.GetDocumentInstanceManager();

      return docManager;
    }

    private static IJMap GetAllInstruments(Context ctx) {
      IJMap allInstruments;
      allInstruments = GetDocManager(ctx).GetInstsMap();

      return allInstruments;
    }

    /// <summary>
    /// Returns null when the name is not a member, and AppendInstrumentValue treats that the same
    /// as an empty map.
    /// </summary>
    private static IJMap GetAllInstrumentInstances(Context ctx, QName qname) {
      IJMap allInstInsts;
      allInstInsts = null;

      DocumentInstanceMember member;
      member = GetDocManager(ctx).GetMember(qname);
      if (member != null) {
        allInstInsts = member.GetInstsMap();
      }

      return allInstInsts;
    }

    private static readonly Logger M_logger;

    private static readonly TextManager Errors;

    /// <summary>
    /// Copies the collection into a JTreeSet that uses natural ordering and returns that set's
    /// iterator, so the source collection is read but not reordered.
    /// </summary>
    internal static IJIterator /* Comparable */ Sort(IJCollection stuff) {
      JTreeSet sorted;
      sorted = new JTreeSet();
      sorted.AddAll(stuff);
      return sorted.Iterator();
    }

    /// <summary>
    /// Works like the single-argument Sort, except that the supplied comparer decides the order.
    /// </summary>
    internal static IJIterator /* Comparable */ Sort(IJCollection stuff,
        System.Collections.IComparer compare) {
      JTreeSet sorted;
      sorted = new JTreeSet(compare);
      sorted.AddAll(stuff);
      return sorted.Iterator();
    }

    /// <summary>
    /// Writes a qualified name as prefix:local. The amf namespace reuses the ap prefix that the
    /// response root declares. Any other namespace is declared as tns on the element currently
    /// open; for example, urn:x with local name cpu gives xmlns:tns="urn:x" and name="tns:cpu". A
    /// null namespace writes the bare local name.
    /// </summary>
    internal static void WriteQNameAttr(SOAPCreator creator, String attrName, QName qname) {
      string uri;
      uri = qname.GetNamespace();
      string val;
      val = qname.GetLocalname();
      if (uri != null) {
        string prefix;
        prefix = "tns";
        if ("http://namespace.brilerix.com/amf".Equals(uri)) {
          prefix = "ap";
        } else {
          creator.AddNamespaceAttr(prefix, uri);
        }
        val = Support.ToString(prefix) + ":" + Support.ToString(val);
      }
      creator.AddAttr(attrName, val);
    }
  }
}
