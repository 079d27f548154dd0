/*
 * Read always returns -1, meaning end of stream, and GetNextEntry always returns null; the
 * constructor's stream argument is not kept, and Close does nothing.
 */
using BrileRix.Framework.IO;

namespace BrileRix.Framework.Util.JZip
{
	/// <summary>
	/// Summary description for JZipInputStream.
	/// </summary>
	public class JZipInputStream : JInputStream
	{
		public JZipInputStream(JInputStream ignored)
		{}

		public override int Read(byte[] b, int off, int len)
		{
			return -1;
		}

		public JZipEntry GetNextEntry()
		{
			return null;
		}

		public override void Close()
		{
		}
	}
}
