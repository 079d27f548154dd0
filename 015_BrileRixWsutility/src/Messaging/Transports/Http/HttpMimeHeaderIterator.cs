/*
 * Filters a message's headers into a MIME view. Content-Encoding, Transfer-Encoding and any
 * MIME-Version header are skipped. Once the underlying headers run out, a single MIME-Version of
 * 1.0 is yielded as the last entry.
 */
using BrileRix.Framework.Lang;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Transports.Http
{
    public class HttpMimeHeaderIterator : MessageHeaderIterator
    {
        internal HttpMessage M_msg;
        internal MessageHeaderIterator M_iter;
        /// <summary>
        /// Guards the synthetic MIME-Version entry so that it is yielded only once.
        /// </summary>
        internal bool M_seenMimeVersion;
        internal string M_name;
        internal string M_value;

        public HttpMimeHeaderIterator(HttpMessage msg)
        {
            M_msg = msg;
            M_iter = M_msg.GetMessageHeaders();
        }

        public virtual bool Next()
        {
            if (M_iter != null)
            {
                for (;;)
                {
                    if (!M_iter.Next())
                    {
                        // Dropping the inner iterator and clearing the flag makes the recursive
                        // call yield the synthetic MIME-Version, even when the message had its
                        // own.
                        M_iter = null;
                        M_seenMimeVersion = false;
                        return Next();
                    }
                    string name = M_iter.Name();
                    if (StringSupport.EqualsIgnoreCase(HttpUtils.MIME_VERSION, name))
                    {
                        //this is a user supplied MIME version header, ignore
                        M_seenMimeVersion = true;
                    }
                    else if (HttpUtils.IsHeaderMimeCompliant(name))
                    {
                        break;
                    }
                }

                // Values are cached so that Name and Value stay stable until the next call.
                M_name = M_iter.Name();
                M_value = M_iter.Value();
                return true;
            }
            else if (!M_seenMimeVersion)
            {
                //catch when iter is null to forcefully end the iteration
                M_name = HttpUtils.MIME_VERSION;
                M_value = HttpUtils.VERSION_1;
                M_seenMimeVersion = true;
                return true;
            }
            else
            {
                // After the synthetic entry, every further call returns false.
                return false;
            }
        }

        public virtual string Name()
        {
            return M_name;
        }

        public virtual string Value()
        {
            return M_value;
        }
    }
}
