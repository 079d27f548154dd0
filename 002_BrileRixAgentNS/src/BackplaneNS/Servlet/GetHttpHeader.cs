using System.Xml;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.AgentNS.BackplaneNS.Servlet {
// CR34843 : Target Path to Http Headers and Query Query Parameters
    /**
     * An intrinsic function to get an HTTP header from the request.
     * The header name is the argument and the header value is the
     * return value.
     */
public class GetHttpHeader
    : FunctionDescriptor, FunctionExecutor
{
    private const string NAME = "GetHttpHeader";
    private const string DESC = "Returns the value of an Http header.";


    /** Indicates whether this function has been loaded. */
    private static bool M_loaded = false;
    private static readonly TextManager TxtMgr = Package.Errors;

    /** This is a function collection class. It will not be instantiated */
    private GetHttpHeader() {
    }


    /// <summary>
    /// The lock makes installation happen once, even when several threads load at the same moment.
    /// </summary>
    internal static void LoadFunction() {
        lock (typeof(GetHttpHeader)) {
            if (!M_loaded) {
                GetHttpHeader f = new GetHttpHeader();
                FunctionManager.InstallFunction(f, f);

                M_loaded = true;
            }
        }
    }

    /* Implementation of FunctionDescriptor. */
    /* See inherited javadoc. */
    public virtual string GetName() {
        return NAME;
    }


    /* See inherited javadoc. */
    public virtual string GetURI() {
        return "http://namespace.brilerix.com/amf";
    }

    /* See inherited javadoc. */
    public virtual string GetDescription() {
        return DESC;
    }

    /* See inherited javadoc. */
    public virtual bool CurrentNodeIsDefaultArg() {
        return false;
    }

    /* See inherited javadoc. */
    public virtual int GetMinArgs() {
        return 1;
    }

    /* See inherited javadoc. */
    public virtual int GetMaxArgs() {
        return 1;
    }

    /* See inherited javadoc. */
    public virtual int GetReturnType() {
        // Return type code matching the string created in Execute.
        return 3;
    }

    /* Implementation of FunctionExecutor. */
    /* See inherited javadoc. */
    public virtual XPathObject Execute(XPathObject[] @params, DocumentFinder finder) {
        // Only works while a request is being processed; any other owner, a missing request or a
        // non-HTTP request throws.
        object owner = finder.GetOwner();
        if (!(owner is Context)) {
            throw new System.Xml.Xsl.XsltException(
                    TxtMgr.GetFormatted("finder-not-context", null));
        }
        Context ctx = (Context) owner;
        RequestMessage request = ctx.GetRequestMessage();
        if (request == null) {
            throw new System.Xml.Xsl.XsltException(
                    TxtMgr.GetFormatted("request-null", null));
        }
        if (!(request is HttpRequestMessage)) {
            throw new System.Xml.Xsl.XsltException(
                    TxtMgr.GetFormatted("request-not-http", null));
        }
        string headerName = @params[0].AsString();
        string headerValue = null;
        headerValue = request.GetMessageHeader(headerName);
        // A header that is not present gives an empty string, so callers cannot tell it apart from
        // an empty header.
        if (headerValue == null) {
            headerValue = "";
        }
        return XPathObjectFactory.Create(headerValue);
    }
}
}
