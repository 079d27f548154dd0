namespace BrileRix.Framework.Mail
{
    using System;

    /// <summary>
    /// Thrown when a message cannot be built or sent.
    /// </summary>
    public class JMessagingException : Exception
    {
        public JMessagingException(string message) : base(message)
        {
        }
    }
}
