using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
using BrileRix.Util.Text;

namespace BrileRix.Util
{


	/// File utilities.
	///
	///@since    alpha
	//--------------------------------------------------

	public class FileUtil
	{
		/// Recursively remove a file or directory.
		///@param  f  the file or directory to remove.
		//----------------------------------------

		public static void RecursiveRemove(JFile f)
		{

			// A null or missing file is ignored rather than reported.
			if (f != null && f.Exists())
			{
				if (f.IsDirectory())
				{
					string[] fs = f.List();
					for (int i = 0; i < fs.Length; i++)
					{
						JFile next = new JFile(f.GetAbsolutePath(), fs[i]);
						// Entries that are neither directory nor file are left alone, which can
						// make the final Delete of the parent fail.
						if (next.IsDirectory())
						{
							RecursiveRemove(next);
						}
						else if (next.IsFile())
						{
							next.Delete();
						}
					}
				}
				// The directory is deleted last, after its entries are emptied; Delete's result is
				// not checked.
				f.Delete();
			}
		}

		/// Repeatedly read until buffer has been filled, or EOF reached.  Later
		/// versions of java.io have additional APIs for this, but this
		/// implementation is python-2/Java-1.1 compatible.
		///
		///@param  is  source of data to read
		///@param  buf  buffer to fill.
		/// @return the number of bytes read
		///@exception  IOException on any I/O error.
		//-------------------------------------------

		public static int ReadFully(JInputStream @is, byte[] buf)
		{
			int total = 0;
			// A first read returning -1 means immediate end of stream and gives 0.
			int count = @is.Read(buf);
			if (count >= 0)
			{
				total += count;
				// Loops because a single Read may return fewer bytes than asked; the result is
				// below buf.Length only at end of stream.
				while (total < buf.Length)
				{
					count = @is.Read(buf, total, buf.Length - total);
					if (count < 0)
					{
						break;
					}
					total += count;
				}
			}
			return total;
		}

		/// Copies file from url to file handling directories.
		/// If url points to file, the file outFile must also specify a file.
		/// if url points to directory, the file must also specify a directory.
		///
		///@param  url  source url
		///@param  outFile  destination file
		///@exception  IOException  on I/O errors.
		//-----------------------------------------------

		public static void Copy(JUrl inURL, JFile outFile)
		{

			JInputStream inStream = null;
			JFileOutputStream outStream = null;

			string filename;
			JFile probe;
			// When the target is an existing directory, the file keeps the last segment of the URL
			// path as its name.
			if (outFile.Exists())
			{
				if (outFile.IsDirectory())
				{
					filename = inURL.GetPath();
					probe = new JFile(filename);
					filename = probe.GetName();
					outFile = new JFile(outFile, filename);
				}
			}

			// Both streams are closed by the stream copy, including the file output.
			inStream = inURL.OpenStream();
			outStream = new JFileOutputStream(outFile);
			Copy(inStream, outStream, true);
		}

		/// Copy from a file on disk to an output stream.
		///@param  inFile  source
		///@param  outStream  destination
		///@param  closeOutput  whether to close the output stream
		///@exception  IOException  on I/O errors.
		//------------------------------------------

		public static void Copy(JFile inFile, JOutputStream outStream, bool closeOutput)
		{

			JFileInputStream inStream = null;
			inStream = new JFileInputStream(inFile);
			// A constructor never yields null, so this test is always true; a missing file throws
			// from the constructor.
			if (inStream != null)
			{
				Copy(inStream, outStream, closeOutput);
			}
		}

		/// Copy from a file on disk to a file on disk.
		///@param  inFile  source
		///@param  outFile  destination
		///@exception  IOException  on I/O errors.
		//------------------------------------------

		public static void Copy(JFile inFile, JFile outFile)
		{

			JFileInputStream inStream = null;
			JFileOutputStream outStream = null;
			if (outFile.Exists())
			{
				if (outFile.IsDirectory())
				{
					// An existing directory target receives a file with the source's name.
					outFile = new JFile(outFile, inFile.GetName());
				}
			}
			inStream = new JFileInputStream(inFile);
			outStream = new JFileOutputStream(outFile);
			Copy(inStream, outStream, true);
		}

		/// Copy from an input stream to a file.
		///@param  inStream  source
		///@param  outFile  destination
		///@param  closeOutput  whether to close the output stream
		///@exception  IOException  on I/O errors.
		//----------------------------------------

		public static void Copy(JInputStream inStream, JFile outFile, bool closeOutput)
		{

			JFileOutputStream outStream = null;
			outStream = new JFileOutputStream(outFile);
			if (outStream != null)
			{
				Copy(inStream, outStream, closeOutput);
			}
		}

		/// Copy from an input stream to an output stream.
		///@param  inStream  source
		///@param  outStream  destination
		///@param  closeOutput  whether to close the output stream
		///@exception  IOException  on I/O errors.
		//--------------------------------------------

		public static void Copy(JInputStream inStream, JOutputStream outStream, bool closeOutput)
		{

			byte[] data = new byte[8192];
			int count = inStream.Read(data);
			// Stops at the first read of zero or less, so a stream that returns 0 before its end
			// is cut short.
			while (count > 0)
			{
				outStream.Write(data, 0, count);
				count = inStream.Read(data);
			}
			// The input is always closed here, whatever closeOutput says; callers lose the input
			// stream after any copy.
			inStream.Close();
			if (closeOutput)
			{
				outStream.Close();
			}
			else
			{
				// When the output stays open it is flushed so the copied bytes are not left in a
				// buffer.
				outStream.Flush();
			}
		}

		/// Copy from a reader to a writer.
		///@param  inStream  source
		///@param  outStream  destination
		///@param  closeOutput  whether to close the output stream
		///@exception  IOException  on I/O errors.
		//--------------------------------------------

		public static void Copy(JReader inStream, JWriter outStream, bool closeOutput)
		{

			char[] data = new char[8192];
			int count = inStream.Read(data);
			while (count > 0)
			{
				outStream.Write(data, 0, count);
				count = inStream.Read(data);
			}
			// As with the byte copy, the reader is always closed and only the writer's fate
			// depends on closeOutput.
			inStream.Close();
			if (closeOutput)
			{
				outStream.Close();
			}
			else
			{
				outStream.Flush();
			}
		}

		/// Read an entire input stream into a byte array.
		///
		/// Callers should close the stream if appropriate.
		///
		///@param  inStream  source
		///@exception  IOException  on I/O errors.
		///@return  all the bytes read.
		//-------------------------------------------------

		public static byte[] CopyToBytes(JInputStream inStream)
		{
			return CopyToBytes(inStream, false);
		}

		/// Read an entire input stream into a byte array.
		///
		///@param  inStream  source
		///@param  closeStream  whether to close the input stream
		///@exception  IOException  on I/O errors.
		///@return  all the bytes read.
		//-------------------------------------------------

		public static byte[] CopyToBytes(JInputStream inStream, bool closeStream)
		{

			JByteArrayOutputStream outStream = new JByteArrayOutputStream();
			// Closing a byte array stream has no effect on ToByteArray, so the bytes are still
			// available afterwards.
			if (closeStream)
			{
				Copy(inStream, outStream, closeStream);
			}
			else
			{
				byte[] data = new byte[8192];
				int count = inStream.Read(data);
				while (count > 0)
				{
					outStream.Write(data, 0, count);
					count = inStream.Read(data);
				}
			}
			return outStream.ToByteArray();
		}

		/// Read an entire file into a buffer.
		///@param  inFile  source
		///@exception  IOException  on I/O errors.
		///@return  all the bytes read.
		//-------------------------------------------------

		public static byte[] CopyToBytes(JFile inFile)
		{
			JFileInputStream inStream = new JFileInputStream(inFile);
			return CopyToBytes(inStream, true);
		}

		/// Read an entire reader stream into a buffer.
		///
		/// Callers should close the stream if appropriate.
		///
		///@param  inStream  source
		///@exception  IOException  on I/O errors.
		///@return  a string corresponding to all the characters read.
		//-------------------------------------------------

		public static string CopyToString(JReader inStream)
		{
			return CopyToString(inStream, false);
		}

		/// Read an entire reader stream into a buffer.
		///@param  inStream  source
		///@exception  IOException  on I/O errors.
		///@return  a string corresponding to all the characters read.
		//-------------------------------------------------

		public static string CopyToString(JReader inStream, bool closeReader)
		{

			JStringWriter outStream = new JStringWriter();
			Copy(inStream, outStream, closeReader);
			return outStream.ToString();
		}


		/// Read an entire input stream into a string buffer.
		///
		/// Callers should close the stream if appropriate.  This method can
		/// be used to turn a stream into a string, or an input URI into a
		/// string, as in the following statements:
		/// <code>
		///        string contents = CopyToString(new InputStreamReader(aURL.OpenStream()));
		/// or
		///        string contents = CopyToString(new InputStreamReader(new URL("file:" + aFile)
		///                                                                       .OpenStream()));
		/// </code>
		///@param  inStream  source
		///@exception  IOException  on I/O errors.
		///@return  a string corresponding to all the characters read.
		//-------------------------------------------------

		public static string CopyToString(JInputStream inStream, string encoding)
		{
			return CopyToString(inStream, encoding, false);
		}

		/// Read an entire input stream into a string buffer.
		///
		/// Callers should close the stream if appropriate.  This method can
		/// be used to turn a stream into a string, or an input URI into a
		/// string, as in the following statements:
		/// <code>
		///        string contents = CopyToString(new InputStreamReader(aURL.OpenStream()));
		/// or
		///        string contents = CopyToString(new InputStreamReader(new URL("file:" + aFile)
		///                                                                       .OpenStream()));
		/// </code>
		///@param  inStream  source
		///@exception  IOException  on I/O errors.
		///@return  a string corresponding to all the characters read.
		//-------------------------------------------------

		public static string CopyToString(JInputStream inStream, string encoding, bool closeStream)
		{

			// The encoding name is passed through; an unknown name fails when the reader is
			// created.
			JInputStreamReader reader = new JInputStreamReader(inStream, encoding);

			return CopyToString(reader, closeStream);
		}

		/// Create a temporary directory using the the Framework3 naming mechanism.
		/// The first name that does not already exist is used and returned.  Nothing
		/// is locked by this implementation, so it cannot be copied from verbatim to
		/// use as general user API.
		///
		///@param  prefix - the prefix to use in the file name, or null for none.
		///@param  suffix - the suffix (e.g. ".tmp") to use in the file name, or null
		/// 		for 'tmp'.  Preceding dot and 'tmp' are generated if not present.
		///@param  parent - parent directory, or null for default java.io.tmpdir from
		///		JSystem.Properties.
		///@throws  System.NullReferenceException - if the prefix is null.
		///@throws	ArgumentException - if the given parent directory does not exist.
		///@throws  IOException - Exception indicating that the temp directory could not
		///		be created within 1000 attempts.
		///@return  A java.io.File object referring to the temporary directory.
		public static JFile MakeTempDir(string prefix, string suffix, JFile parent)
		{

			// Bounds the search for an unused name; after 1000 collisions an IOException is
			// thrown.
			int maxTries = 1000;

			//make sure we have a prefix
			if (prefix == null)
			{
				throw new System.NullReferenceException("prefix is null");
			}

			//make sure we have a suffix
			if (suffix == null)
			{
				// A suffix is always normalised to start with a dot; "tmp" becomes ".tmp".
				suffix = ".tmp";
			}
			else if (!suffix.StartsWith("."))
			{
				suffix = "." + suffix;
			}

			//make sure we have a directory
			if (parent == null)
			{
				// Only a caller-given parent is checked for existence; the default temp directory
				// is not.
				parent = new JFile(JSystem.GetProperty("java.io.tmpdir"));
			}
			else if (!parent.Exists())
			{
				throw new System.ArgumentException("Parent directory '" + parent.GetPath() + "' does not exist");
			}

			// Seeded by the clock, so two calls in the same millisecond produce the same sequence
			// of names.
			JRandom random = new JRandom(JSystem.CurrentTimeMillis());
			for (int i = 0; i < maxTries; i++)
			{
				string tempName = MakeTempFileNameImpl(random, prefix, suffix);

				JFile tempDir = new JFile(parent, tempName);
				// Mkdir fails when the name exists, so the first successful Mkdir both checks and
				// claims the name.
				if (tempDir.Mkdir())
				{
					return tempDir;
				}
			}

			string msg = Package.Errors.GetText("temp-dir-create-failed", new object[] { parent.GetPath(), JInteger.ToString(maxTries) });

			throw new System.IO.IOException(msg);
		}

		/// Make a temp name as defined by JDK1.2 File.CreateTempFile.
		///
		///@param  prefix - the prefix to use in the file name, or null for none.
		///@param  suffix - the suffix (e.g. ".tmp") to use in the file name, or null
		/// 		for 'tmp'.  Preceding dot and 'tmp' are generated if not present.
		///@throws  NullReferenceException - if the prefix is null.
		///@return  A string representing the temp file name.
		public static string MakeTempFileName(string prefix, string suffix)
		{

			//make sure we have a prefix
			if (prefix == null)
			{
				throw new System.NullReferenceException("prefix is null");
			}

			//make sure we have a suffix
			if (suffix == null)
			{
				suffix = ".tmp";
			}
			else if (!suffix.StartsWith("."))
			{
				suffix = "." + suffix;
			}

			JRandom random = new JRandom(JSystem.CurrentTimeMillis());
			return MakeTempFileNameImpl(random, prefix, suffix);
		}

		/// Make a temp name as defined by JDK1.2 File.CreateTempFile.
		///
		///@param  random - a JRandom behaviour to use for the random numbers.
		///@param  prefix - the prefix to use in the file name.
		///@param  suffix - the suffix (e.g. ".tmp" to use in the file name.)
		///@return  A string representing the temp file name.
		private static string MakeTempFileNameImpl(JRandom rand, string prefix, string suffix)
		{

			// Five characters from 36 symbols give 36^5 = 60,466,176 possible names per prefix and
			// suffix.
			int total = 5;
			int len = prefix.Length + suffix.Length + total;
			System.Text.StringBuilder buf = new System.Text.StringBuilder(len);
			StringBuilder.append(buf, prefix);
			for (int i = 0; i < total; ++i)
			{
				int n = rand.NextInt(36);
				char c;
				if (n < 10)
				{
					// Values 0 to 9 map to digits and 10 to 35 to upper-case letters, e.g. 12
					// gives 'C'.
					c = (char)('0' + n);
				}
				else
				{
					c = (char)('A' + (n - 10));
				}
				StringBuilder.append(buf, c);
			}
			StringBuilder.append(buf, suffix);
			return buf.ToString();
		}
	}
}
