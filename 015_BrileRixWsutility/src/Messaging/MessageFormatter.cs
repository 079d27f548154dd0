/*
 * Builds an indented plain-text dump of a message in a StringBuilder, which Format returns as a
 * string. Section writes a "name:" line, deepens the indent by one step and returns the previous
 * indent. Callers hand that value back to SetIndent to close the section, and this
 * save-and-restore pairing keeps nesting balanced. Message writes the type and properties, then
 * the headers, and then one of four things: the parts, pretty-printed XML, raw string content or a
 * no-content line. Messages and parts call back into Property and Section through DumpProperties
 * and DumpParts.
 */
using System;
using System.Text;

using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util;

namespace BrileRix.Wsutility.Messaging
{
    public class MessageFormatter
    {
        public static String Format(Message msg)
        {
            MessageFormatter fmt = new MessageFormatter();

            fmt.Message(msg);
            return fmt.ToString();
        }

        public virtual void Message(Message msg)
        {
            // The saved indent is restored once the whole message section is written.
            String save = Section("message");
            Property("type", msg.GetMessageTypeName());
            // The message writes its own properties by calling back into Property on this
            // formatter.
            msg.DumpProperties(this);

            Headers(msg.GetMessageHeaders());

            try
            {
                if (msg.IsMultiPart())
                {
                    MessagePartList parts = msg.GetPartList();
                    String partsSave = Section("parts");
                    // The part list writes each part into this formatter under the "parts"
                    // section.
                    parts.DumpParts(this);
                    SetIndent(partsSave);

                }
                else
                {
                    MessageContent content = msg.GetMessageContent();
                    if (MessageUtils.HasXmlContent(msg))
                    {
                        String contentSave = Section("xml");

                        // pretty print it... if we can
                        DocumentPrettyPrinter pp = new DocumentPrettyPrinter(MessageUtils.GetElementContent(content));
                        // The printer starts each line with the current indent and steps in by the
                        // indent step's length, two spaces by default.
                        pp.SetPrefix(M_indent, false);
                        pp.SetLevelSpacing(M_indentStep.Length);
                        Indent();

                        M_buf.Append(pp.ToString());
                        Newline();

                        SetIndent(contentSave);
                    }
                    else if (content.HasContent())
                    {
                        String str = content.GetStringContent();
                        String contentSave = Section("content");

                        M_buf.Append(str);
                        Newline();

                        SetIndent(contentSave);
                    }
                    else
                    {
                        Indent();
                        Println("message has no content");
                    }
                }
            }
            catch (MessageException e)
            {
                String contentSave = Section("content is unreadable");
                M_buf.Append(StackTrace.GetStackTrace(e));
                SetIndent(contentSave);
            }

            // Restores the indent from before the "message" section, whichever branch ran.
            SetIndent(save);

            return;
        }

        public override String ToString()
        {
            return M_buf.ToString();
        }

        public virtual String AddIndent()
        {
            String save = M_indent;
            M_indent = save + M_indentStep;
            return save;
        }

        public virtual String SubIndent()
        {
            String save = M_indent;
            // Removes one step from the end; call it only when the indent is at least one step
            // deep, because Substring rejects a negative length.
            M_indent = M_indent.Substring(0, M_indent.Length - M_indentStep.Length);
            return save;
        }

        public virtual String SetIndent(String value)
        {
            String save = M_indent;
            M_indent = value;
            return save;
        }

        public MessageFormatter()
        {
            _AP_Init();
        }

        private void _AP_Init()
        {
            M_prettyPrintXml = true;
            M_indentStep = "  ";
            M_indent = "";
            M_buf = new StringBuilder();
        }

        /// <summary>
        /// For example, at indent "  ", Section("xml") writes "  xml:" and a newline, then sets the
        /// indent to "    " and returns "  ".
        /// </summary>
        public virtual String Section(String name)
        {
            Indent();
            M_buf.Append(name).Append(":");
            Newline();
            return AddIndent();
        }

        public virtual void Property(String name, String value)
        {
            // A null value leaves out the whole line, not just the value.
            if (value != null)
            {
                Indent();
                M_buf.Append(name).Append(": ").Append(value);
                Newline();
            }
        }

        public virtual void Property(String name, Object value)
        {
            if (value != null)
            {
                Indent();
                M_buf.Append(name).Append(": ").Append(value.ToString());
                Newline();
            }
        }

        /// <summary>
        /// Unlike Property, this writes the line even for a null value, leaving nothing after ": ".
        /// </summary>
        public virtual void Header(String name, String value)
        {
            Indent();
            M_buf.Append(name).Append(": ").Append(value);
            Newline();
        }

        public virtual void Headers(MessageHeaderIterator iter)
        {
            String save = Section("headers");

            // Next advances the iterator and must return true before Name and Value are read.
            while (iter.Next())
            {
                Header(iter.Name(), iter.Value());
            }

            SetIndent(save);
        }

        public virtual void Print(String what)
        {
            M_buf.Append(what);
        }

        public virtual void Println(String what)
        {
            M_buf.Append(what);
            Newline();
        }

        public virtual void Indent()
        {
            M_buf.Append(M_indent);
        }

        public virtual void Newline()
        {
            M_buf.Append(StringUtil.NEWLINE);
        }

        protected internal bool M_prettyPrintXml;
        protected internal String M_indentStep;
        private String M_indent;
        private StringBuilder M_buf;
    }
}
