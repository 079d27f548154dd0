/*
 * Checks the byte streams and their bridges to System.IO. It covers byte array streams, adapters
 * in both directions to .NET Stream, data streams with big-endian numbers and modified UTF-8,
 * buffered output, charset lookup, and random access files. Tests that touch disk use a temp file
 * and delete it in finally.
 */
using System;
using System.IO;
using System.Text;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using Xunit;

namespace BrileRix.Tests.IO {
	public class StreamsTests {
		[Fact]
		public void ByteArrayStreamsCarryTextThroughTheDotNetAdapters() {
			// Initial capacity 2 is smaller than the 6 bytes written, so the array has to grow.
			JByteArrayOutputStream output = new JByteArrayOutputStream(2);
			// UTF8Encoding(false) writes no byte-order mark, so "héllo" is exactly 6 bytes, é
			// taking two; disposing the writer pushes them into output.
			using (StreamWriter writer = new StreamWriter(new JOutputStreamToStream(output), new UTF8Encoding(false))) {
				writer.Write("h\u00e9llo");
			}
			byte[] bytes = output.ToByteArray();
			Assert.Equal(6, output.Size());

			JByteArrayInputStream input = new JByteArrayInputStream(bytes);
			Assert.Equal((int)'h', input.Read());
			// The mark records position 1, after 'h'; the readlimit of 0 does not stop the Reset
			// further down.
			input.Mark(0);
			using (StreamReader reader = new StreamReader(new JInputStreamToStream(input), Encoding.UTF8)) {
				Assert.Equal("\u00e9llo", reader.ReadToEnd());
			}
			Assert.Equal(-1, input.Read());
			Assert.Equal(-1, input.Read(new byte[4], 0, 4));
			input.Reset();
			// Reset goes back to position 1 and Skip(2) moves to 3, leaving 6 - 3 = 3 bytes
			// available.
			Assert.Equal(2, input.Skip(2));
			Assert.Equal(3, input.Available());
		}

		[Fact]
		public void StreamsWithoutANativeStreamReadAndWriteByteByByte() {
			JByteArrayOutputStream sink = new JByteArrayOutputStream();
			JDataOutputStream data = new JDataOutputStream(sink);
			data.Write(new byte[] { 1, 2, 3 }, 0, 3);
			// CountingInput overrides only the single-byte Read, so decoding has to go through
			// that method one byte at a time.
			JInputStreamReader reader = new JInputStreamReader(new CountingInput(3));
			Assert.Equal(new char[] { '\u0001', '\u0002', '\u0003' }, ReadAll(reader));
			Assert.Equal(new byte[] { 1, 2, 3 }, sink.ToByteArray());
		}

		private static char[] ReadAll(JReader reader) {
			StringBuilder sb = new StringBuilder();
			int c;
			while ((c = reader.Read()) != -1) sb.Append((char)c);
			return sb.ToString().ToCharArray();
		}

		/// <summary>
		/// Input stream that yields 1, 2, up to last, and -1 from then on.
		/// </summary>
		private class CountingInput : JInputStream {
			private int next = 1;
			private readonly int last;
			public CountingInput(int last) { this.last = last; }
			public override int Read() { return next <= last ? next++ : -1; }
		}

		[Fact]
		public void DataStreamsRoundTripBigEndianValuesAndModifiedUtf8() {
			JByteArrayOutputStream sink = new JByteArrayOutputStream();
			JDataOutputStream output = new JDataOutputStream(sink);
			output.WriteInt(0x01020304);
			output.WriteLong(-2L);
			output.WriteUTF("a\0\u00e9\u20ac");
			output.Flush();

			// Bytes 0 to 3 hold the int and 4 to 11 the long -2, so the UTF string starts at
			// offset 12: a 2-byte length plus 8 payload bytes, 10 in all.
			byte[] bytes = sink.ToByteArray();
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, new byte[] { bytes[0], bytes[1], bytes[2], bytes[3] });
			// length 8, then 'a', 0 as C0 80, e-acute in two bytes, euro sign in three
			Assert.Equal(new byte[] { 0, 8, 0x61, 0xC0, 0x80, 0xC3, 0xA9, 0xE2, 0x82, 0xAC },
				new ArraySegment<byte>(bytes, 12, 10));

			JDataInputStream input = new JDataInputStream(new JByteArrayInputStream(bytes));
			Assert.Equal(0x01020304, input.ReadInt());
			Assert.Equal(-2L, input.ReadLong());
			Assert.Equal("a\0\u00e9\u20ac", input.ReadUTF());
			// All bytes have been consumed, so another ReadInt throws EndOfStreamException instead
			// of returning a value.
			Assert.Throws<EndOfStreamException>(() => input.ReadInt());
		}

		[Fact]
		public void BufferedOutputHoldsBytesUntilFlush() {
			JByteArrayOutputStream sink = new JByteArrayOutputStream();
			// Buffer capacity is 4 bytes.
			JBufferedOutputStream buffered = new JBufferedOutputStream(sink, 4);
			buffered.Write(new byte[] { 1, 2 }, 0, 2);
			// Two bytes fit in the buffer, so nothing reaches the sink yet.
			Assert.Equal(0, sink.Size());
			buffered.Write(new byte[] { 3, 4, 5 }, 0, 3);
			// Three more would make 5, more than the buffer holds, so the two held bytes go to the
			// sink first; the size of 2 shows that 3, 4 and 5 stay buffered.
			Assert.Equal(2, sink.Size());
			buffered.Flush();
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, sink.ToByteArray());
		}

		[Fact]
		public void UnknownEncodingNamesThrowUnsupportedEncoding() {
			// An unknown charset fails with the same framework exception whether bytes are
			// encoded, a string is created, or a writer is constructed.
			Assert.Throws<JUnsupportedEncodingException>(() => StringSupport.GetBytes("x", "no-such-charset"));
			Assert.Throws<JUnsupportedEncodingException>(() => StringSupport.CreateString(new byte[] { 65 }, "no-such-charset"));
			Assert.Throws<JUnsupportedEncodingException>(() => new JOutputStreamWriter(new JByteArrayOutputStream(), "no-such-charset"));
			Assert.Equal("A", StringSupport.CreateString(new byte[] { 65 }, "UTF-8"));
		}

		[Fact]
		public void RandomAccessFileSeeksReadsAndSyncs() {
			string path = Path.GetTempFileName();
			try {
				JRandomAccessFile file = new JRandomAccessFile(path, "rw");
				file.Write(new byte[] { 10, 20, 30, 40 }, 0, 4);
				// The pointer sits just past the four written bytes.
				Assert.Equal(4, file.GetFilePointer());
				// After Sync, a separate read of the path sees all four bytes while the file is
				// still open.
				file.GetFD().Sync();
				Assert.Equal(new byte[] { 10, 20, 30, 40 }, File.ReadAllBytes(path));

				file.Seek(1);
				byte[] read = new byte[2];
				file.ReadFully(read, 0, 2);
				Assert.Equal(new byte[] { 20, 30 }, read);
				// Seek(1) plus two bytes read leaves the pointer at 3 of 4, so reading two more
				// throws.
				Assert.Throws<EndOfStreamException>(() => file.ReadFully(read, 0, 2));
				file.Close();
				// Mode "w" is rejected with ArgumentException; the test itself opens the file with
				// "rw".
				Assert.Throws<ArgumentException>(() => new JRandomAccessFile(path, "w"));
			} finally {
				File.Delete(path);
			}
		}
	}
}
