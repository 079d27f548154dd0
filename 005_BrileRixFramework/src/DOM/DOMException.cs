using System;

namespace BrileRix.DOM
{
	/// <summary>
	/// A DOM operation that could not be done, with the W3C DOM error code.
	/// </summary>
	public class DOMException : Exception
	{
		public const short INVALID_CHARACTER_ERR = 5;
		public const short NO_MODIFICATION_ALLOWED_ERR = 7;
		public const short NAMESPACE_ERR = 14;

		public readonly short Code;

		public DOMException(short code, string message) : base(message)
		{
			Code = code;
		}
	}
}
