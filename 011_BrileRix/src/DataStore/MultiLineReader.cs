using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;

namespace BrileRix.DataStore
{
    /// <summary>Multi line file reader. USes a SingleLineExecutor object to
    /// callback to for each processed line.
    /// 
    /// <version>1.0 - 2/8/2004</version>
    /// </summary>
    public class MultiLineReader
    {
        // internal fields
        private JBufferedReader Buffer;

        private SingleLineExecutor Sle;

        /// <summary>ctor </summary>
        public MultiLineReader(JBufferedReader br, SingleLineExecutor sle)
        {
            // The reader is only read here and never closed; closing it is left to whoever passed
            // it in.
            Buffer = br;
            Sle = sle;
        }

        /// <summary>Reads the whole input, joining consecutive lines into one entry.
        /// Calls back to the passed executor to handle each entry. This method never returns
        /// until Feof is reached.</summary>
        public virtual void Process()
        {
            string str;
            string combined = null;

            var br = Buffer;

            str = GetNextLine(br);
            // An entry ends at a blank or comment line, or at end of input. For "a", "b", "", "c"
            // the executor gets "ab" and then "c". Lines are joined with no separator.
            while (str != null)
            {
                if (combined == null)
                {
                    combined = str;
                }
                else
                {
                    combined += BrileRix.Framework.Support.ToString(str);
                }

                str = GetNextLine(br);

                // combined.Length > 0 keeps runs of blank lines from calling the executor with an
                // empty string.
                if ((str == null || str.Length == 0) && combined.Length > 0)
                {
                    Sle.Execute(combined);
                    combined = null;
                }
            }
        }

        private string GetNextLine(JBufferedReader br)
        {
            var str = br.ReadLine();

            if (str != null)
            {
                str = str.Trim();
                // Only a '#' at the start of the trimmed line marks a comment. The comment line is
                // turned into "" so it also ends the current entry.
                if (str.StartsWith("#"))
                {
                    str = "";
                }
            }

            return str;
        }
    }
}
