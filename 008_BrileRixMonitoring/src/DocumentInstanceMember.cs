using System;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess;
using BrileRix.DOM;
using BrileRix.Framework.Text;
using System.Xml;
using BrileRix.System_Mappings.Xml_Mappings;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using XmlDocument = System.Xml.XmlDocument;
using XmlElement = System.Xml.XmlElement;

namespace BrileRix.Monitoring {
 /// <summary>
 /// One XML document built from configured instruments: either the shared scalar document (no
 /// master instrument) or one indexed instrument's document.
 /// </summary>
 public class DocumentInstanceMember : InstrumentElement.IndexedInstDocument
 {
   private const String CLASS_LOCAL = "DocumentInstanceMember"; private static readonly String CLASS_NAME = "com.brilerix.agent.monitoring" + "." + CLASS_LOCAL;
   private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
   private static TextManager Errors = Package.Errors;

   private NamespaceMap        M_instNamespaces;
   private DocumentInstance    M_instsDoc;
   private JHashMap            M_instsMap;
   private QName               M_qname;            // document name / qname
   private Instrument          M_masterInstrument; // instrument as defined in the xml config

   private int                 M_version_number;

   /**
    * @param docName name of XML document that will be crafted with instrument data.
    * @param inst instrument that defines the format of the XML document
    */
   internal DocumentInstanceMember(QName docName, Instrument inst, bool isAnIndexedInstrument) {
     M_qname = docName;
     // Also used again by ResetDocument, so every field is set from scratch here.
     InitMember(inst, isAnIndexedInstrument);
   }

   /**
    * Initializes data members
    */
   private void InitMember(Instrument inst, bool isAnIndexedInstrument) {
     // create document instance template
     XmlDocument newDoc = DocumentInstanceFactory.NewDocument();
     XmlElement root = newDoc.CreateElement(M_qname.GetLocalname());
     JBoolean isIndexed = new JBoolean(isAnIndexedInstrument);
     // The root is marked with whether it holds an indexed instrument, for example "true" for an
     // indexed member.
     ElementSupport.SetAttributeNS(root, "http://namespace.brilerix.com/amf",
                                   "ap:IsAnIndexedInstrument", isIndexed.ToString());
     newDoc.appendChild(root);
     root.setAttribute("xmlns:" + "ap", "http://namespace.brilerix.com/amf");

     // create document instance from data template
     M_instsDoc = DocumentInstanceFactory.Create(newDoc, true);

     // create instrument map for the document instance, and
     // initialize it to all of the instruments defined in the instrument map
     M_instsMap = (JHashMap) InstrumentElement.GetInstrumentMap(M_instsDoc, true);

     M_instNamespaces = new NamespaceMap();

     M_masterInstrument = inst;
     if(inst != null) {
       // The master instrument points back at this member as its document handle.
       inst.SetDocHandle(this);
     }

     M_version_number = 0;
   }

   /**
    * Creates a new instance of the document, and updates the doc handles
    * of all instruments given.
    */
   public virtual void ResetDocument(Instrument inst) {
     // don't reset/reinitialize if it is the scalar document instance
     if(inst.IsAnIndexedInstrument()) {

       // reinitialize this member object
       InitMember(inst, inst.IsAnIndexedInstrument());

       // finally, crawl instrument config and create instrument elements,
       // not in the instance map - those ones will get added depending on the
       // conditional element list
       XmlDocument xmlDoc = M_instsDoc.GetDOM();
       M_logger.Log(Level.FINEST,
                    Errors.GetText("add-indexed-inst", inst.GetName(), M_instsDoc.GetDOM().DocumentElement.Name));
       try{
         InstrumentElement.CreateInstrumentElements(inst, inst.GetURI(), M_instsDoc);
       }catch(BrileRix.Xmlaccess.DOMException e){
         // A DOM failure here becomes an unchecked SystemException that carries the instrument
         // name.
         SystemException exc= new SystemException(Errors.GetText("create-inst-elm-ex",inst.GetName(), e.Message));
         throw exc;
       }
     }
   }

   /**
    * Returns the number of instruments in the doc instance's instrument map.
    */
   public virtual int GetVersionNumber() {
     return M_instsMap.Size();
   }

   public virtual Instrument GetMasterInstrument() {
     return M_masterInstrument;
   }

   public virtual QName GetQName() {
     return M_qname;
   }

   /// <summary>
   /// An indexed master without member instances gets a new, unshared document on every call; in
   /// all other cases the shared document is returned.
   /// </summary>
   public virtual DocumentInstance GetDocInstanceForCtx() {
     // if indexed instruments, create instance of doc
     if(M_masterInstrument != null && M_masterInstrument.IsAnIndexedInstrument()
        && !(M_masterInstrument.HasMemberInstances())) {
       // create document instance template
       XmlDocument newDoc = DocumentInstanceFactory.NewDocument();
       XmlElement root = newDoc.CreateElement(M_qname.GetLocalname());
       JBoolean isIndexed = new JBoolean(true);
       ElementSupport.SetAttributeNS(root, "http://namespace.brilerix.com/amf",
                                     "ap:IsAnIndexedInstrument", isIndexed.ToString());
       newDoc.appendChild(root);
       root.setAttribute("xmlns:" + "ap", "http://namespace.brilerix.com/amf");

       // create document instance from data template
       DocumentInstance retVal = DocumentInstanceFactory.Create(newDoc, true);

       // create instrument map for the document instance, and
       // initialize it to all of the instruments defined in the instrument map
       IJMap map = InstrumentElement.GetInstrumentMap(retVal, true);

       // finally, crawl instrument config and create instrument elements,
       // not in the instance map - those ones will be added on-the-fly
       // when instruments change their matches to the conditional element list
       try{
         XmlDocument xmlDoc = retVal.GetDOM();
         InstrumentElement.CreateInstrumentElement(M_masterInstrument, M_masterInstrument.GetURI(), retVal, true);
       }catch(BrileRix.Xmlaccess.DOMException e){
         SystemException exc= new SystemException(Errors.GetText("create-inst-elm-ex",M_masterInstrument.GetName(), e.Message));
         throw exc;
       }

       return retVal;
     } else {
       return M_instsDoc;
     }
   }

   public virtual DocumentInstance GetDocumentInstance() {
     return M_instsDoc;
   }

   public virtual IJMap GetInstsMap() {
     JHashMap retVal;
     // The copy is made under the document's lock so callers never iterate the live map while it
     // is being changed.
     lock(M_instsDoc) {
       retVal = (JHashMap) M_instsMap.Clone();
     }
     return retVal;
   }

   /**
    * Add arbitrary instruments to the doc instance, if they aren't already
    */
   public virtual void AddInstrumentsToDoc(AgentConfig newConf, InstrumentElement.InstrumentMap map) {
     try {
       InstrumentElement.AddInstrumentsToDoc(map, M_instsDoc);
     } catch(BrileRix.Xmlaccess.DOMException e) {
       newConf.ReportError(AgentConfig_Constants.ERROR, null, null, JMessageFormat.Format(Errors.GetText("create-ele-error", e.ToString()), null), null);
     }
   }

   /**
    * Add instrument to the doc instance, if it isn't already
    */
   public virtual void AddInstrumentsToDoc(AgentConfig newConf, Instrument inst, String uri) {
     try {
       XmlDocument xmlDoc = M_instsDoc.GetDOM();
       // An indexed instrument may produce several elements, while a scalar one yields exactly
       // one.
       if(inst.IsAnIndexedInstrument()) {
         M_logger.Log(Level.FINEST,
                      Errors.GetText("add-indexed-inst", inst.GetName(), M_instsDoc.GetDOM().DocumentElement.Name));
         InstrumentElement.CreateInstrumentElements(inst, uri, M_instsDoc);
       } else {
         M_logger.Log(Level.FINEST,
                      Errors.GetText("add-scalar-inst", inst.GetName(), M_instsDoc.GetDOM().DocumentElement.Name));
         InstrumentElement.CreateInstrumentElement(inst, uri, M_instsDoc);
       }
     } catch(BrileRix.Xmlaccess.DOMException e) {
       newConf.ReportError(AgentConfig_Constants.ERROR, null, null, JMessageFormat.Format(Errors.GetText("create-ele-error", e.ToString()), null), null);
     }
   }
 }
}
