/*
 * Checks the text readers and writers: a buffered reader over string and byte-decoding sources,
 * and print writers and a print stream writing into in-memory sinks. Each test builds its chain by
 * hand and asserts on the exact text that comes out.
 */
using System;
using BrileRix.Framework.IO;
using Xunit;

namespace BrileRix.Tests.IO {
	public class ReadersWritersTests {
		[Fact]
		public void BufferedReaderSplitsLinesAtEveryLineEnding() {
			// The input mixes CRLF, a lone CR and a lone LF, with an empty line between two LFs,
			// so each line-ending form is met once; the last line has no terminator.
			JBufferedReader reader = new JBufferedReader(new JStringReader("one\r\ntwo\rthree\n\nfour"));
			Assert.True(reader.Ready());
			Assert.Equal("one", reader.ReadLine());
			Assert.Equal("two", reader.ReadLine());
			Assert.Equal("three", reader.ReadLine());
			// The two LFs in a row give an empty string, not null.
			Assert.Equal("", reader.ReadLine());
			Assert.Equal("four", reader.ReadLine());
			// Once input is used up, ReadLine gives null and both Read overloads give -1.
			Assert.False(reader.Ready());
			Assert.Null(reader.ReadLine());
			Assert.Equal(-1, reader.Read());
			Assert.Equal(-1, reader.Read(new char[2], 0, 2));
		}

		[Fact]
		public void InputStreamReaderDecodesTheGivenCharset() {
			// The expected text is "café" and then "x", with 0x0A acting as the line break.
			byte[] latin1 = { 0x63, 0x61, 0x66, 0xE9, 0x0A, 0x78 };
			JBufferedReader reader = new JBufferedReader(
				new JInputStreamReader(new JByteArrayInputStream(latin1), "ISO-8859-1"));
			Assert.Equal("caf\u00e9", reader.ReadLine());
			Assert.Equal("x", reader.ReadLine());
			Assert.Null(reader.ReadLine());
		}

		[Fact]
		public void PrintWriterWritesIntoStringAndCharArrayWriters() {
			JStringWriter text = new JStringWriter();
			JPrintWriter printer = new JPrintWriter(text);
			printer.Print(5);
			// Offset 1 and count 3 take "ell" from "hello".
			printer.Write("hello", 1, 3);
			printer.Println(true);
			printer.Flush();
			Assert.Equal("5elltrue" + Environment.NewLine, text.ToString());
			// Cutting the buffer from GetBuffer to length 1 also cuts ToString to "5", so ToString
			// reads that same live buffer.
			text.GetBuffer().Length = 1;
			Assert.Equal("5", text.ToString());

			JCharArrayWriter chars = new JCharArrayWriter();
			// Offset 1 and count 2 pick 'b' and 'c'.
			new JPrintWriter(chars).Write(new char[] { 'a', 'b', 'c' }, 1, 2);
			Assert.Equal(new char[] { 'b', 'c' }, chars.ToCharArray());
		}

		[Fact]
		public void PrintStreamWritesTextToAByteArray() {
			JByteArrayOutputStream bytes = new JByteArrayOutputStream();
			JPrintStream stream = new JPrintStream(bytes);
			stream.Print("x=");
			stream.Println(1.5);
			Assert.False(stream.CheckError());
			Assert.Equal("x=1.5" + Environment.NewLine, System.Text.Encoding.UTF8.GetString(bytes.ToByteArray()));
		}
	}
}
