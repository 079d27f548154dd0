/*
 * Turns an ap:teeConfig element into the public settings of the "T" and a message log writer
 * configuration. The storage constructor falls back to the built-in default text when nothing
 * usable is stored, while the element constructor takes its element as given. Both hand the
 * element to Setup, which walks its children once and fills every field. The element itself is
 * kept, so WriteToStorage saves it as it came in.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using BrileRix.Framework.Servlet;
using BrileRix.Framework.Util;
using BrileRix.MsgLog;
using BrileRix.Util;
using BrileRix.Xmlaccess;

namespace BrileRix.TeeFilter {
    using DOM = BrileRix.Xmlaccess.Xml.DOM;

    /// <summary>
    /// The "T" configuration, an &lt;ap:teeConfig&gt; element kept in the web application's file
    /// storage:
    /// <pre>
    /// &lt;ap:teeConfig startWithTeeOn="true" logReqRespTogether="false"&gt;
    ///   &lt;ap:httpMethod&gt;POST&lt;/ap:httpMethod&gt;     (any number; default GET and POST)
    ///   &lt;ap:path&gt;/&lt;/ap:path&gt;                  (any number, "!" excludes; default "/")
    ///   &lt;ap:role&gt;admin&lt;/ap:role&gt;              (roles recorded in ap:userRoles)
    ///   &lt;ap:hostMapper algorithm="asSent"/&gt;
    ///   &lt;ap:messageLog name="DefaultLog" location="..." implClass=""&gt;
    ///     &lt;ap:property name="maxEntriesPerFile" value="1000"/&gt;
    ///   &lt;/ap:messageLog&gt;
    /// &lt;/ap:teeConfig&gt;
    /// </pre>
    /// The message log's location defaults to MessageLogs in the storage directory.
    /// </summary>
    public class TeeConfig {
        /// <summary>
        /// The storage constructor reads this name and WriteToStorage writes it, so a saved
        /// configuration is the one found at the next start.
        /// </summary>
        public const String STORAGE_NAME = "teeConfig";
        public const String TEE_CONFIG_TAG = "teeConfig";
        private const String NS = XmlConstants.WS_MESSAGE_NS;
        /// <summary>
        /// Methods and path get defaults only from this text; Setup adds none of its own, so an
        /// element without httpMethod or path children leaves those collections empty.
        /// </summary>
        private const String DEFAULT_CONFIG =
            "<ap:teeConfig xmlns:ap=\"" + NS + "\" startWithTeeOn=\"true\" logReqRespTogether=\"false\">"
            + "<ap:httpMethod>GET</ap:httpMethod><ap:httpMethod>POST</ap:httpMethod>"
            + "<ap:path>/</ap:path><ap:hostMapper algorithm=\"asSent\"/>"
            + "<ap:messageLog name=\"DefaultLog\"/></ap:teeConfig>";

        public IJList PathsToTee = new JArrayList();
        public IJSet HttpMethodsToTee = new JHashSet();
        public IJSet RolesToCheck = new JHashSet();
        public HostMapper HostMapper;
        public bool LogReqRespTogether;
        public bool StartWithTeeOn;

        /// <summary>
        /// Setup parses the fields from this element once; later changes to the element do not
        /// reach the fields.
        /// </summary>
        private XmlElement CfgElem;
        private FileStorage Storage;
        private MessageLogWriterConfig LogCfg;

        /// <summary>
        /// The configuration last written to the storage, or the default one when there is none or
        /// none can be read.
        /// </summary>
        public TeeConfig(IJServletContext sCtx, FileStorage storage) {
            DocumentInstance doc = null;
            try {
                // Only an IOException is caught, logged and answered with the default; other
                // failures leave the constructor.
                doc = storage.GetDocument(STORAGE_NAME);
            } catch (IOException e) {
                sCtx.Log("The stored \"T\" configuration cannot be read, the default one is used: " + e.Message);
            }
            // A null document or one without a root element also falls back to the default.
            XmlElement elem = (doc == null) ? null : doc.GetDOM().DocumentElement;
            if (elem == null) {
                elem = DocumentInstanceFactory.Create(DEFAULT_CONFIG, false).GetDOM().DocumentElement;
            }
            Setup(elem, storage);
        }

        public TeeConfig(XmlElement cfgElem, FileStorage storage) {
            Setup(cfgElem, storage);
        }

        /// <summary>
        /// The configuration in the &lt;ap:teeConfig&gt; child of the operation element, or null.
        /// </summary>
        public static TeeConfig ParseTeeConfig(XmlElement opElem, FileStorage storage) {
            // Null when the operation element has no teeConfig element in the ap namespace; no
            // default is put in its place.
            XmlElement cfgElem = DOM.GetChildElement(opElem, NS, TEE_CONFIG_TAG);
            return (cfgElem == null) ? null : new TeeConfig(cfgElem, storage);
        }

        private void Setup(XmlElement cfgElem, FileStorage storage) {
            CfgElem = cfgElem;
            Storage = storage;
            // A missing attribute reads as an empty string, so the "T" starts on unless the value
            // is exactly "false" ("False" still starts it on), and request and response are logged
            // together only for exactly "true".
            StartWithTeeOn = !"false".Equals(cfgElem.GetAttribute("startWithTeeOn"));
            LogReqRespTogether = "true".Equals(cfgElem.GetAttribute("logReqRespTogether"));
            String logName = "DefaultLog";
            // These defaults hold unless a messageLog child gives a non-empty attribute for them.
            String logLocation = Path.Combine(storage.GetDirectory(), "MessageLogs");
            String implClass = null;
            IJMap logProps = new JHashMap();
            XmlElement hostMapperElem = null;
            // Children with other local names are ignored; with several hostMapper children the
            // last is used, and several messageLog children override each other's attributes and
            // add to the same properties.
            for (XmlElement el = DOM.GetFirstChildElement(cfgElem, NS); el != null; el = DOM.GetNextElement(el, NS)) {
                String text = el.InnerText.Trim();
                switch (el.LocalName) {
                case "httpMethod":
                    // Text is trimmed and empty text skipped; methods are upper-cased, so "post"
                    // is stored as "POST", while paths and roles stay as written.
                    if (text.Length > 0) HttpMethodsToTee.Add(text.ToUpper());
                    break;
                case "path":
                    if (text.Length > 0) PathsToTee.Add(text);
                    break;
                case "role":
                    if (text.Length > 0) RolesToCheck.Add(text);
                    break;
                case "hostMapper":
                    hostMapperElem = el;
                    break;
                case "messageLog":
                    if (el.GetAttribute("name").Length > 0) logName = el.GetAttribute("name");
                    if (el.GetAttribute("location").Length > 0) logLocation = el.GetAttribute("location");
                    if (el.GetAttribute("implClass").Length > 0) implClass = el.GetAttribute("implClass");
                    XmlNode[] props = DOM.GetChildren(el, NS, "property");
                    for (int i = 0; props != null && i < props.Length; i++) {
                        // A property without a name or value attribute is put with an empty string
                        // in its place.
                        logProps.Put(((XmlElement) props[i]).GetAttribute("name"), ((XmlElement) props[i]).GetAttribute("value"));
                    }
                    break;
                }
            }
            HostMapper = HostMapperFactory.NewHostMapper(hostMapperElem);
            LogCfg = new MessageLogWriterConfig(logName, logLocation, logProps);
            // Null when no implClass was given, which MessageLogWriterFactory.Create takes as the
            // built-in file writer.
            LogCfg.SetImplClass(implClass);
        }

        public virtual XmlElement GetCfgElem() {
            return CfgElem;
        }

        public virtual MessageLogWriterConfig GetMsgLogWriterConfig() {
            return LogCfg;
        }

        /// <summary>
        /// Writes the element held since Setup, not the public fields, so settings changed through
        /// those fields are not saved.
        /// </summary>
        public virtual void WriteToStorage() {
            Storage.PutDocument(STORAGE_NAME, CfgElem);
        }

        /// <summary>
        /// One line per setting, each starting with indent and ending with the platform newline;
        /// collections are written through their own ToString.
        /// </summary>
        public virtual void Format(StringBuilder buf, String indent) {
            String nl = Environment.NewLine;
            buf.Append(indent).Append("Start with \"T\" on: ").Append(StartWithTeeOn).Append(nl);
            buf.Append(indent).Append("HTTP methods: ").Append(HttpMethodsToTee).Append(nl);
            buf.Append(indent).Append("Paths: ").Append(PathsToTee).Append(nl);
            buf.Append(indent).Append("Roles checked: ").Append(RolesToCheck).Append(nl);
            buf.Append(indent).Append("Host mapping: ").Append(HostMapper.Description()).Append(nl);
            buf.Append(indent).Append("Request and response logged together: ").Append(LogReqRespTogether).Append(nl);
            buf.Append(indent).Append("Message log: ").Append(LogCfg.GetLogName()).Append(" in ").Append(LogCfg.GetLogLocation()).Append(nl);
        }
    }
}
