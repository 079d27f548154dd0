/*
 * An exception for timer errors that carries either a ready-made text or a message id with
 * parameters. For an id-based exception, the Message property looks up the id in the package's
 * Errors text manager and formats it with those parameters each time it is read.
 */
using System;


namespace BrileRix.Timerutil
{
    [Serializable]
    public class AgentTimerException : SystemException
    {
        /// <summary>
        /// A non-null cause adds its message to mess, but the cause is not kept as the inner
        /// exception. Because the message id stays null, Message returns this combined text.
        /// </summary>
        public AgentTimerException(string mess, System.Exception t)
            : base(t == null ? mess : BrileRix.Framework.Support.ToString(mess) + BrileRix.Framework.Support.ToString(t.Message))
        {
            _AP_Init();
        }
        
        private string MMessId;

        private object[] MParams;

        /// <summary>
        /// Creates the exception from a message ID and optional message parameters.
        /// </summary>
        public AgentTimerException(string messId, object[] @params)
        {
            _AP_Init();
            if (messId == null)
            {
                throw new System.ArgumentException("null argument in AgentTimerException constructor");
            }
            
            // An empty array replaces null, so this constructor never stores null parameters.
            if (@params == null)
            {
                @params = new object[0];
            }
            
            MMessId = messId;
            MParams = @params;
        }
        
        public virtual string GetMessageId()
        {
            return MMessId;
        }
        
        public virtual object[] GetMessageParams()
        {
            return MParams;
        }

        private static BrileRix.Util.Text.TextManager SErrors;
        
        /// <summary>
        /// Uses the Errors TextManager to produce the localized message
        /// from the message ID and message parameters.
        /// </summary>
        public override string Message
        {
            get
            {
                if (MMessId == null)
                {
                    return base.Message;
                }
                return SErrors.GetFormatted(MMessId, MParams);
            }
        }

        /// <summary>
        /// Loaded once when the type is first used, from the package's shared Errors manager.
        /// </summary>
        static AgentTimerException()
        {
            SErrors = Package.Errors;
        }

        private void _AP_Init()
        {
            MMessId = null;
            MParams = null;
        }
    }
}
