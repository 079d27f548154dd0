/*
 * Servlet output stream over a .NET Stream; JHttpServletResponse builds one around its raw stream
 * or around HttpResponse.OutputStream. The Print and Println overloads are virtual and do nothing
 * in this class, so bytes reach the stream through the inherited JOutputStream members.
 */
namespace BrileRix.Framework.Servlet {
	using System.IO;
	using BrileRix.Framework.IO;

	/// <summary>
	/// Description of JServletOutputStream.
	/// </summary>
	public class JServletOutputStream : JOutputStream {
		public JServletOutputStream() {
			
		}

		public JServletOutputStream(Stream strm) {
			SetStream(strm);
		}

		public virtual void Print(string value) { }
		public virtual void Print(bool value) { }
		public virtual void Print(char value) { }
		public virtual void Print(int value) { }
		public virtual void Print(long value) { }
		public virtual void Print(float value) { }
		public virtual void Print(double value) { }
		public virtual void Println() { }
		public virtual void Println(string value) { }
		public virtual void Println(bool value) { }
		public virtual void Println(char value) { }
		public virtual void Println(int value) { }
		public virtual void Println(long value) { }
		public virtual void Println(float value) { }
		public virtual void Println(double value) { }
	}
}
