/*
 * Keeps a process-wide registry of packaging protocols, indexed both by name and in registration
 * order. Lookup by name is a direct map read. Lookup by message or by media type asks each
 * registered protocol in turn to match and stops at the first answer.
 */
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Wsutility.Messaging.Messages;

namespace BrileRix.Wsutility.Messaging.Packagings
{
    /// <summary>
    /// A class that right now is a placeholder for other factory classes to
    /// centralize the registration of appropriate <see cref="PackagingProtocol">packagings</see>.
    /// </summary>
    public sealed class PackagingFactory
    {
        private static readonly JHashMap S_byName = new JHashMap();
        private static readonly JArrayList S_list = new JArrayList();

        public static void Register(PackagingProtocol protocol)
        {
            // Registering two protocols with the same name replaces the name entry but keeps both
            // in the list, so both still take part in matching.
            S_byName.Put(protocol.GetName(), protocol);
            S_list.Add(protocol);
        }

        public static PackagingProtocol FindProtocolByName(string name)
        {
            PackagingProtocol protocol = (PackagingProtocol)S_byName.Get(name);
            return protocol;
        }

        public static PackagingProtocol FindProtocol(Messages.Message message)
        {
            PackagingProtocol match = null;

            // Earlier registrations win. The result is whatever Match returned, which need not be
            // the protocol itself, and it is null when no protocol matches.
            for (int i = 0, n = S_list.Size(); i < n; i++)
            {
                PackagingProtocol protocol = (PackagingProtocol)S_list.Get(i);
                match = protocol.Match(message);
                if (match != null)
                {
                    break;
                }
            }
            return match;
        }

        public static PackagingProtocol FindProtocol(MimeType type)
        {
            PackagingProtocol match = null;

            for (int i = 0, n = S_list.Size(); i < n; i++)
            {
                PackagingProtocol protocol = (PackagingProtocol)S_list.Get(i);
                match = protocol.Match(type);
                if (match != null)
                {
                    break;
                }
            }
            return match;
        }
    }
}
