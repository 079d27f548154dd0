/*
 * Exception for a failed message conversion, deriving from MessageException and passing each
 * constructor's arguments to its base.
 */
namespace BrileRix.Wsutility.Messaging
{
	using System;

	[Serializable]
	public class MessageConversionException : MessageException
	{
		public MessageConversionException() : base()
		{
		}

		public MessageConversionException(string msg) : base(msg)
		{
		}

		public MessageConversionException(string msg, Exception cause) : base(msg, cause)
		{
		}
		
		/// <summary>
		/// Both overloads return this same instance, so the call can be chained directly onto a
		/// newly constructed exception.
		/// </summary>
		public virtual MessageConversionException SetSource(byte[] bytes, string encoding)
		{
			return this;
		}

		public virtual MessageConversionException SetSource(string source)
		{
			return this;
		}
	}
}
