using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Packagings
{
    /// <summary>
    /// An implementation of <see cref="PackagingProtocol">packaging protocol</see>
    /// that follows the <see cref="NullPackagingProtocol">null object pattern</see>,
    /// where all the methods do nothing and return null.
    /// </summary>
    public class NullPackagingProtocol : PackagingProtocol
    { 
        /// <summary>
        /// A single shared instance; the class holds no state.
        /// </summary>
        public static readonly NullPackagingProtocol INSTANCE = new NullPackagingProtocol();

        public virtual string GetName()
        {
            return "null packaging";
        }

        public virtual PackagingProtocol Match(Messages.Message message)
        {
            // Null means "no match", so PackagingFactory moves on to the next registered protocol.
            return null;
        }

        public virtual PackagingProtocol Match(MimeType type)
        {
            return null;
        }

        /// <summary>
        /// Callers of Unpack and Coerce must handle a null part list.
        /// </summary>
        public virtual MessagePartList Unpack(Messages.Message message)
        {
            return null;
        }

        public virtual MessagePartList Coerce(MessagePartList existing)
        {
            return null;
        }
    }
}
