using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;

namespace BrileRix.Util.Stdio
{
/*
	<methodSet src="ch/PrintBuf.java"/>
    <memberSet>
        <m name="Printf(): PrintBuf"		type="constructor"/>
        <m name="Printf(format: string): PrintBuf"		type="constructor"/>
    </memberSet>
*/
	public class Printf : FPrintf
	{
		/// <summary>
		/// Writes to the process standard output stream.
		/// </summary>
		public Printf()
			: base (JSystem.Out)
		{}

		public Printf(string format)
			: base(JSystem.Out, format)
		{}
	}
}
