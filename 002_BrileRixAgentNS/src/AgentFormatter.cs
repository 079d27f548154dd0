/*
 * Log formatter that rewrites every line break inside a message to the platform line separator
 * before the base formatter runs.
 */
namespace BrileRix.AgentNS {
using System;
using BrileRix.Framework.Lang;
using BrileRix.Logging;

public class AgentFormatter : SimpleFormatter {
    /// <summary>
    /// Taken from the line.separator property, defaulting to "\n" when it is not set.
    /// </summary>
    internal static readonly String LS = JSystem.GetProperty("line.separator",
								"\n");
	
    /// <summary>
    /// Runs only once a break is found. For example, "a\r\nb\nc" becomes "a" + LS + "b" + LS + "c".
    /// The formatted text replaces the record's message.
    /// </summary>
    public override String Format(LogRecord record) {
	String msg = base.FormatMessage(record);
	int i = 0, len = 0;
	if (msg != null) 
	    len = msg.Length;
	while (i < len) {
	    if (msg[i] == '\n' || msg[i] == '\r') {
		char[] chars = msg.ToCharArray();
		int copyStart = 0;
		int j = i;
		System.Text.StringBuilder buf = new System.Text.StringBuilder();
		do {
		    if (chars[j] == '\n' || chars[j] == '\r') {
			BrileRix.System_Mappings.StringBuilder.append(buf, chars, copyStart, j - copyStart); 
				BrileRix.System_Mappings.StringBuilder.append(buf, LS);
			if (j + 1 < len) {
			    char nextChar = chars[j + 1];
			    // A mixed CR/LF pair counts as one break, so it yields one separator; "\r\r"
			    // counts as two.
			    if ((chars[j] == '\n' && nextChar == '\r') || (chars[j] == '\r' && nextChar == '\n'))
				j++;
			}
			j++;
			copyStart = j;
		    } else {
			j++;
		    }
		} while (j < len);
		BrileRix.System_Mappings.StringBuilder.append(buf, chars, copyStart, chars.Length - copyStart);
		record.SetMessage(buf.ToString());
		// Forces the outer loop to end after the single rewrite.
		i = len + 1;
	    }
	    i++;
	}
	
	return base.Format(record);
    }
} // end of class AgentFormatter

} // end of namespace BrileRix.AgentNS
