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
		/// This reads up to len bytes without stopping at a newline.
		/// </summary>
		public virtual int ReadLine(byte[] b, int off, int len) {
			return Read(b, off, len);
		}
	}
}
