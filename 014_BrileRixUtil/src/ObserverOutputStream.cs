/*
 * Copies every byte written into two streams, sending each write and flush to the observer first
 * and then to the real stream. Close flushes the observer but closes only the real stream, so the
 * observer stays open after close.
 */
using BrileRix.Framework.IO;

namespace BrileRix.Util
{
	/// <summary>
	/// An output stream that also echoes everything written to it to
	/// an 'observer' output stream.
	/// </summary>
	//------------------------------
	public class ObserverOutputStream : JOutputStream
	{
		protected internal JOutputStream M_real;

		protected internal JOutputStream M_observer;

		public ObserverOutputStream(JOutputStream real, JOutputStream observer)
		{
			M_real = real;
			M_observer = observer;
		}

		public override void Write(int b)
		{
			M_observer.Write(b);
			M_real.Write(b);
		}

		public override void Write(byte[] b)
		{
			// Goes through the three-argument overload, so both streams get one write covering the
			// whole array.
			Write(b, 0, b.Length);
		}

		public override void Write(byte[] b, int off, int len)
		{
			M_observer.Write(b, off, len);
			M_real.Write(b, off, len);
		}

		public override void Flush()
		{
			M_observer.Flush();
			M_real.Flush();
		}

		public override void Close()
		{
			M_observer.Flush();
			M_real.Close();
		}
	}
}
