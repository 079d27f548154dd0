/*
 * Adapts a System.Web.Mail MailMessage to a message API in which addresses arrive as JAddress
 * arrays. The setters write subject, sender, recipients, body and headers straight into that
 * MailMessage. Recipient lists are joined into ';'-terminated strings, which GetAllRecipients
 * splits apart again. SetContent keeps a multipart for GetContent and copies the text of its first
 * part into the body. Only the public constructor creates the MailMessage; the protected one
 * leaves it null.
 */
using System;
using System.Web.Mail;
using System.Collections;
using System.Text;
using BrileRix.Framework.Util;

namespace BrileRix.Framework.Mail.Internet
{
	public class JMimeMessage
	{
        /// <summary>
        /// Header names used by SetReplyTo and SetSentDate.
        /// </summary>
        private static string REPLYTO = "Reply-To";
        private static string DATE = "Date";
        private MailMessage _theMessage = null;
        private JSession _theSession = null;
        private JMimeMultipart _mmp = null;

		protected JMimeMessage()
		{
		}

		public JMimeMessage(JSession session)
		{
            _theMessage = new MailMessage();
            _theSession = session;
		}

        public JSession Session {
            get {
				return _theSession;
            }
        }

        public MailMessage Message {
            get {
				return _theMessage;
            }
        }

		public void SetSubject(string s)
        {
            _theMessage.Subject = s;
        }

		public void AddFrom(JAddress[] addresses)
        {
            // Only the first address is used; an empty array throws IndexOutOfRangeException.
            _theMessage.From = addresses[0].ToString();
        }

		public void AddRecipients(JMimeMessage.RecipientType type, JAddress[] addresses)
        {
            StringBuilder buf = new StringBuilder();
            string recps = null;
            for(int i=0; i<addresses.Length; i++) {
                // Each address is followed by ';', so two addresses give "a@x;b@y;".
                buf.Append(addresses[i].ToString()+";");
            }
            // With no addresses nothing changes; otherwise the new list replaces whatever that
            // field held, rather than adding to it.
            if ((recps = buf.ToString()) == "") return;
            // RecipientType values are compared by reference against the four static instances.
            if (type == RecipientType.TO) {
                _theMessage.To = recps;
            } else if (type == RecipientType.CC) {
                _theMessage.Cc = recps;
            } else if (type == RecipientType.BCC) {
                _theMessage.Bcc = recps;
            } else if (type == RecipientType.NEWSGROUPS) {
                return;
            } else {
                throw new JMessagingException ("Invalid Recipient Type: "+type.ToString());
            }
		}

        public void SetContent(JMimeMultipart multipart) {
            _mmp = multipart;
            // GetPart indexes the list directly, so an empty multipart throws
            // ArgumentOutOfRangeException. The empty body is used only when part 0 was added as
            // null.
            JMimeBodyPart part = multipart.GetPart(0);

            if (part != null) {
                SetText(part.GetText());
            } else {
                SetText("");
            }
        }

		public void SetText(string s)
        {
            _theMessage.Body = s;
        }

        public void AddHeader(string key, string val)
        {
            // IDictionary.Add throws when the key is already present, so setting the same header
            // twice fails; SetReplyTo and SetSentDate also go through Add.
            _theMessage.Headers.Add(key,val);
        }

		public JAddress[] GetAllRecipients()
        {
            string[] addresses;
            char[] delim = {';'};
            string tos, ccs, bccs;
            ArrayList recipients = new ArrayList();

            tos = _theMessage.To;
            ccs = _theMessage.Cc;
            bccs = _theMessage.Bcc;

            if (tos != null) {
                addresses = tos.Split(delim);
                for (int i=0; i<addresses.Length; i++) {
                    // Skips the empty piece left by the trailing ';', so "a@x;b@y;" yields two
                    // addresses.
                    if (addresses[i] == "") continue;
                    recipients.Add(new JAddress(addresses[i]));
                }
            }
            if (ccs != null) {
                addresses = ccs.Split(delim);
                for (int i=0; i<addresses.Length; i++) {
                    if (addresses[i] == "") continue;
                    recipients.Add(new JAddress(addresses[i]));
                }
            }
            if (bccs!= null) {
                addresses = bccs.Split(delim);
                for (int i=0; i<addresses.Length; i++) {
                    if (addresses[i] == "") continue;
                    recipients.Add(new JAddress(addresses[i]));
                }
            }
            // Results are plain JAddress objects, with To entries first, then Cc, then Bcc; the
            // JAddress("") instance only supplies the element type.
            return (JAddress[]) recipients.ToArray(new JAddress("").GetType());
        }
		
        public void SetReplyTo(JAddress[] addresses)
        {
            StringBuilder buf = new StringBuilder();
            string rptos = null;
            for(int i=0; i<addresses.Length; i++) {
                buf.Append(addresses[i].ToString()+";");
            }
            // An empty array still adds the header, with an empty value.
            rptos = buf.ToString();
            _theMessage.Headers.Add(REPLYTO, rptos);
        }

		public void SetSentDate(JDate date)
		{
            _theMessage.Headers.Add(DATE, date.ToString());
        }

        public object GetContent() {
            // Returns the multipart once SetContent has run, and the body string before that.
            return (_mmp == null) ? (object)_theMessage.Body : (object)_mmp;
        }

        public class RecipientType
        {
            /// <summary>
            /// The fixed set of recipient kinds; callers must use these instances because the
            /// constructor is protected.
            /// </summary>
            public static RecipientType TO = new RecipientType("To");
            public static RecipientType CC = new RecipientType("Cc");
            public static RecipientType BCC = new RecipientType("Bcc");
            public static RecipientType NEWSGROUPS = new RecipientType("Newsgroup");
            protected string type;

            protected RecipientType(string s) {
            }
        }
    }
}
