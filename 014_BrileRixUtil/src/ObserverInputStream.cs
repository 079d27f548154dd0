using BrileRix.Framework.IO;

namespace BrileRix.Util
{
	/// <summary>
	/// An input stream that also echoes all characters that it receives to
	/// an 'observer' output stream.  This is useful for saving and/or
	/// logging capture of a stream.
	/// </summary>
	///  
	/// @since   beta 
	//---------------------------------------- 
	public class ObserverInputStream : JInputStream
	{

		/// <summary>
		/// Incoming stream from which to read.
		/// </summary>
		protected internal JInputStream M_real;

		/// <summary>
		/// Stream to which we echo characters as we read them.
		/// </summary>
		protected internal JOutputStream M_observer;

		public ObserverInputStream(JInputStream real, JOutputStream observer)
		{
			M_real = real;
			M_observer = observer;
		}

		public override int Read()
		{
			int c = M_real.Read();
			// A negative result is end of stream and is not echoed.
			if (c >= 0)
			{
				M_observer.Write(c);
			}
			return c;
		}

		public override int Read(byte[] b)
		{
			int nr = M_real.Read(b);
			if (nr > 0)
			{
				// Only the bytes actually read are echoed, not the whole buffer.
				M_observer.Write(b, 0, nr);
			}
			return nr;
		}

		public override int Read(byte[] b, int off, int len)
		{
			int nr = M_real.Read(b, off, len);
			if (nr > 0)
			{
				M_observer.Write(b, off, nr);
			}
			return nr;
		}

		public override long Skip(long n)
		{
			// no performance interest in overriding this method since
			// we are already chaining...
			byte[] junk = new byte[8192];
			long total = 0;
			// Skipped bytes are read and echoed rather than skipped, so the observer still sees
			// every byte; no more than n bytes are consumed.
			while (total < n)
			{
				int nr = M_real.Read(junk, 0, (int)System.Math.Min(junk.Length, n - total));
				if (nr < 0)
				{
					break;
				}
				total += nr;
				M_observer.Write(junk, 0, nr);
			}
			return total;
		}

		public override int Available()
		{
			return M_real.Available();
		}

		/// <summary>
		/// The observer is flushed but not closed; its owner must close it.
		/// </summary>
		public override void Close()
		{
			M_observer.Flush();
			M_real.Close();
		}

		public override void Mark(int readlimit)
		{
			// Mark and reset move only the real stream, so bytes read again after Reset are echoed
			// twice.
			lock (this)
			{
				M_real.Mark(readlimit);
			}
		}

		public override void Reset()
		{
			lock (this)
			{
				M_real.Reset();
			}
		}

		public override bool MarkSupported()
		{
			return M_real.MarkSupported();
		}

		public virtual void Flush()
		{
			M_observer.Flush();
		}
	}
}
