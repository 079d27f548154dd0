using BrileRix.Framework;
using BrileRix.Logging;

namespace BrileRix.Wsutility.Messaging.Service
{
    /// <summary>
    /// An <see cref="MessageProcessor">message service processor</see>
    /// <see cref="MessageTransactionState">state</see> machine state value
    /// for inter-operable intra-module messages via a
    /// <see cref="MessageTransactionState">message service</see>.
    /// </summary>
    /// <remarks>
    /// This multi-value class provides the following options:<br/>
    /// <ul type='disc'>
    /// <li><see cref="COMMIT">COMMIT</see></li>
    /// <li><see cref="ROLLBACK">ROLLBACK</see></li>
    /// </ul>
    /// </remarks>
    public class MessageTransactionState
    {
        /// <summary>
        /// Two shared instances with a private constructor; compare them by reference.
        /// </summary>
        public readonly static MessageTransactionState COMMIT   = new MessageTransactionState("COMMIT");
        public readonly static MessageTransactionState ROLLBACK = new MessageTransactionState("ROLLBACK");

        private const string CLASS = "MessageTransactionState";

        private string M_name;

        private MessageTransactionState(string name)
        {
            M_name = name;
        }

        public override string ToString()
        {
            return Support.ToString(CLASS) + ": name=" + Support.ToString(M_name);
        }
    }
}
