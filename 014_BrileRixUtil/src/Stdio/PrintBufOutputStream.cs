/*
 * Collects written bytes as characters, one char per byte, in a buffer; Flush, and Close through
 * it, hands the text to the wrapped PrintBuf as Format(format).Arg(buffer) and then empties the
 * buffer.
 */
using System.Text;

using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;

namespace BrileRix.Util.Stdio
{
	public class PrintBufOutputStream : JOutputStream
	{
		private PrintBuf M_printer;
		private string M_format;
	    private StringBuilder M_buf;

		public PrintBufOutputStream(PrintBuf pb, string format)
		{
			_AP_Init();
			M_printer = pb;
			M_format = format;
		}

		/* (non-Javadoc)
		 * @see java.io.OutputStream#write(int)
		 */
		public override void Write(int b)
		{
		    M_buf.Append((char) b);
		}

		/* (non-Javadoc)
		 * @see java.io.OutputStream#write(byte[])
		 */
		public override void Write(byte[] b)
		{
		    Write(b, 0, b.Length);
		}

		/* (non-Javadoc)
		 * @see java.io.OutputStream#write(byte[], int, int)
		 */
		public override void Write(byte[] b, int off, int len)
		{
		    for (int i=off; i<off+len; i++)
		    {
		        // The sbyte cast sign-extends, so a byte of 0xE9 becomes char 0xFFE9 rather than
		        // 0x00E9.
		        M_buf.Append((char)(sbyte)b[i]);
		    }
		}

		/* (non-Javadoc)
		 * @see java.io.OutputStream#flush()
		 */
		public override void Flush()
		{
		    // An empty buffer produces no Format call, so repeated flushes add nothing.
		    if (M_buf.Length > 0)
		    {
		        M_printer.Format(M_format).Arg(M_buf);
		        StringBufferSupport.Delete(M_buf, 0, M_buf.Length);
		    }
		}

		/* (non-Javadoc)
		 * @see java.io.OutputStream#close()
		 */
		public override void Close()
		{
		    Flush();
		}

		private void _AP_Init()
		{
			M_buf = new StringBuilder();
		}
	}
}
