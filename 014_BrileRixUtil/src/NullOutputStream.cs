using BrileRix.Framework.IO;

namespace BrileRix.Util
{

	/// Output stream that throws output away.  This allows specifying null as
	/// the output stream without testing for null at every write, as in
	/// NullPrintStream.
	///
	/// @since V.os 3.0, V.Web 1.2, V.Assurance 3.0
	public class NullOutputStream : JOutputStream
	{
		/// The shared instance to use.
		private static NullOutputStream Instance;

		/// Access the shared instance of this class.
		///
		/// @return an OutputStream which can be told to consume output without
		///     testing it for null all the time.
		public static NullOutputStream GetInstance()
		{
			// All callers share one instance, which is safe because it keeps no state.
			return Instance;
		}

		/// Creates a stream that discards all output; GetInstance returns a
		/// shared one.
		public NullOutputStream()
		{
		}

		public override void Write(int b)
		{
		}

		public override void Write(byte[] b)
		{
		}

		public override void Write(byte[] b, int off, int len)
		{
		}

		public override void Flush()
		{
		}

		/// <summary>
		/// Close does nothing, so the shared instance stays usable after any caller closes it.
		/// </summary>
		public override void Close()
		{
		}

		// class initializer
		static NullOutputStream()
		{
			Instance = new NullOutputStream();
		}

	}
}
