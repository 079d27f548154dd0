/*
 * Models a soap:operation inside a SOAP binding, holding its soapAction and style, where the style
 * falls back to the owning binding's style. Reading scans the operation element's children for
 * soap:operation and then reads the phases, whose SOAPPhase objects supply the input soap:body.
 * From that body the class works out the runtime namespace, the input body use and the ordered
 * list of input body parts. That list is computed once and then cached.
 */
using System;
using System.IO;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;
using System.Xml;
namespace BrileRix.Wsutility.Wsdl {
  public class SOAPOperation : OperationExtension {
    private SOAPBinding.Style Style;
    private string SoapAction;
    private JArrayList BodyParts;
    private SOAPBody InputBody;

    internal SOAPOperation(WSDLReader reader, SOAPBinding owningSoapBinding, XmlNode elm)
      : base(owningSoapBinding) {
      // The binding's style is set first, so an operation with no soap:operation child, or one
      // built from an Operation, still has a style.
      Style = owningSoapBinding.GetStyle();
      Read(reader, (XmlElement)elm);
    }

    internal SOAPOperation(SOAPBinding owningSoapBinding, Operation op) 
      : base(owningSoapBinding, op) {
      Style = owningSoapBinding.GetStyle();
    }

    protected internal override PhaseExtension NewPhaseExt(Phase p) {
      return new SOAPPhase(this, p);
    }

    protected internal override PhaseExtension NewPhaseExt(WSDLReader reader, XmlElement elm) {
      return new SOAPPhase(reader, this, elm);
    }

    protected internal override void Read(WSDLReader reader, XmlElement elm) {
      base.Read(reader, elm);

      for(XmlNode n = (XmlNode)elm.FirstChild; n!=null; n=n.NextSibling) {
        String namespaceURI = NodeSupport.GetNamespaceURI(n);

        if(namespaceURI == null) {
          continue;
        }
        if(namespaceURI.Equals("http://schemas.xmlsoap.org/wsdl/soap/")
          && n.LocalName.Equals("operation")) {
          XmlElement soapElement = (XmlElement)n;

          SoapAction = XMLUtil.GetTextAttr(soapElement, "soapAction");

          String s = XMLUtil.GetTextAttr(soapElement, "style");
       
          // An empty or absent style attribute inherits the binding style, while an unknown value
          // is reported and leaves Style null.
          if (s == null || s.Equals("")) {
            Style = GetSOAPBinding().GetStyle();
          }
          else {
            if ((Style = SOAPBinding.Style.Create(s)) == null) {
              reader.ReportErrorWithID(ErrorList.ERROR, elm, null,
                "unknown-style-soap-op",
                new Object[] { s, Name, GetBinding().GetName() } );
            }
          }
        }
      }

      ReadPhases(reader, elm);
    }

    public virtual string GetSOAPAction() {
      return SoapAction;
    }
    public virtual SOAPBinding.Style GetStyle() {
      return Style;
    }
    public virtual SOAPBinding GetSOAPBinding() {
      return (SOAPBinding)OwningBindingExt;
    }

    /// <summary>
    /// Only the first input phase is examined. If its soap:body has a namespace, that value wins;
    /// otherwise the loop stops and the namespace of the port type's name is used.
    /// </summary>
    public virtual string GetRuntimeNS() {
      for(int i = 0; i < Phases.Size(); i++) {
        SOAPPhase phase=(SOAPPhase)Phases.Get(i);
        if(phase.GetPhase().getType()==Phase.Type.INPUT) {
          SOAPBody body=phase.GetSOAPBody();
          if(body!=null && body.GetNamespace()!=null) {
            return body.GetNamespace();
          }
          else {
            break;
          }
        }
      }
      return Op.GetPortType().GetName().GetNamespace();
    }

    /// <summary>
    /// Indices at or beyond the number of body parts return null instead of failing.
    /// </summary>
    public virtual Part GetInputBodyPart(int partNum) {
      JArrayList bodyParts = GetBodyParts();
      
      if (!(partNum < bodyParts.Size())) return null;
      
      return (Part)bodyParts.Get(partNum);
        
    }

    public virtual int GetBodyPartsSize() {
      JArrayList bodyParts = GetBodyParts();
      return bodyParts.Size();
    }

    /// <summary>
    /// The list is built on the first call and cached, so later changes to the operation are not
    /// reflected. With no input phase, the cached list stays empty.
    /// </summary>
    private JArrayList GetBodyParts() {
      if (BodyParts == null) {
        BodyParts = new JArrayList();

        Operation op = GetOperation();
        Phase inputPhase = op.GetInput();
        
        if(inputPhase==null) {
          return BodyParts;
        }
        
        Message message = inputPhase.GetMessage();
          
        String paramOrder = op.GetParameterOrder();
        String inputParts = GetInputPartsString();

        IJSet inputSet = null;
        
        // When soap:body lists parts, only those names are let through; with no parts attribute,
        // every part qualifies.
        if (inputParts != null) {
          inputSet = new JTreeSet();
          JStringTokenizer st = new JStringTokenizer(inputParts, " ");
          
          while (st.HasMoreTokens()) {
            String part = st.NextToken();
            inputSet.Add(part);
          }
        }

        //if a parameterOrder, then use those parts, and in that order.
        //however still allow only those parts declared in the input list
        if (paramOrder != null) {
          // For example, with parameterOrder "b a c" and parts "a b", the result is b then a.
          // Names that are not in the message are dropped.
          JStringTokenizer st = new JStringTokenizer(paramOrder, " " );
          
          while(st.HasMoreTokens()) {
            String partName = st.NextToken();
            
            //if input list speficied, then check to see if this par is in th input
            if (inputSet != null && !inputSet.Contains(partName)) 
              continue;

            Part part = message.GetPart(partName);
            
            if (part != null) {
              BodyParts.Add(part);
            }
          }
        }
        else {
          //just iterate thru the message parts,but make sure they're only
          // part of the input. Should be in the same order as the message parts.
          IJIterator it = message.GetParts().Iterator();

          // Without parameterOrder, message parts a, b, c filtered by parts "c a" yield a then c,
          // keeping the message order.
          while(it.HasNext()) {
            Part part = (Part) it.Next();
            if (inputSet != null && !inputSet.Contains(part.GetName())) 
              continue;
            
            BodyParts.Add(part);
          }
        }
      }

      return BodyParts;
    }
    /// <summary>
    /// If a body exists but its use attribute was invalid, GetUse returns null and that null is
    /// passed on rather than replaced by encoded.
    /// </summary>
    public virtual SOAPBody.Use GetInputBodyUse() {
      SOAPBody body=GetInputBody();
      if(body!=null) {
        return body.GetUse();
      }

      // Undocumented behavior of Web Service Studio:
      // if there is no soap:body element in the input, then it implies
      // use="encoded".
      return SOAPBody.Use.ENCODED;
    }

    private String GetInputPartsString() {
      SOAPBody body=GetInputBody();
      if(body!=null) {
        return body.GetParts();
      }
      return null;
    }

    /// <summary>
    /// Only a found body is cached. When the input phase has no soap:body, or no phase matches the
    /// input, null is returned and the search runs again on the next call.
    /// </summary>
    private SOAPBody GetInputBody() {
      if(InputBody==null) {
        IJIterator it=Phases.Iterator();
        while(it.HasNext()) {
          SOAPPhase phase=(SOAPPhase) it.Next();
          // Phases are matched to the operation's input by reference.
          if(phase.GetPhase()==GetOperation().GetInput()) {
            SOAPBody body=phase.GetSOAPBody();
            if(body!=null) {
              InputBody=body;
              return InputBody;
            }
            else {
              // Undocumented behavor of Web Service Studio:
              // if there is no soap:body element inside the input element,
              // then there is no InputBody.
              return null;
            }
          }
        }
      }
      return InputBody;
    }
  }
}
