/*
 * Builds SOAP envelope documents, mainly faults, on top of the XMLCreator text writer. SoapHeader
 * opens Envelope and Body and records the Envelope depth. SoapTrailer later closes everything down
 * to that depth, so the two must bracket each document, and anything written between them lands
 * inside Body. The SoapFault overloads first discard earlier output, then write faultcode and
 * faultstring and pass the exception to AddThrowableDetail, which nests exception data, and
 * recursively its inner causes, inside the detail element. The static factories and BeginSoapFault
 * variants build faults without an exception and leave the Fault element open for the trailer to
 * close.
 */
using System;

using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework;

namespace BrileRix.Xmlaccess.Soap;

public class SOAPCreator : XMLCreator {
	public SOAPCreator() {
	}

	public virtual void SoapHeader() {
		// On a fresh or reset creator Envelope begins on an empty stack, so the stored depth is 1;
		// beginning Body then flushes Envelope onto the stack and returns 2.
		EnvelopeDepth = BeginElement(Envelope);
		BeginElement(Body);
	}

	public virtual void SoapTrailer() {
		// EndElement(depth) closes every element at or below the Envelope's depth, so Body, Fault
		// and any detail left open are closed here too; e.g. after CreateFaultDetail writes detail
		// text, Envelope, Body, Fault and detail are open and four end tags are written.
		EndElement(EnvelopeDepth);
	}

	public virtual void SoapFault(QName faultCode, String faultString, Exception t) {
		// Reset discards what was already written, so the fault replaces earlier output in this
		// creator instead of being appended to it.
		Reset();
		SoapHeader();
		BeginElement(Fault);
		WriteQNameElement("faultcode", null, faultCode);
		BeginElement(Faultstring);
		WriteText(faultString);
		EndElement();
		// Passing true repeats the fault code and string inside the detail when t is a
		// FaultConvertable; with a null t no detail element is written at all.
		AddThrowableDetail(t, Faultdetail, true);
		SoapTrailer();
	}

	public virtual void SoapFault(String faultCode, String faultString, Exception t) {
		SoapFault(QName.SoapFaultQName(faultCode), faultString, t);
	}

	/// <summary>
	/// Writes detailElm, then ap:faultException holding optional ap:faultcode and ap:faultstring,
	/// then ap:exceptionString, ap:stackTrace and a nested ap:cause built by recursing on the inner
	/// exception; the recursion stops at the first null inner exception because of the early
	/// return.
	/// </summary>
	private void AddThrowableDetail(Exception t, XMLElm detailElm, bool addTopLevelInfo) {
		if (t == null)
			return;

        BeginElement(detailElm);
		BeginElement("ap:faultException");
		AddAttr("xmlns:ap", "http://namespace.brilerix.com/amf");

		// addTopLevelInfo is false only when the caller already wrote this exception's code and
		// string at the Fault level; nested causes pass true, so each cause carries its own.
		if (addTopLevelInfo && t is FaultConvertable) {
			FaultConvertable ft = (FaultConvertable)t;
			WriteQNameElement("ap:faultcode", null, ft.GetFaultCode());
			BeginElement("ap:faultstring");
            WriteText(ft.GetFaultString());
            EndElement();
		}

		BeginElement("ap:exceptionString");
		AddAttr("xmlns:ap", "http://namespace.brilerix.com/amf");
        WriteText(BrileRix.Util.PlatformObjectUtil.ToString(t));
		EndElement();

		BeginElement("ap:stackTrace");
		AddAttr("xmlns:ap", "http://namespace.brilerix.com/amf");
        WriteText(BrileRix.Util.StackTrace.GetStackTrace(t));
        EndElement();

		// The cause is written before ap:faultException is closed, so each inner exception nests
		// one level deeper than the one wrapping it.
		if (t is BrileRix.Framework.Misc.JThrowableWithCauseIntf) {
            BrileRix.Framework.Misc.JThrowableWithCauseIntf htc = (BrileRix.Framework.Misc.JThrowableWithCauseIntf)t;
            AddThrowableDetail(htc.InnerException, Faultcause, true);
        }

		// Closes ap:faultException; AddFaultDetailInfo then writes directly into detailElm, after
		// the exception data and any causes.
		EndElement();
		if (t is FaultConvertable) {
			FaultConvertable ft = (FaultConvertable)t;
			ft.AddFaultDetailInfo(this);
		}
		EndElement();
	}

	public virtual void SoapFault(FaultConvertable t) {
		Reset();
		SoapHeader();
		BeginElement(Fault);
		WriteQNameElement("faultcode", null, t.GetFaultCode());
		BeginElement(Faultstring);
		WriteText(t.GetFaultString());
		EndElement();
		// The cast requires t to also be an Exception; false avoids repeating the code and string
		// already written at the Fault level.
		AddThrowableDetail((Exception)t, Faultdetail, false);
		SoapTrailer();
	}

	/// <summary>
	/// Must be called while an element is still pending, right after BeginElement, because AddAttr
	/// throws when there is no current element; all four attributes go on that one element.
	/// </summary>
	public virtual void AddSOAPEncoding() {
		AddAttr("xmlns:soapenc", "http://schemas.xmlsoap.org/soap/encoding/");
		AddAttr("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
		AddAttr("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
		AddAttr("soap:encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/");
	}

	/// <summary>
	/// Writes a complete element carrying the SOAP string type attribute; WriteText escapes the
	/// value, and a null value yields an empty element because AppendString skips null.
	/// </summary>
	public virtual void CreateString(String name, String value) {
		BeginElement(name);
		AddAttr(SOAP.XSI_TYPE, SOAP.XSD_STRING);
		WriteText(value);
		EndElement();
	}
    public static SOAPCreator CreateFault(QName code, String reason) {
        return CreateFaultDetail(code, reason, null);
    }

    public static SOAPCreator CreateFault(String code, String reason) {
        return CreateFault(QName.SoapFaultQName(code), reason);
    }

    /// <summary>
    /// Unlike SoapFault this uses a new creator, so the output starts with the XML declaration
    /// written by the constructor; no actor is ever written here.
    /// </summary>
    public static SOAPCreator CreateFaultDetail(QName code, 
                                   String reason,
                                   String detail) {
        // Make a SOAPCreator.  Pump in the SOAP namespace outer elements and
        // the fault.

        SOAPCreator creator = new SOAPCreator();
        creator.SoapHeader();

        // With a detail, the detail element stays open so the text lands inside it; without one,
        // only Fault stays open. SoapTrailer closes whatever remains.
        if (detail != null) {
            creator.BeginSoapFaultDetail(code, reason, null);
            creator.WriteText(detail);
        } else
            creator.BeginSoapFault(code, reason, null);

        creator.SoapTrailer();

        return creator;
    }

    public static SOAPCreator CreateFaultDetail(String code, 
                                   String reason,
                                   String detail) {
        return CreateFaultDetail(QName.SoapFaultQName(code),
                                 reason, detail);
    }


    /// <summary>
    /// Leaves Fault open and returns its depth, so a caller can add children and close it later
    /// with EndElement(depth); faultstring and faultactor are written only when non-null.
    /// </summary>
    public virtual int BeginSoapFault(QName code, String @string, String actor) {
        int  depth = BeginElement(Fault);

        WriteQNameElement("faultcode", null, code);

        if (@string != null) {
            BeginElement(Faultstring);
            WriteText(@string);
            EndElement();
        }

        if (actor != null) {
            BeginElement(Faultactor);
            WriteText(actor);
            EndElement();
        }

        return depth;
    }

    public virtual int BeginSoapFault(String code, String @string, String actor) {
        return BeginSoapFault(QName.SoapFaultQName(code), @string, actor);
    }

    /**
     * Create a SOAP fault, and begin the detail element.
     */
    public virtual int BeginSoapFaultDetail(QName code, String @string, String actor) {
        // The returned depth is that of Fault, not detail, so EndElement(depth) closes both.
        int depth = BeginSoapFault(code, @string, actor);

        BeginElement(Faultdetail);
        return depth;
    }

    public virtual int BeginSoapFaultDetail(String code, String @string, String actor) {
        return BeginSoapFaultDetail(QName.SoapFaultQName(code), @string,
                                    actor);
    }

    /// <summary>
    /// Depth of the Envelope element, recorded by SoapHeader and used by SoapTrailer to close the
    /// whole document.
    /// </summary>
    private int EnvelopeDepth;

    public static String SOAPNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

    /// <summary>
    /// These element templates are static and shared by every creator, and BeginElement stores the
    /// instance itself as the current element, so calling AddAttr while one of them is pending
    /// changes it for all later output.
    /// </summary>
    private static XMLElm Envelope;
    private static XMLElm Body;
    private static XMLElm Fault;
    private static XMLElm Faultcode;
    private static XMLElm Faultstring;
    private static XMLElm Faultactor;
    private static XMLElm Faultdetail;
    private static XMLElm Faultcause;

    /// <summary>
    /// Only Envelope carries an attribute, the soap namespace declaration, which covers the soap:
    /// prefix of the Body and Fault inside it; ap:cause relies on the ap declaration of its
    /// enclosing ap:faultException.
    /// </summary>
    static SOAPCreator() {
        Envelope = new XMLElm("soap:Envelope");
        XMLNamespace ns = new XMLNamespace("soap", SOAPNamespace);
        Envelope.AddAttr(ns);
        Body = new XMLElm("soap:Body");
        Fault = new XMLElm("soap:Fault");
        Faultcode = new XMLElm("faultcode");
        Faultstring = new XMLElm("faultstring");
        Faultactor = new XMLElm("faultactor");
        Faultdetail = new XMLElm("detail");
        Faultcause = new XMLElm("ap:cause");
    }
}
