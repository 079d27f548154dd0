namespace BrileRix.Security.Util
{
	using System;
	using System.Text;
	using BrileRix.Framework.Lang;
	using SbMapping = BrileRix.System_Mappings.StringBuilder;

	/// <summary>
	/// Manipulates buffers of bytes, expanding them as necessary.
	/// Provides methods manipulate the contents of the buffers.
	/// <p>
	/// Writing string to this buffer class might result in odd-looking results depending
	/// on the character encoding of the string.  For example, if you want a literal string
	/// converted to an array of bytes, you might want to use the following method:
	/// <p>
	/// <pre>
	///     byte[] <see cref="StringSupport.GetBytes(string, string)">bytes</see> = myStringInUSASCII.GetBytes("US-ASCII"); 
	///     or
	///     byte[] <see cref="StringSupport.GetBytes(string, string)">bytes</see> = myStringInUTF8.GetBytes("UTF-8"); 
	/// </pre>
	/// </summary>
	public class ByteBuffer
	{
		// Don't set this any smaller than 8.
		private const int DEFAULT_INIT_SIZE = 8;

		// The size of this buffer.
		private int CurSize;

		/// <summary>
		/// Create a new default-sized buffer.  The buffer will expand as necessary, as
		/// more bytes are added.
		/// </summary>
		public ByteBuffer()
		{
			_AP_Init();
			Buf = new byte[DEFAULT_INIT_SIZE];
			CurSize = 0;
		}

		/// <summary>
		/// Create a new buffer, upon which a set of bytes are appended.  The buffer will
		/// expand as necessary, as more bytes are added.
		/// </summary>
		public ByteBuffer(byte[] bytes)
		{
			_AP_Init();
			// Capacity equals the given array's length, so the first further append triggers
			// growth.
			Buf = new byte[bytes.Length];
			CurSize = 0;
			Append(bytes);
		}

		/// <summary>
		/// Create a new buffer of the given starting size.  The buffer will expand as
		/// necessary, as more bytes are added.
		/// </summary>
		public ByteBuffer(int startSize)
		{
			_AP_Init();
			Buf = new byte[startSize];
			CurSize = 0;
		}

		/// <summary>
		/// Returns the current number of bytes in this buffer.
		/// </summary>
		public virtual int Size()
		{
			return CurSize;
		}

		/// <summary>
		/// Returns the maximum number of bytes that can fit into this buffer before it
		/// to be expanded.
		/// </summary>
		public virtual int Capacity()
		{
			return Buf.Length;
		}

		/// <summary>
		/// Appends the given bytes to the end of this buffer, expanding as necessary.
		/// </summary>
		public virtual ByteBuffer Append(byte[] newBytes)
		{
			// Growth doubles the needed size: appending 5 bytes to 6 in an 8-byte buffer makes
			// capacity 22.
			int newSize = CurSize + newBytes.Length;
			if (newSize > Buf.Length)
			{
				ExpandBuf(newSize);
			}
			CopyBytes(newBytes, Buf, CurSize);
			CurSize = newSize;
			return this;
		}

		/// <summary>
		/// Appends the given byte to the end of this buffer, expanding as necessary.
		/// </summary>
		public virtual ByteBuffer Append(byte newByte)
		{
			int newSize = CurSize + 1;
			if (newSize > Buf.Length)
			{
				ExpandBuf(newSize);
			}
			Buf[CurSize] = newByte;
			CurSize = newSize;
			return this;
		}

		/// <summary>
		/// Returns the byte at the given index.  The returned byte is how it appears in
		/// memory; no character conversions (or anything else) are performed.
		/// </summary>
		public virtual byte GetByte(int index)
		{
			// Valid indexes are 0 to CurSize-1; bytes past CurSize remain in Buf but are never
			// exposed.
			if (index < 0 || index > CurSize - 1)
			{
				throw new System.IndexOutOfRangeException();
			}
			return Buf[index];
		}

		/// <summary>
		/// Returns an array of bytes, starting from index 0 and inclusive of the end of
		/// the buffer.  As in <seealso cref="GetByte(int)"/>, the bytes are returned exactly as
		/// they appear in memory; no character conversions (or anything else) are
		/// performed.
		/// </summary>
		public virtual byte[] GetBytes()
		{
			return GetBytes(0, CurSize);
		}

		/// <summary>
		/// Like <seealso cref="GetBytes()"/>, but starting from the given index.
		/// </summary>
		public virtual byte[] GetBytes(int start)
		{
			return GetBytes(start, CurSize);
		}

		/// <summary>
		/// Like <seealso cref="GetBytes(int)"/>, but ending at the given index (exclusive).
		/// </summary>
		public virtual byte[] GetBytes(int start, int end)
		{
			// Bounds are checked against CurSize, not capacity; start greater than end throws
			// ArgumentException rather than an index error.
			if (start < 0 || end > CurSize)
			{
				throw new System.IndexOutOfRangeException();
			}
			int numBytes = end - start;
			if (numBytes < 0)
			{
				throw new System.ArgumentException();
			}

			byte[] returnBytes = new byte[numBytes];
			CopyBytes(Buf, start, numBytes, returnBytes, 0);
			return returnBytes;
		}

		/// <summary>
		/// Removes the given number of bytes, starting from the given index.
		/// </summary>
		public virtual ByteBuffer RemoveBytes(int start, int nBytes)
		{
			// Later bytes are shifted left in place; capacity is kept. A negative nBytes is not
			// rejected here.
			if (start < 0 || start + nBytes > CurSize)
			{
				throw new System.IndexOutOfRangeException();
			}
			int from = start + nBytes;
			int newSize = CurSize - nBytes;
			for (int to = start; to < newSize; to++)
			{
				Buf[to] = Buf[from++];
			}
			CurSize = newSize;
			return this;
		}

		/// <summary>
		/// Removes the first N number of bytes from this buffer.
		/// </summary>
		public virtual ByteBuffer RemoveFront(int nBytes)
		{
			return RemoveBytes(0, nBytes);
		}

		/// <summary>
		/// Removes the last N number of bytes from this buffer.
		/// </summary>
		public virtual ByteBuffer RemoveRear(int nBytes)
		{
			// Removing more than CurSize gives a negative start and throws.
			return RemoveBytes(CurSize - nBytes, nBytes);
		}

		/// <summary>
		/// Clears all bytes from this buffer.
		/// </summary>
		public virtual ByteBuffer Clear()
		{
			// Only the size is reset; the old bytes stay in Buf until overwritten.
			CurSize = 0;
			return this;
		}

		// Expand buffer to be at least minSize.  The new buffer is twice the
		// requested size.
		private void ExpandBuf(int minSize)
		{
			if (minSize <= CurSize)
			{
				// Do nothing.
				return;
			}
			// Allocates twice the requested size, so repeated single-byte appends copy the
			// contents only a logarithmic number of times.
			byte[] temp = new byte[minSize * 2];
			CopyBytes(Buf, 0, CurSize, temp, 0);
			Buf = temp;
		}

		/// <summary>
		/// Simple convenience method for copying all the bytes in the <code>from</code>
		/// byte[] to the <code>to</code> array, starting at index 0 in the <code>to</code>
		/// array.
		/// </summary>
		public static void CopyBytes(byte[] from, byte[] to)
		{
			CopyBytes(from, 0, from.Length, to, 0);
		}

		/// <summary>
		/// Simple convenience method for copying all the bytes in the <code>from</code>
		/// byte[] to the <code>to</code> array, starting at index <code>offset</code> in the
		/// <code>to</code> array.
		/// </summary>
		public static void CopyBytes(byte[] from, byte[] to, int offset)
		{
			CopyBytes(from, 0, from.Length, to, offset);
		}

		/// <summary>
		/// Simple convenience method for copying all the bytes in the <code>from</code>
		/// byte[] starting at <code>start</code> to the end of the array, to the
		/// <code>to</code> array, starting at index <code>offset</code> in the
		/// <code>to</code> array.
		/// </summary>
		public static void CopyBytes(byte[] from, int start, byte[] to, int offset)
		{
			CopyBytes(from, start, from.Length - start, to, offset);
		}

		/// <summary>
		/// Copy the given number of bytes from the <code>from</code>
		/// byte[] starting at <code>start</code> to the <code>to</code>
		/// array, starting at index <code>offset</code> in the
		/// <code>to</code> array.
		/// </summary>
		public static void CopyBytes(byte[] from, int start, int nBytes, byte[] to, int offset)
		{
			// Copies forward one byte at a time; with the same array and overlapping ranges only a
			// leftward move, as in RemoveBytes, is correct.
			int to_index = offset;
			int from_index = start;
			int end_index = start + nBytes;

			while (from_index < end_index)
			{
				to[to_index++] = from[from_index++];
			}
		}

		/// <summary>
		/// Overrides Object.ToString().  Formats the buffer's bytes in a debugger-friendly
		/// way.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			SbMapping.append(SbMapping.append(sb, "ByteBuffer [size="), CurSize);
			SbMapping.append(SbMapping.append(SbMapping.append(SbMapping.append(sb, ", capacity="), Buf.Length), "]"), NL);
			SbMapping.append(SbMapping.append(sb, "    bytes={"), NL);

			for (int i = 0; i < CurSize; i++)
			{
				if (i % 5 == 0)
				{
					SbMapping.append(SbMapping.append(sb, NL), "           ");
				}
				// Bytes are shown signed, so 0xFF prints as -1 in hex; only printable ASCII 33 to
				// 125 is also shown as a character.
				sbyte b = (sbyte) Buf[i];
				string hex = JInteger.ToString(b, 16);
				string charText = (b > 32 && b < 126) ? ("'" + ((char) b) + "'") : "   ";
				SbMapping.append(sb, "  [");
				if (i < 10)
				{
					SbMapping.append(sb, ' ');
				}
				SbMapping.append(SbMapping.append(SbMapping.append(SbMapping.append(sb, i), "]="), charText), hex);
			}

			SbMapping.append(SbMapping.append(sb, NL), "          }");
			return sb.ToString();
		}

		// Buffer of bytes that grows as necessary.
		private byte[] Buf;

		// Stores a newline.
		private static readonly string NL;

		/*
		 * COMMON STATE
		 */
		private void _AP_Init()
		{
			Buf = null;
			CurSize = 0;
		}
		/*
		 * STATIC STATE
		 */
		static ByteBuffer()
		{
			NL = JSystem.GetProperty("line.separator");
		}
	}
}
