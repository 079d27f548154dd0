using System;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Monitoring {
/// <summary>
/// Remembers the time of each dialogue id's last fetch, so repeated calls with the same id return
/// only buffer entries added since then.
/// </summary>
public class FetchFromBufferExec : FunctionExecutor {
  private const String CLASS_LOCAL = "FetchFromBufferExec"; private static readonly String CLASS_NAME = "com.brilerix.agent.monitoring" + "." + CLASS_LOCAL;
  private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
  private static TextManager Errors = Package.Errors;

  // buffer name and contextID->JTimestamp of last fetch
  // used to only dump entries since the last fetch from that buffer for that context ID
  private IJMap M_fetchContextID;
  private Object M_fetchContextID_Lock;

  public FetchFromBufferExec() {
    _AP_Init();
  }

  public virtual XPathObject Execute(XPathObject[] objects, DocumentFinder finder) {
    String docNameArg = objects[0].AsString();
    String dialogueId = null; // unique context/dialog ID
    JTimestamp lastFetchTimestamp = null; // null if there is no context ID assigned, or if a fetch has not been
                                          // made for that ID
    XPathObject retVal = null;

    // Configuration is reached through the owning Context, so without one the function returns
    // null.
    if(finder == null || !(finder.GetOwner() is Context)) {
      M_logger.Log(Level.SEVERE, Errors.GetText("err-null-finder", docNameArg));
      return null;
    }


    // check for supplied fetch dialogue id
    if(objects.Length == 2 && objects[1] != null) {
      dialogueId = objects[1].AsString();
      // An empty id counts as no id: the fetch is unbounded and nothing is recorded for it.
      if(dialogueId.Equals("")) {
        dialogueId = null;
      }
    }

    // get the agent config
    Context finderCtx = (Context) finder.GetOwner();
    AgentConfig config = finderCtx.GetConfig();
    MonitoringConfigurer monConfig = (MonitoringConfigurer) config.GetFacilityConfig("com.brilerix.monitoring");
    DocumentInstanceManager docInstMgr = monConfig.GetDocumentInstanceManager();

    // qname
    QName docName = null;
    if(docNameArg != null) {
      // A prefixed name is resolved with the caller's namespace bindings; an unprefixed name gets
      // a null namespace, so it only matches buffers keyed without a namespace.
      if(docNameArg.IndexOf(":") >= 0) {
        String prefix = InstrumentElement.GetPrefix(docNameArg);
        String localname = InstrumentElement.GetLocalName(docNameArg);
        String namespaceURI = finder.GetNamespaceForPrefix(prefix);
        docName = new QName(namespaceURI, localname);
      } else {
        docName = new QName(null, docNameArg);
      }
    }

    // get the snapshot buffers
    if(docName != null) {
      JHashMap snapBufferIJMap = monConfig.GetSnapshotBuffers();
      if(!(snapBufferIJMap.IsEmpty())) {
        SnapshotBufferHandler snapBuffer = (SnapshotBufferHandler) snapBufferIJMap.Get(docName);
        if(snapBuffer != null) {
          String key = docName.ToTraxString() + " " + dialogueId;
          if(dialogueId != null) {
            lock(M_fetchContextID_Lock) {
              lastFetchTimestamp = (JTimestamp) M_fetchContextID.Get(key);
            }
          }
          // localname -> value pair
          XMLCreator serializer = new XMLCreator(false);
          serializer.BeginElement("ap" + ":fetchFromSnapshotBuffer");
          serializer.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
          serializer.AddAttr("name", docNameArg);

          // get current timestamp
          long nowTime = JSystem.CurrentTimeMillis();
          JTimestamp thisFetchTimestamp = new JTimestamp(nowTime);
          thisFetchTimestamp.SetTime(nowTime);

          // fetch data
          String bufferData = snapBuffer.FetchFromBuffer(lastFetchTimestamp, thisFetchTimestamp);
          // An empty buffer result yields null instead of an empty element.
          if(bufferData != null && !(bufferData.Equals(""))) {
            serializer.WriteRaw(bufferData);

            serializer.EndElement();

            retVal = XPathObjectFactory.Create(serializer.ToString());
          }

          // store the newest record's time (FetchFromBuffer moved the timestamp to it), so that
          // later fetches don't pick up entries in this fetch
          if(dialogueId != null && thisFetchTimestamp != null) {
            lock(M_fetchContextID_Lock) {
              M_fetchContextID.Put(key, thisFetchTimestamp);
            }
          }
        }
      }
    }

    return retVal;
  }

  private void _AP_Init() {
    M_fetchContextID = new JHashMap();
    M_fetchContextID_Lock = new Object();
  }

 }
}
