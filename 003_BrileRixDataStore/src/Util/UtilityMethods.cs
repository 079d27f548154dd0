/*
 * Static helpers: a literal text replacement, and a UDP query that asks a host for the TCP port of
 * a named instance by reading it from the reply text.
 */
using System;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Framework;
using BrileRix.Util.Text;
using BrileRix.DataStore.Broker;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Domains.Impl;

using System.Text;
using System.Net;
using System.Net.Sockets;

namespace BrileRix.DataStore.Util
{
    public class UtilityMethods
    {
        public static String ReplaceAll(String source, String oldValue, String newValue)
        {
            // String.Replace matches the text literally, not as a regular expression, and replaces
            // every occurrence.
            return source.Replace(oldValue,newValue);
        }

        public static String GetPortFromInstance(String host, String instance, JPrintStream pout)
        {
            UdpClient sender = new UdpClient(host, 1434);

            byte[] message = Encoding.ASCII.GetBytes("x" + instance);
            // The placeholder first character is overwritten with a byte of value 4, leaving the
            // ASCII instance name after it.
            message[0] = 4;
            sender.Send(message, message.Length);
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            // Receive blocks until a datagram arrives, and ep is filled with the sender's address.
            byte[] received = sender.Receive(ref ep);


            // The first three bytes of the reply are skipped and the rest is read as ASCII text.
            String resp = Encoding.ASCII.GetString(received, 3, received.Length - 3);
            int start = 0;
            // Moves past the first eight semicolons, and the search for "tcp;" starts from there.
            for (int i = 0; i < 8; i++)
            {
                start = resp.IndexOf(';', start);
                start++;
            }
            start = resp.IndexOf("tcp;", start);

            if (start == -1)
            {
                pout.Println("### Failed to get the tcp port from the host: " + resp);
                return null;
            }

            start = start + 4;
            int end = resp.IndexOf(';', start);
            // For text ending "...;tcp;5000;" the port is "5000", the characters between "tcp;"
            // and the next semicolon.
            String port = resp.Substring(start, (end) - (start));

            return port;
        }


        public static bool CheckConnection(String driver, String user, String pwd, String url, JPrintStream pout)
        {
            return false;
        }


        public static int StartInternalDB(String dbpath, int port)
        {
            throw new System.NotSupportedException();
        }
    }
}
