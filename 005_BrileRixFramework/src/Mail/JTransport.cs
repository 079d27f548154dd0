/*
 * Sends a JMimeMessage through System.Web.Mail's SmtpMail at the session's Host or, when the
 * session is flagged as a test, through a test transport found by reflection. Any failure comes
 * back as a JMessagingException carrying only the innermost exception's message.
 */
namespace BrileRix.Framework.Mail
{
    using System;
    using BrileRix.Framework.Mail.Internet;
    using System.Reflection;
    using System.Web.Mail;

    public class JTransport
    {
        public bool Debug;

        protected JTransport()
        {
        }

        public JTransport(JSession session, Uri name)
        {
        }

        public static void Send(JMimeMessage msg)
        {
            Type type = null;
            try {

                if(msg.Session.IsTest){
                    type = Type.GetType("BrileRix.AgentTest.TestEmail+TestTransport,BrileRix.Email.Tests");
                    Object[] args = new Object[] { msg.Session, new Uri("http://localhost") };
                    // The test type is built with the same session-and-Uri arguments that this
                    // class's public constructor takes.
                    Object testTransport = Activator.CreateInstance(type, args);
                    args = new Object[] { msg, msg.GetAllRecipients() };
                    type.InvokeMember("SendMessage",BindingFlags.Public |
                                      BindingFlags.Instance | BindingFlags.InvokeMethod,
                                      null, testTransport, args);
                }else{
                    // SmtpServer is static shared state, so it is set from the session just before
                    // each send.
                    SmtpMail.SmtpServer = msg.Session.Host;
                    SmtpMail.Send(msg.Message);
                }
            }catch(System.Exception e){
                // Errors raised inside the reflected SendMessage arrive wrapped in
                // TargetInvocationException, and GetBaseException unwraps them to the innermost
                // cause.
                throw new JMessagingException(e.GetBaseException().Message);
            }

        }

        public virtual void SendMessage(JMimeMessage msg, JAddress[] addresses)
        {
            try{
                SmtpMail.SmtpServer = msg.Session.Host;
                SmtpMail.Send(msg.Message);
            }catch(System.Exception e){
                throw new JMessagingException(e.GetBaseException().Message);
            }
        }
        public virtual void Connect()
        {
        }

        public virtual void SetConnected(bool connected)
        {
        }

        /// <summary>
        /// This is false every time, because neither Connect nor SetConnected records anything.
        /// </summary>
        public virtual bool GetConnected()
        {
            return false;
        }
    }
}
