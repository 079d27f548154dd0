using System;
using System.IO;

namespace BrileRix.Logging
{
	/// <summary>
	/// Writes records to a file, or to a rotating set of "count" files of about "limit" bytes
	/// each. The pattern uses '/' between names, "%t" for the temporary directory, "%h" for the
	/// user's home, "%g" for the generation (0 is the newest), "%u" for a unique number (0 here)
	/// and "%%" for '%'. A set of more than one file without "%g" gets ".%g" at the end. Level
	/// ALL and an XMLFormatter at first.
	/// </summary>
	public class FileHandler : StreamHandler
	{
		private readonly string Pattern;
		private readonly int Limit;
		private readonly int Count;

		public FileHandler(string pattern, bool append) : this(pattern, 0, 1, append)
		{
		}

		public FileHandler(string pattern, int limit, int count) : this(pattern, limit, count, false)
		{
		}

		public FileHandler(string pattern, int limit, int count, bool append)
		{
			if (pattern == null || pattern.Length == 0 || limit < 0 || count < 1)
				throw new ArgumentException("Bad file handler settings: " + pattern + ", " + limit + ", " + count);
			Pattern = pattern;
			Limit = limit;
			Count = count;
			SetLevel(Level.ALL);
			SetFormatter(new XMLFormatter());
			Open(append);
		}

		private void Open(bool append)
		{
			string file = Generate(0);
			string dir = Path.GetDirectoryName(Path.GetFullPath(file));
			if (!Directory.Exists(dir))
				throw new IOException("No directory for the log file " + file);
			SetOutputStream(new FileStream(file, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
		}

		/// <summary>The file name of one generation.</summary>
		private string Generate(int generation)
		{
			string pattern = Pattern;
			if (Count > 1 && pattern.IndexOf("%g") < 0)
				pattern = pattern + ".%g";
			System.Text.StringBuilder name = new System.Text.StringBuilder();
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				char next = i + 1 < pattern.Length ? pattern[i + 1] : '\0';
				if (c == '/')
				{
					name.Append(Path.DirectorySeparatorChar);
					continue;
				}
				if (c != '%' || "thgu%".IndexOf(next) < 0 || next == '\0')
				{
					name.Append(c);
					continue;
				}
				i++;
				if (next == 't')
					name.Append(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar));
				else if (next == 'h')
					name.Append(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
				else if (next == 'g')
					name.Append(generation);
				else if (next == 'u')
					name.Append(0);
				else
					name.Append('%');
			}
			return name.ToString();
		}

		public override void Publish(LogRecord record)
		{
			lock (this)
			{
				base.Publish(record);
				Flush();
				if (Limit > 0 && Written() >= Limit)
					Rotate();
			}
		}

		/// <summary>Closes the file, moves each generation one up (the oldest is dropped) and starts generation 0 again.</summary>
		private void Rotate()
		{
			Close();
			try
			{
				for (int i = Count - 2; i >= 0; i--)
				{
					string from = Generate(i);
					string to = Generate(i + 1);
					if (File.Exists(from))
					{
						if (File.Exists(to))
							File.Delete(to);
						File.Move(from, to);
					}
				}
				Open(false);
			}
			catch (Exception ex)
			{
				ReportError(null, ex, OPEN_FAILURE);
			}
		}
	}
}
