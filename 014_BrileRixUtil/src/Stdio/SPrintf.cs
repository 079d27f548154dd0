using System.Text;

namespace BrileRix.Util.Stdio
{
/*
	<methodSet src="ch/PrintBuf.java"/>
    <memberSet>
        <m name="SPrintf(): PrintBuf"		type="constructor"/>
        <m name="SPrintf(format: string): PrintBuf"		type="constructor"/>
        <m name="SPrintf(dest: StringBuilder, format: string): PrintBuf"		type="constructor"/>
    </memberSet>
*/
	public class SPrintf : PrintBuf
	{
		/// <summary>
		/// Builds into a private StringBuilder; the result is read with ToString.
		/// </summary>
		public SPrintf() : base(new StringBuilder())
	{}
                              
		public SPrintf(string format) : base(new StringBuilder(), format)
	{}
                              
		///<summary>
		/// construct a format class, but provide a destination StringBuilder that
		/// will receive the modifications to the string. This is a way to
		/// effectively append to an existing string buffer.
		/// </summary>
		public SPrintf(StringBuilder dest, string format) : base(dest, format)
	{}
	}
}
