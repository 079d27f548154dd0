using System;
using System.Xml;
using System.Xml.Xsl;
using BrileRix.Util;
using BrileRix.Framework;
using BrileRix.Logging;

using BrileRix.DOM;

using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Wsutility.Wsdl;

using BrileRix.AgentNS.Transform;

namespace BrileRix.AgentNS.Redirect
{
 /**
  * An action which handles sending a SOAP message to a target.
  * <p>Unlike <tt>RedirectAction</tt>, which attempts to provide
  * transparency, this action does not necessarily 'look' like its
  * target -- its just something that happens to send messages.</p>
  * <p>Currently, this action only uses SOAP.</p>
  *
  * @version $Date: 2003-11-06 12:09:04 -0800 (Thu, 06 Nov 2003) $, $Revision: 47187 $
  */
 public class SendAction : SendingActionBase
 {
  private static readonly String CLASS_NAME
   = "com.brilerix.agent.redirect" +
      (".SendAction");
  private static Logger Logger = Logger.GetLogger( CLASS_NAME );

  private static TextManager Errors = Package.Errors;

  private InputSelector InputSelector;
  private OutputSelector OutputSelector;
  private AttachmentControl AttachmentControl;

  /**
   * Create a new action which handles a send.
   *
   * <p>Actions are added to an agent via the ConfigTable,
   * which handles the details of this constructor.</p>
   *
   * @param conf configuration being processed
   * @param root root node of the configuration definition
   */
  public SendAction(AgentConfig conf, XmlNode root)
      :base(conf, root)
   {
    // A reference defines nothing itself; its settings come from the definition it resolves to, so
    // only a full definition is configured here.
    if (! IsAnyReference())
     {
      Configure(conf, root);
     }
   }

  public override String GetSynopsis()
   {
    if (IsAnyReference())
     {
      // A reference reports the synopsis of the definition it points at.
      return Resolve().GetSynopsis();
     }
    else
     {
      return ("send to " + Support.ToString(M_target.GetSynopsis()));
     }
   }

  public override Action.Result Notify(Context ctx)
   {
     // LOGIC NOTE: if either GetWebServiceClientOrFault() or
     // GetSessionOrFault() get an exception while processing,
     // it gets added to their context, and we get a null result.
     // On the other hand, if everything works fine but no session
     // or client are found, again, we just get a null result.

     WebServiceClient client =
      GetWebServiceClientOrFault(ctx, this);

     // The session is looked up even when the client is null, so both lookups can add faults to
     // the context.
     HTTPSession session = GetSessionOrFault(ctx, this);

     if( (client == null) || (session == null) )
      {
       // Either lookup failing already added its fault or found nothing, so only the result code
       // is returned.
       return Action.Result.PROCESSING_FAULT;
      }


     XmlNode resultNode = null;
     DocumentInstance doc = null;

     try {
      // An empty selection is turned into a fault document that still goes through the output and
      // fault check below.
      resultNode = InputSelector.Evaluate(ctx);
     }
     catch(EmptyResultException ex)
      {
       doc =
        ctx.BuildFault("Client.InvalidAction",
                       ex,
                       "Input selector in send action generated " +
                       "empty result.",
                       null);
      }
     catch(XsltException ex)
      {
       // Other XSLT errors stop the action at once.
       return ctx.SetProcessingFault(this,
                                     "Server.UnexpectedException",
                                     ex,
                                     "Input selector in send action " +
                                     "generated unexpected error.",
                                     null);
      }

     if(resultNode != null)
      {
       WSMessage message;
       try {
        // get attachment info

        // note this cast isn't really kosher, but we don't have
        // to worry because by requiring you to use the
        // WebServiceClient factory to get a WebServiceClient,
        // we can guarantee that you'll get instance of some subclass of
        // SOAPClient. So we can cast here without fear of
        // an InvalidCastException.

        message = ((SOAPClient) client).CreateMessage(session);

        // The message body is the selected node, not a copy of the whole request.
        message.SetContentNode(resultNode);

        message.SetAttachments(AttachmentControl.GetRequestAttachments(ctx));
       }
       catch(Exception ex)
        {
         return ctx.SetProcessingFault(this,
                                       "Server.UnexpectedException",
                                       ex,
                                       "Error creating request message for " +
                                       "a send.",
                                       null);
        }

       try {
        // A broker failure becomes a fault document that is stored as output, while any other
        // exception ends the action.
        message = ((SOAPClient) client).Call(session, message);
       }
       catch(SOAPBrokerException ex) {
        message = null;
        doc = ctx.BuildFault("Server.MessagingFailure",
                             ex,
                             "Error sending to web service at {0}.",
                             ((SOAPClient) client).GetURI() );
       }
       catch(Exception ex)
        {
         return ctx.SetProcessingFault(this,
                                       "Server.UnexpectedException",
                                       ex,
                                       "Unexpected error sending to web " +
                                       "service at {0}.",
                                       ((SOAPClient) client).GetURI());
        }

       if(message != null)
        {
         try {
          // The reply document and its attachments are both taken only when a reply message
          // exists.
          doc = message.GetContentDocumentOrFault();
          AttachmentControl.SetResponseAttachments(ctx,
                                                   message.GetAttachments());
         }
         catch(Exception ex)
          {
           return ctx.SetProcessingFault(this,
                                         "Server.UnexpectedException",
                                         ex,
                                         "Error processing output for " +
                                         "a send.",
                                         null);
          }
        }
      }
     else
      {
       // A null selection without an exception only sets an error status; the action still
       // continues its phase.
       ctx.SetErrorStatus(this,
                          "Client.InvalidDocument",
                          null,
                          "Input expression for send action produced " +
                          "empty result.",
                          null);
      }

     // only write output if we actually got a result.
     if( doc != null )
      {
       // the output node is not required.
       try {
        // Output storage failures are swallowed, so a missing output location never stops the
        // action.
        OutputSelector.Store(ctx, doc);
       }
       catch(Exception ex)
        {
         // storing the output is optional; failures are ignored.
        }

       // A fault in the reply or a built fault document makes the action return a processing fault
       // after it has been stored.
       if( CheckForFault(ctx, doc) == false )
        {
         return Action.Result.PROCESSING_FAULT;
        }
      }

     return Action.Result.CONTINUE_PHASE;
    }

  /*=============================================================*
   * Private Methods                                             *
   *=============================================================*/
  /**
   * Initialize configuration from the DOM tree.
   *
   * <p>This routine handles configuration of a new send action
   * by parsing the XML definition that is passed to it.</p>
   *
   * @param conf configuration we're building
   * @param root root element for our configuration
   */
  protected internal virtual void Configure(AgentConfig conf, XmlNode root)
   {
    String childName;

    // The cast fails for a non-element node before the name check runs.
    XmlElement rootElement = (XmlElement)root;

    if(!BrileRix.Xmlaccess.Xml.DOM.IsNodeNamed(rootElement,
                            "http://namespace.brilerix.com/amf",
                            "send"))
     {
      // A wrongly named root is reported and left unconfigured, with no defaults set.
      conf.ReportError(AgentConfig_Constants.ERROR,
                       root,
                       null,
                       Errors.GetString("invalid-config-tag-2"),
                       rootElement.Name, "ap:send");
      return;
     }

    XmlNode targetNode = null;
    XmlNode uriNode = null;
    XmlNode soapActionNode = null;

    XmlNode child = root.FirstChild;

    while(child != null)
     {
      // Only elements in the amf namespace with a local name are handled; all other children are
      // ignored.
      if( ! (  ( NodeSupport.GetNodeType(child) != NodeSupport.ELEMENT_NODE ) ||
               ( ! ("http://namespace.brilerix.com/amf").Equals(
                     NodeSupport.GetNamespaceURI(child)) )              ||
               ( (childName = child.LocalName) == null)               ) )
      {

       // handle all the different inputs, output, and transform methods we support
       if ( childName.Equals( "input" ) )
        {
         // When several input elements appear, the last one wins; the same holds for the output
         // elements.
         InputSelector = new InputSelector( conf, child );
        }
       else if ( childName.Equals( "inputNode" ) )
        {
         InputSelector = new InputSelector( TransformFacility.NewXPath(conf, (XmlElement)child) );
        }
       else if ( childName.Equals( "inputDoc" ) )
        {
         String name = conf.GetRequiredText( child, "context document to use as input" );
         // A missing name has already been reported by GetRequiredText, so the selector stays
         // unset and the default applies.
         if ( name != null )
          {
           InputSelector = new InputSelector( name );
          }
        }
       // handle all the different target/type configurations we support
       else if ( childName.Equals( "target" ) )
        {
         targetNode = child;
        }
       else if ( childName.Equals( "uri" ) )
        {
         uriNode = child;
        }
       else if( childName.Equals( "soapAction" ) )
        {
         soapActionNode = child;
        }
       else if ( childName.Equals( "outputNode" ) )
        {
         OutputSelector = new OutputSelector( conf, child );
        }
       else if ( childName.Equals( "outputDoc" ) )
        {
         String name = conf.GetRequiredText( child,
                                             "context document to " +
                                             "use as an output location" );
         if ( name != null )
          {
           OutputSelector = new OutputSelector( name );
          }
        }
       else if ( childName.Equals( "output" ) )
        {
         OutputSelector = new OutputSelector( conf, child );
        }
       else if( childName.Equals("attachments") )
       {
        AttachmentControl = new AttachmentControl(conf, child);
       }
      }
      // Target, uri and soapAction nodes are only collected here and applied together once the
      // loop ends.
      child = child.NextSibling;
     }

    // configure target
    ConfigureDestination(conf, root, targetNode, uriNode, soapActionNode);

    // configure AttachmentControl
    if(AttachmentControl == null)
    {
     // Defaults are filled in after the loop, so they apply only when no element set a value.
     AttachmentControl = new AttachmentControl(conf, null);
    }

    // if no input was specified, use default of 'request'
    if ( InputSelector == null )
     {
      InputSelector = new InputSelector("request");
     }

    // if no output was specified, use default of 'response'
    if ( OutputSelector == null )
     {
      OutputSelector = new OutputSelector("response");
     }

    // log the new action

    Logger.Log(Level.FINE,
               "New send created: detination({0}), authnDef({1}), " +
               "inputSelector({2}), outputSelector({3})",
               WebServiceTarget.DescribeDestination(M_target),
               WebServiceTarget.DescribeAuthnDef(M_target),
               InputSelector == null ? "null" : InputSelector.ToString(),
               OutputSelector == null ? "null" : OutputSelector.ToString());

   }
 }
}
