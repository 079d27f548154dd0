using System;

namespace BrileRix.Util.Security
{
    /// <summary>
    /// Thrown when data cannot be encrypted.
    /// </summary>
    [Serializable]
    public class InvalidEncryptionException : ExceptionWithCause
    {
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public InvalidEncryptionException() { }

        /// <summary>
        /// Initializes a new instance of this class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public InvalidEncryptionException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of this class with a specified error message and the exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="cause">The exception cause.</param>
        public InvalidEncryptionException(string message, Exception cause) : base(message, cause) { }

        /// <summary>
        /// Initializes a new instance of this class with the exception that is the cause of this exception.
        /// </summary>
        /// <param name="cause">The exception cause.</param>
        public InvalidEncryptionException(Exception cause) : base("InvalidEncryptionException", cause) { }
    }    
}
