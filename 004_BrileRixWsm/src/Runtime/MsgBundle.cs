namespace BrileRix.Wsm.Runtime
{
    using System;
    using BrileRix.Xmlaccess;


    /// <summary>Container that combines messages and its header context into a single object</summary>
    public class MsgBundle
    {
        private DocumentInstance MMsgDocument;
        private long MMsgArrTime;
        private String MMsgLogAddr;

        /// <summary>The sender of the message.</summary>
        private String MSender;

        /// <summary>True if the message is a SOAP fault</summary>
        private bool MIsFault;

        public MsgBundle( DocumentInstance document, long arrTime, String logAddr )
        {
            _AP_Init();
            MMsgDocument = document;
            MMsgArrTime = arrTime;
            MMsgLogAddr = logAddr;
        }

        public MsgBundle()
        {
            _AP_Init();
        }

        /// <summary>Get the sender of the tagged message.
        /// </summary>
        /// <returns>the sender of the message</returns>
        public virtual String GetSender()
        {
            return MSender;
        }

        /// <summary>Set the sender.
        /// </summary>
        /// <param name="sender">the sender to set
        /// </param>
        public virtual void SetSender( String sender )
        {
            MSender = sender;
        }

        public virtual DocumentInstance GetMsgDocument()
        {
            return MMsgDocument;
        }

        public virtual long GetMsgArrTime()
        {
            return MMsgArrTime;
        }

        public virtual String GetMsgLogAddr()
        {
            return MMsgLogAddr;
        }

        public virtual void SetMsgDocument( DocumentInstance msgDocument )
        {
            MMsgDocument = msgDocument;
        }

        public virtual void SetMsgArrTime( long msgArrTime )
        {
            MMsgArrTime = msgArrTime;
        }

        public virtual void SetMsgLogAddr( String msgLogAddr )
        {
            MMsgLogAddr = msgLogAddr;
        }

        /// <summary>Gets whether this message is a fault</summary>
        /// <returns>
        ///  true if the message is a FaultMessage, false otherwise
        /// </returns>
        public virtual bool IsFault()
        {
            return MIsFault;
        }

        /// <summary>Sets whether this message is a fault</summary>
        public virtual void SetFault( bool fault )
        {
            MIsFault = fault;
        }

        private void _AP_Init()
        {
            MMsgDocument = null;
            MMsgArrTime = 0L;
            MMsgLogAddr = null;
            MSender = null;
            MIsFault = false;
        }
    }
}
