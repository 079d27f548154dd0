namespace BrileRix.Framework.Servlet {
	using System.IO;
	using BrileRix.Framework.IO;

	/// <summary>
	/// Description of JServletInputStream.
	/// </summary>
	public class JServletInputStream : JInputStream {
		public JServletInputStream() {
		}

		public JServletInputStream(Stream strm) {
			SetStream(strm);
		}

		/// <summary>
		/// This reads up to len bytes, stopping after a newline.
		/// </summary>
		public virtual int ReadLine(byte[] b, int off, int len) {
			int count = 0;
			int n = 0;
			while (count < len) {
				n = Read(b, off + count, 1);
				if (n <= 0) {
					break;
				}
				count++;
				if (b[off + count - 1] == (byte)'\n') {
					break;
				}
			}
			return count > 0 ? count : n;
		}
	}
}
