using System;
using System.IO;
using System.Text;

namespace BrileRix.Logging
{
	/// <summary>
	/// Writes formatted records to a stream in UTF-8: the formatter's head before the first
	/// record, its tail when the stream is closed or replaced.
	/// </summary>
	public class StreamHandler : Handler
	{
		private Stream Output;
		private TextWriter Writer;
		private bool DoneHeader;

		public StreamHandler()
		{
			SetLevel(Level.INFO);
			SetFormatter(new SimpleFormatter());
		}

		public StreamHandler(Stream output, Formatter formatter)
		{
			SetLevel(Level.INFO);
			SetFormatter(formatter);
			SetOutputStream(output);
		}

		/// <summary>Closes the current stream (with the tail written) and takes the new one.</summary>
		protected virtual void SetOutputStream(Stream output)
		{
			if (output == null)
				throw new ArgumentNullException("output");
			lock (this)
			{
				FlushAndClose();
				Output = output;
				Writer = new StreamWriter(output, new UTF8Encoding(false));
				DoneHeader = false;
			}
		}

		public override void Publish(LogRecord record)
		{
			lock (this)
			{
				if (!IsLoggable(record))
					return;
				string msg;
				try
				{
					msg = GetFormatter().Format(record);
				}
				catch (Exception ex)
				{
					ReportError(null, ex, FORMAT_FAILURE);
					return;
				}
				try
				{
					if (!DoneHeader)
					{
						Writer.Write(GetFormatter().GetHead(this));
						DoneHeader = true;
					}
					Writer.Write(msg);
				}
				catch (Exception ex)
				{
					ReportError(null, ex, WRITE_FAILURE);
				}
			}
		}

		public override bool IsLoggable(LogRecord record)
		{
			return Writer != null && record != null && base.IsLoggable(record);
		}

		public override void Flush()
		{
			lock (this)
			{
				if (Writer == null)
					return;
				try
				{
					Writer.Flush();
				}
				catch (Exception ex)
				{
					ReportError(null, ex, FLUSH_FAILURE);
				}
			}
		}

		public override void Close()
		{
			lock (this)
			{
				FlushAndClose();
			}
		}

		private void FlushAndClose()
		{
			if (Writer == null)
				return;
			try
			{
				if (!DoneHeader)
					Writer.Write(GetFormatter().GetHead(this));
				Writer.Write(GetFormatter().GetTail(this));
				Writer.Flush();
				Writer.Close();
			}
			catch (Exception ex)
			{
				ReportError(null, ex, CLOSE_FAILURE);
			}
			Writer = null;
			Output = null;
		}

		/// <summary>The number of bytes in the stream so far, or -1 when it cannot tell.</summary>
		internal long Written()
		{
			lock (this)
			{
				return Output != null && Output.CanSeek ? Output.Length : -1;
			}
		}
	}
}
