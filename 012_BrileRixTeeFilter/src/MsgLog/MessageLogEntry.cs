using System;
using System.Text;
using BrileRix.Framework.Util;

namespace BrileRix.MsgLog {
    /// <summary>
    /// One entry of a message log: its id, its type (REQUEST, RESPONSE or any other), its
    /// string properties and its data bytes. A request is its own exchange; a response belongs to
    /// the exchange of the request named by its ap:requestID property.
    /// </summary>
    public class MessageLogEntry {
        private String Id;
        private String Type;
        private IJMap Props;
        private byte[] Data;

        public MessageLogEntry(String id, String type, IJMap props, byte[] data) {
            Id = id;
            Type = type;
            Props = (props == null) ? new JHashMap() : props;
            Data = data;
        }

        public virtual String GetId() {
            return Id;
        }

        /// <summary>
        /// Named in lower case so that it does not hide Object.GetType.
        /// </summary>
        public virtual String getType() {
            return Type;
        }

        public virtual bool IsRequest() {
            return MessageLogConstants_Constants.REQUEST_ENTRY_TYPE.Equals(Type);
        }

        public virtual bool IsResponse() {
            return MessageLogConstants_Constants.RESPONSE_ENTRY_TYPE.Equals(Type);
        }

        public virtual String GetExchangeId() {
            return IsResponse() ? GetProp(MessageLogConstants_Constants.REQUEST_ID_PROP) : Id;
        }

        public virtual IJMap GetProps() {
            return Props;
        }

        public virtual String GetProp(String name) {
            return (String) Props.Get(name);
        }

        public virtual String GetProp(String name, String defaultValue) {
            String val = GetProp(name);
            return (val == null) ? defaultValue : val;
        }

        public virtual byte[] GetData() {
            return Data;
        }

        public override String ToString() {
            return Type + " " + Id + " " + Props.ToString();
        }

        /// <summary>
        /// The record as the file log stores it: the line "id type propsLength dataLength", the
        /// properties as "name TAB value" lines in UTF-8 (backslash, tab, CR and LF escaped), the
        /// data bytes (length -1 for none) and a closing LF.
        /// </summary>
        internal virtual byte[] ToRecord() {
            StringBuilder propBuf = new StringBuilder();
            IJIterator iter = Props.EntrySet().Iterator();
            while (iter.HasNext()) {
                IJMap_Entry e = (IJMap_Entry) iter.Next();
                propBuf.Append(Escape((String) e.GetKey())).Append('\t').Append(Escape((String) e.GetValue())).Append('\n');
            }
            byte[] propBytes = Encoding.UTF8.GetBytes(propBuf.ToString());
            int dataLen = (Data == null) ? -1 : Data.Length;
            byte[] head = Encoding.UTF8.GetBytes(Id + " " + Type + " " + propBytes.Length + " " + dataLen + "\n");
            byte[] rec = new byte[head.Length + propBytes.Length + Math.Max(dataLen, 0) + 1];
            Buffer.BlockCopy(head, 0, rec, 0, head.Length);
            Buffer.BlockCopy(propBytes, 0, rec, head.Length, propBytes.Length);
            if (Data != null) Buffer.BlockCopy(Data, 0, rec, head.Length + propBytes.Length, Data.Length);
            rec[rec.Length - 1] = (byte) '\n';
            return rec;
        }

        /// <summary>
        /// Parses the properties block written by ToRecord.
        /// </summary>
        internal static IJMap ParseProps(byte[] propBytes) {
            IJMap props = new JHashMap();
            String[] lines = Encoding.UTF8.GetString(propBytes).Split('\n');
            for (int i = 0; i < lines.Length; i++) {
                int tab = lines[i].IndexOf('\t');
                if (tab < 0) continue;
                String val = lines[i].Substring(tab + 1);
                props.Put(Unescape(lines[i].Substring(0, tab)), val == "\\0" ? null : Unescape(val));
            }
            return props;
        }

        private static String Escape(String s) {
            if (s == null) return "\\0";
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private static String Unescape(String s) {
            StringBuilder buf = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++) {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) {
                    char n = s[++i];
                    c = (n == 't') ? '\t' : (n == 'r') ? '\r' : (n == 'n') ? '\n' : n;
                }
                buf.Append(c);
            }
            return buf.ToString();
        }
    }
}
