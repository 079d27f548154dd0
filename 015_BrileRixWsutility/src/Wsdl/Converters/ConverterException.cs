/*
 * Serializable exception for conversion failures, whose constructors pass a message and an
 * optional cause straight to the base exception-with-cause class.
 */
using System;
using BrileRix.Framework.Misc;


namespace BrileRix.Wsutility.Wsdl.Converters
{
    [System.Serializable]
    public class ConverterException : Util.ExceptionWithCause, JThrowableWithCauseIntf
    {
        public ConverterException()
        {
        }

        public ConverterException(string msg) : base(msg)
        {
        }

        public ConverterException(string msg, Exception t) : base(msg, t)
        {
        }

        /// <summary>
        /// The cause's ToString text becomes the message, and a null cause gives a null message.
        /// </summary>
        public ConverterException(Exception t) : base(t == null ? null : t.ToString(), t)
        {
        }
    }
}
