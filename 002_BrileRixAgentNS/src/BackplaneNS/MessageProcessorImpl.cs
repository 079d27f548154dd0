/*
 * Base message processor that holds one request/response pair and checks a state field before each
 * step, throwing InvalidOperationException when a call arrives in the wrong state. ProcessRequest
 * stores the listener's request and response only in NEED_REQUEST, ProcessResponse swaps in a
 * sender response only in NEED_RESPONSE, and ReportEndTime is accepted only in MUST_FORWARD. None
 * of these methods changes the state, so each returns the value it checked. Moving data to and
 * from a Context is handed to a replaceable converter, which defaults to XMLConverter.Instance.
 */
using System ;

using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework;
using BrileRix.Protocol.Mime;
using BrileRix.Xmlaccess;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Service;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.AgentNS.BackplaneNS.Messaging;

namespace BrileRix.AgentNS.BackplaneNS {
public class MessageProcessorImpl : AgentMessageProcessor, MessageProcessor {

    static readonly string CLASS_NAME =
        Support.ToString ("com.brilerix.agent.backplane") + ".MessageProcessorImpl";
    /// <summary>
    /// Source of the localized texts for the state exceptions.
    /// </summary>
    static readonly TextManager TxtMgr = Package.Errors;

    protected internal MessageProcessorState M_state;
    protected internal RequestMessage        M_request;
    protected internal ResponseMessage       M_response;
    protected internal MessageTransactionState M_tranState;
    protected internal MessageConverter      M_converter;

    protected internal MessageProcessorImpl ()
    {
        // A new processor waits for a request, so GetRequest and GetResponse throw until the state
        // moves on.
        M_state     = MessageProcessorState.NEED_REQUEST;
        // COMMIT is the only transaction state set here, so GetTransactionState returns it unless
        // the field is reassigned.
        M_tranState = MessageTransactionState.COMMIT;
        M_converter = XMLConverter.Instance;
    }

    public virtual MessageProcessorState GetState ()
        { return M_state ; }

    public virtual MessageTransactionState GetTransactionState ()
        { return M_tranState ; }

    public virtual RequestMessage  GetRequest ()
    {
        // In NEED_REQUEST the request field is still unset, so access is refused rather than
        // returning it.
        if (M_state == MessageProcessorState.NEED_REQUEST)
           InIllegalState ("getRequest") ;
        
        return M_request ;
    }

    /// <summary>
    /// Always throws, so callers treat a call to it as the end of the method.
    /// </summary>
    protected internal virtual void InIllegalState (String method)
    {
        throw new InvalidOperationException (
        	TxtMgr.GetFormatted ("msg-proc-bad-state", 
        	                        M_state, 
        	                        method)) ;
    }

    /// <summary>
    /// The message names the actual state, the expected one and the method, e.g. NEED_RESPONSE,
    /// NEED_REQUEST, "processRequest".
    /// </summary>
    protected internal virtual void UnexpectedState (
    	MessageProcessorState       expected,
        String                      method)
    {
        throw new InvalidOperationException (
        	TxtMgr.GetFormatted ("msg-proc-unexpected-state",
        	                        M_state,
        	                        expected,
        	                        method)) ;
    }

    public virtual ResponseMessage GetResponse ()
    {
        if (M_state == MessageProcessorState.NEED_REQUEST)
            InIllegalState ("getResponse") ;

        return M_response ;
    }

    public virtual MessageProcessorState 
            ProcessRequest (ListenerRequestMessage  request,
                            ListenerResponseMessage response)
    {
        // Since this method leaves the state at NEED_REQUEST, a second call here is accepted and
        // overwrites the stored pair.
        if (M_state != MessageProcessorState.NEED_REQUEST)
            UnexpectedState (MessageProcessorState.NEED_REQUEST, "processRequest") ;

        M_request  = request ;
        M_response = response ;

        return M_state ;
    }

    public virtual MessageProcessorState ProcessResponse (
                                         SenderResponseMessage response)
    {
        if (M_state != MessageProcessorState.NEED_RESPONSE)
            UnexpectedState (MessageProcessorState.NEED_RESPONSE, "processResponse") ;
        
        // Replaces the listener response, so later ResponseToContext and ContextToResponse calls
        // use the sender's reply.
        M_response = response ;
        
        return M_state ;
    }
    
    public virtual MessageProcessorState 
            ReportEndTime (long endTime)
    {
        if (M_state != MessageProcessorState.MUST_FORWARD)
            UnexpectedState (MessageProcessorState.MUST_FORWARD, "reportEndTime") ;

        return M_state ;
    }

    protected internal virtual void SetResponseToFault (DocumentInstance doc)
    {
        // Needs a response already stored, which means ProcessRequest must have been called first.
        MessageContent mc = M_response.GetMessageContent() ;

        try {
            mc.SetDocumentContent (doc) ;

            MimeType type = new MimeType ("text/xml") ;
            // The document's encoding is applied to the text/xml type before the response's media
            // type is set.
            MessageUtils.UpdateExternalEncoding (type,
                        doc.GetEncoding()) ;
            M_response.SetMediaType (type) ;
            // The raw bytes are set from the document's source after the document content, so both
            // forms of the content come from the same document.
            mc.SetBytesContent (doc.GetSource()) ;
        }
        catch (MessageConversionException e) {
            // Conversion and MIME type failures are both rethrown as InvalidOperationException
            // with the cause's text appended.
            throw new InvalidOperationException (
                        "Can't set the content of the response message:\n"
                        + Support.ToString (e)) ;
        }
        catch (MimeTypeFormatException e) {
            throw new InvalidOperationException (
                        "Can't set a MimeType to text/xml :"
                        + Support.ToString (e)) ;
        }
    }

    public virtual void SetMessageConverter (MessageConverter converter)
    {
        // Rejecting null keeps the four Context methods below from calling through a null
        // converter.
        if (converter == null) {
            throw new ArgumentException 
            	("Illegal null argument to MessageProcessorImpl.setMessageConverter.") ;
        }
        else
            M_converter = converter ;
    }

    public virtual MessageConverter GetMessageConverter ()
        { return M_converter ; }

    /// <summary>
    /// Uses whatever request is stored; before ProcessRequest that is still null.
    /// </summary>
    public virtual void RequestToContext (Context ctx) 
        { M_converter . RequestToContext (M_request, ctx) ; }

    public virtual void ContextToRequest (Context ctx) 
        { M_converter . ContextToRequest (ctx, M_request) ; }

    public virtual void ResponseToContext (Context ctx) 
        { M_converter . ResponseToContext (M_response, ctx) ; }

    public virtual void ContextToResponse (Context ctx) 
        { M_converter . ContextToResponse (ctx, M_response) ; }

}

}
