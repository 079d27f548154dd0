using System;
using System.Text;

using BrileRix.Framework.IO;

namespace BrileRix.Util.Stdio
{
/*
	<methodSet src="ch/PrintBuf.java"/>
    <memberSet>
        <m name="FPrintf(JPrintStream stream): PrintBuf"        type="constructor"/>
        <m name="FPrintf(JPrintStream stream, java.lang.String format): PrintBuf"        type="constructor"/>
        <m name="end(): PrintBuf"        type="method">
        <m name="M_stream: JPrintStream"        type="field"/>
    </memberSet>
*/
	public class FPrintf : PrintBuf
	{
		/// <summary>
		/// Stream that End prints to; the buffer itself only accumulates until then.
		/// </summary>
		private JPrintStream M_stream;

		public FPrintf (JPrintStream stream)
			:base (new StringBuilder())
		{
			M_stream = stream;
		}

		public FPrintf (JPrintStream stream, string format)
			: base (new StringBuilder(), format)
		{
			M_stream = stream;
		}

		///<summary>
		/// Terminate the construction of the string by printing it to the stream
		/// and clearing the buffer.
		///</summary>
		public override PrintBuf End()
		{
			// Printing happens before Clear, so the text reaches the stream; reversing the order
			// would print an empty string.
			M_stream.Print(ToString());
			// Clearing lets the same instance be reused for the next message.
			Clear();
			return this;
		}
	}
}
