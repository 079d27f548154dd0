/*
 * Reads a script of commands separated by blank lines and hands each complete command to a
 * SingleLineExecutor. Process gathers trimmed lines until a blank line or end of input, then
 * executes the gathered text.
 */
using BrileRix.Framework.IO;
using System;

namespace BrileRix.DataStore.Util
{

	public class MultiLineReader
	{
		private JBufferedReader Buffer;
		private SingleLineExecutor Sle;

		public MultiLineReader(JBufferedReader br, SingleLineExecutor sle)
		{
			Buffer = br;
			Sle = sle;
		}

		public virtual void Process()
		{
			String nextLine;
			String cmd = null;
			JBufferedReader br = Buffer;
				
			for(nextLine = GetNextLine(br); nextLine != null; )
			{
				if (cmd == null)
					cmd = nextLine;
				else
					cmd += Framework.Support.ToString( nextLine);
				nextLine = GetNextLine(br);
				if ( (nextLine == null || nextLine.Length  == 0) && cmd.Length > 0)
				{
					Sle.Execute(cmd);
					cmd = null;
				}
			}
		}

		private String GetNextLine(JBufferedReader br)
		{
			String next = br.ReadLine();
			if (next != null)
			{
				next = next.Trim();
				// Lines starting with # count as blank, so a comment also ends the current
				// command.
				if (next.StartsWith("#"))
					next = "";
			}
			return next;
		}
	}
}
