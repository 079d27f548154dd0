/*
 * Fills a context property by applying an XPath to a message document held by the application.
 * Evaluate derives, from its definition's operation context and phase, the name of the message
 * property holding that document, looks it up in the application, and sets this property's value
 * from the document when found. Otherwise the value stays as it was and only a FINER trace is
 * written.
 */
using System;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Wsm.Model;
using BrileRix.Wsm.Runtime;
namespace BrileRix.Wsm.Runtime {
    // Summary:
    //     This class models an XPath based context property whose value is taken
    //     from a message instance.
    //     
    //     //Instance Data//
    //     
    //     _none_
    public class XPathContextProperty : MsgCxtProperty
    {
        static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.runtime.XPathContextProperty");
        public XPathContextProperty(Application _app, ContextPropertyDef _cpDef) : 
                base(_app, _cpDef)
        {
        }
        public override void Evaluate()
        {
            if (Lgr.IsLoggable(Level.FINER))
            {
                Lgr.Finer(
                        ("Evaluate \'" + Support.ToString(GetQualifiedName()) + "\' using XPath \'" + 
                        Support.ToString(((XPathContextPropertyDef)CpDef).GetXPath())));
            }
            // This cast assumes CpDef is an XPathContextPropertyDef and throws
            // InvalidCastException otherwise.
            XPathContextPropertyDef doef = ((XPathContextPropertyDef)(CpDef));
            String propertyName = MsgCxtPropertyDef.GenMsgPropertyName(doef.GetWsocDef(), doef.GetPhase());
            MsgCxtProperty runtimeMsgCxtProp = ((MsgCxtProperty)App.GetContextProperty(propertyName));
            // A null lookup means no message for that phase is registered yet, so Evaluate can be
            // called again later.
            if ((runtimeMsgCxtProp != null))
            {
                this.SetValue(doef.GetValueFromMessage(runtimeMsgCxtProp.GetDocumentInstance()));
                if (Lgr.IsLoggable(Level.FINER))
                {
                    Lgr.Finer(
                            ("\'" + Support.ToString(GetQualifiedName()) + "\' evaluates to \'" + Support.ToString(GetValue()) + "\'"));
                }
            }
            else
            {
                if (Lgr.IsLoggable(Level.FINER))
                {
                    Lgr.Finer(
                            ("\'" + Support.ToString(GetQualifiedName()) + "\' can\'t be evaluated yet"));
                }
            }
        }
    }
}
