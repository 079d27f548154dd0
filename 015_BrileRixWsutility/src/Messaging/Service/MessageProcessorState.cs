using BrileRix.Framework;
using BrileRix.Logging;

namespace BrileRix.Wsutility.Messaging.Service
{
    /// <summary>
    /// An <see cref="MessageProcessor">message service processor</see>
    /// <see cref="MessageProcessorState">state</see> machine state value
    /// for inter-operable intra-module messages via a
    /// <see cref="MessageProcessorState">message service</see>.
    /// </summary>
    /// <remarks>
    /// This multi-value class provides the following options:<br/>
    /// <ul type='disc'>
    /// <li><see cref="NEED_REQUEST">NEED_REQUEST</see></li>
    /// <li><see cref="NEED_RESPONSE">NEED_RESPONSE</see></li>
    /// <li><see cref="MUST_FORWARD">MUST_FORWARD</see></li>
    /// <li><see cref="DONE">DONE</see></li>
    /// </ul>
    /// </remarks>
    public class MessageProcessorState
    {
        /// <summary>
        /// Each state is a single shared instance with a private constructor, so states are
        /// compared by reference.
        /// </summary>
        public readonly static MessageProcessorState NEED_REQUEST   = new MessageProcessorState("NEED REQUEST");
        public readonly static MessageProcessorState NEED_RESPONSE  = new MessageProcessorState("NEED RESPONSE");
        public readonly static MessageProcessorState MUST_FORWARD   = new MessageProcessorState("MUST FORWARD");
        public readonly static MessageProcessorState DONE           = new MessageProcessorState("DONE");

        private const string CLASS = "MessageProcessorState";

        private string M_name;

        private MessageProcessorState(string name)
        {
            M_name = name;
        }

        /// <summary>
        /// Gives the class name and state name, for diagnostic messages such as the one in
        /// TestMessageProcessor.ReportEndTime.
        /// </summary>
        public override string ToString()
        {
            return Support.ToString(CLASS) + ": name=" + Support.ToString(M_name);
        }
    }
}
