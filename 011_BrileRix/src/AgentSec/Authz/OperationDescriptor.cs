/*
 * Describes the web service operation an authorization check is about: web service, target WSDL,
 * service, operation name and phase. It is built either from explicit values or from the
 * operationInformation document of an agent context. It derives a policy target string of the form
 * service(targetWSDL), which feeds ToString, Equals and GetHashCode. CheckAccessAction uses it to
 * log the operation, to pass it to the strategy and to tell management operations from normal
 * ones.
 */
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util.Text;

using System;
using System.Text;
using System.Xml;

namespace BrileRix.AgentSec.Authz {
  // ============================================================================
  public class OperationDescriptor {
    // --------------------------------------------------------------------------
    private const string OPINFO_DOC_NAME = "operationInformation";
    private const string OPINFO_TAG = "operationInformation";
    private const string OPINFO_WS_TAG = "webService";
    private const string OPINFO_WSDL_TAG = "targetWSDL";
    private const string OPINFO_SVC_TAG = "service";
    private const string OPINFO_NAME_TAG = "name";
    private const string OPINFO_PHASE_TAG = "phase";
    // --------------------------------------------------------------------------
    private static readonly string CLASS_NAME = Support.ToString(
      "com.brilerix.agent.authz") + ".OperationDescriptor";
    private static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static readonly TextManager Errors = Package.Errors;
    // --------------------------------------------------------------------------
    private String WebService = null;
    private String TargetWSDL = null;
    private String Service = null;
    private String Name = null;
    private String Phase = null;
    private String PolicyTargetSvc = null;
    // --------------------------------------------------------------------------
    public OperationDescriptor(String webService, String targetWSDL,
    String service, String name, String phase) {
      WebService = webService;
      TargetWSDL = targetWSDL;
      Service = service;
      Name = name;
      Phase = phase;

      // With service Orders and target WSDL orders.wsdl, this gives Orders(orders.wsdl).
      PolicyTargetSvc = Support.ToString(service) + "(" + Support.ToString(targetWSDL) + ")";
    }
    // --------------------------------------------------------------------------
    public OperationDescriptor(Context ctx) {
      // The document is looked up by name in the context; without it no descriptor can be built,
      // so the failure is logged and thrown as ActionException.
      DocumentInstance di = ctx.Get(OPINFO_DOC_NAME);

      if (di == null) {
        String errmsg = Errors.GetText("doc-not-in-context", (Object)OPINFO_DOC_NAME);
        Logger.Log(Level.SEVERE, errmsg);
        throw new ActionException(errmsg);
      }

      XmlDocument opInfoDoc = di.GetDOM();
      String xpath = null;

      try {
        // The document's first child node is taken as the operationInformation element, and each
        // field is then read from it in the AMF namespace.
        XmlNode opInfoElem = opInfoDoc.FirstChild;

        // xpath is set before each read so the error message below names the element that was
        // being read when something threw.
        xpath = OPINFO_WS_TAG;

        WebService =
          XMLHelper.FetchTextValue(opInfoElem,
            "http://namespace.brilerix.com/amf", xpath);

        xpath = OPINFO_WSDL_TAG;

        TargetWSDL =
          XMLHelper.FetchTextValue(opInfoElem,
            "http://namespace.brilerix.com/amf", xpath);

        xpath = OPINFO_SVC_TAG;

        Service =
          XMLHelper.FetchTextValue(opInfoElem,
            "http://namespace.brilerix.com/amf", xpath);

        xpath = OPINFO_NAME_TAG;

        Name =
          XMLHelper.FetchTextValue(opInfoElem,
            "http://namespace.brilerix.com/amf", xpath);

        xpath = OPINFO_PHASE_TAG;

        Phase =
          XMLHelper.FetchTextValue(opInfoElem,
            "http://namespace.brilerix.com/amf", xpath);

      } catch (Exception e) {
        // The error text carries the pretty-printed document, the element being read and the full
        // stack trace, and the original exception is kept as the inner cause.
        DocumentPrettyPrinter docPP = new DocumentPrettyPrinter(opInfoDoc);

        JStringWriter sw = new JStringWriter();
        ThrowableSupport.printStackTraceToWriter(e, new JPrintWriter(sw));

        String errmsg = Errors.GetText("doc-parse-error", (Object)OPINFO_DOC_NAME,
          (Object)docPP, (Object)xpath, (Object)sw);

        Logger.Log(Level.SEVERE, errmsg);
        ActionException ase = new ActionException(errmsg, e);

        throw ase;
      }

      // Built the same way as in the other constructor, so descriptors from both paths compare
      // equal when their fields match.
      PolicyTargetSvc = Support.ToString(Service) + "(" + Support.ToString(TargetWSDL) + ")";
    }
    // --------------------------------------------------------------------------
    //-------------------------------
    public virtual String GetPolicyTargetServiceString() {
      return PolicyTargetSvc;
    }
    //-------------------------------
    public virtual String GetWebService() {
      return WebService;
    }
    //-------------------------------
    public virtual String GetTargetWSDL() {
      return TargetWSDL;
    }
    //-------------------------------
    public virtual String GetService() {
      return Service;
    }
    //-------------------------------
    public virtual String GetName() {
      return Name;
    }
    //-------------------------------
    public virtual String GetPhase() {
      return Phase;
    }
    
    public virtual bool IsManagementOp() {
      // True only for this exact WSDL and service name, both compared case-sensitively; Equals is
      // called on TargetWSDL and Service, so both must be set.
      return TargetWSDL.Equals("http://amf.brilerix.com/management?WSDL") &&
        Service.Equals("BrileRixManagement");
    }

    // --------------------
    public override String ToString() {
      // For name submit and phase request, this gives Orders(orders.wsdl)::submit::request.
      StringBuilder sb = new StringBuilder(GetPolicyTargetServiceString());
      
      sb.Append("::").Append(GetName()).Append("::").Append(GetPhase());
      
      return sb.ToString();
    }
    // --------------------
    public override bool Equals(Object o) {
      if (o is OperationDescriptor) {
        OperationDescriptor od = (OperationDescriptor)o;

        // TargetWSDL and Service are compared through PolicyTargetSvc, which combines them.
        return
          WebService.Equals(od.WebService) &&
          PolicyTargetSvc.Equals(od.PolicyTargetSvc) &&
          Name.Equals(od.Name) &&
          Phase.Equals(od.Phase);

      } else {
        return false;
      }
    }

    public override int GetHashCode() {
      // XORs the hashes of the same four fields that Equals compares, so equal descriptors hash
      // alike.
      return
        WebService.GetHashCode() ^
        PolicyTargetSvc.GetHashCode() ^
        Name.GetHashCode() ^
        Phase.GetHashCode();
    }
  }
}
