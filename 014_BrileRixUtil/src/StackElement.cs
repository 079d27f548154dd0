/*
 * Turns a printed exception trace into an array of frame records and searches that array.
 * StackTrace prints the exception into a string writer and reads the text back line by line. Each
 * "at Class.method(File:line)" line becomes a StackElement holding class, method, file and line
 * number. StackElement.ToString writes that same text form back out. FirstFrameAfter scans a
 * parsed array for the first frame past a run of frames whose class names share a prefix.
 */
using System;
using System.Text;

namespace BrileRix.Util
{
	public class StackElement
	{
		/// <summary>
		/// The parser compares the text inside the parentheses against these two strings, so
		/// editing them changes both what is printed and what is recognised.
		/// </summary>
		internal const String NATIVE_METHOD = "Native Method";
		internal const String UNKNOWN_SOURCE = "Unknown Source";

		private String M_klass;
		private String M_meth;
		private String M_file;
		/// <summary>
		/// A value of -2 marks a native frame and -1 marks an unknown line; only values of 0 or
		/// more are printed after a colon.
		/// </summary>
		private int M_line;

		internal StackElement(String klass, String meth, String file, int line)
		{
			M_klass = klass;
			M_meth = meth;
			M_file = file;
			M_line = line;
		}

		public virtual String GetClassName()
		{
			return M_klass;
		}


		public virtual String GetMethodName()
		{
			return M_meth;
		}


		public virtual String GetFileName()
		{
			return M_file;
		}


		public virtual int GetLineNumber()
		{
			return M_line;
		}


		public virtual bool IsNativeMethod()
		{
			return M_line == -2;
		}


		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(M_klass).Append(".").Append(M_meth).Append("(");
			if (IsNativeMethod())
			{
				sb.Append(NATIVE_METHOD);
			}
			else if (M_file != null)
			{
				sb.Append(M_file);
				if (M_line >= 0)
				{
					sb.Append(":").Append(M_line);
				}
			}
			else
			{
				sb.Append(UNKNOWN_SOURCE);
			}
			sb.Append(")");
			return sb.ToString();
		}


		public override bool Equals(Object other)
		{
			if (other == null || !(other is StackElement))
			{
				return false;
			}
			StackElement ste = (StackElement) other;
			// All four fields take part, and GetHashCode combines the same four fields, so
			// elements that compare equal also hash alike.
			return ObjectUtil.Equals2(M_klass, ste.M_klass)
				&& ObjectUtil.Equals2(M_meth, ste.M_meth)
				&& ObjectUtil.Equals2(M_file, ste.M_file)
				&& M_line == ste.M_line;
		}


		public override int GetHashCode()
		{
			// Each field's hash is folded into the running result, starting from 0, in the same
			// order the fields are compared in Equals.
			int result = ObjectUtil.HashCode(M_klass, 0);
			result = ObjectUtil.HashCode(M_meth, result);
			result = ObjectUtil.HashCode(M_file, result);
			result = ObjectUtil.HashCode(M_line, result);
			return result;
		}
	}

    public class StackTrace
    {
        /// <summary>
        /// This shared zero-length array is returned whenever no frame is parsed or reading fails.
        /// </summary>
        private static readonly StackElement[] EMPTY_ARRAY = new StackElement[0];

        private StackTrace() { }

        public static String GetStackTrace()
        {
            return GetStackTrace(new Exception());
        }

        public static String GetStackTrace(Exception t)
        {
            BrileRix.Framework.IO.JStringWriter writer = new BrileRix.Framework.IO.JStringWriter();
            BrileRix.Framework.IO.JPrintWriter pw = new BrileRix.Framework.IO.JPrintWriter(writer, false);
            BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToWriter(t, pw);
            pw.Flush();
            return writer.ToString();
        }

        public static StackElement[] GetStackElements()
        {
            // A discard of 1 skips the first frame line of the printed trace.
            return GetStackElements(new Exception(), 1);
        }

        public static StackElement[] GetStackElements(Exception t)
        {
            return GetStackElements(t, 0);
        }

        /// <summary>
        /// The discard count applies to every line beginning with "at ", and lines are counted
        /// before parsing, so skipped lines count even if they are malformed.
        /// </summary>
        public static StackElement[] GetStackElements(Exception t, int discard)
        {
            BrileRix.Framework.Util.JArrayList results = new BrileRix.Framework.Util.JArrayList();
            try
            {
                BrileRix.Framework.IO.JStringWriter writer = new BrileRix.Framework.IO.JStringWriter();
                BrileRix.Framework.IO.JPrintWriter pw = new BrileRix.Framework.IO.JPrintWriter(writer, false);
                BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToWriter(t, pw);
                pw.Flush();
                String st = writer.ToString();

                BrileRix.Framework.IO.JBufferedReader br = new BrileRix.Framework.IO.JBufferedReader(new BrileRix.Framework.IO.JStringReader(st));
                {
                    String line = br.ReadLine();
                    String klass;
                    String meth;
                    String file;
                    int lineno;
                    int count = 0;
                    for (; line != null; line = br.ReadLine())
                    {
                        // Trimming strips the indentation of frame lines so that the "at " prefix
                        // check can match.
                        line = line.Trim();
                        if (line.StartsWith("at "))
                        {
                            count++;
                            if (count <= discard)
                            {
                                continue;
                            }
                            int op = line.IndexOf('(');
                            if (op < 0)
                            {
                                continue;
                            }
                            int cp = line.IndexOf(')', op);
                            if (cp < 0)
                            {
                                continue;
                            }
                            // The search runs backward from the parenthesis, so the last dot
                            // splits class from method: "at a.b.C.run(C.java:5)" gives class
                            // "a.b.C" and method "run".
                            int dot = line.LastIndexOf('.', op);
                            if (dot < 0)
                            {
                                continue;
                            }
                            // The search runs backward from the closing parenthesis. A colon at or
                            // before the opening parenthesis lies outside the file part, so that
                            // line is dropped.
                            int file_line_colon = line.LastIndexOf(':', cp);
                            if (file_line_colon >= 0 && file_line_colon <= op)
                            {
                                continue;
                            }
                            klass = line.Substring(3, dot - 3);
                            meth = line.Substring(dot + 1, op - (dot + 1));
                            if (file_line_colon < 0)
                            {
                                // With no colon, the text inside the parentheses is one of three
                                // things. "Native Method" gives line -2, "Unknown Source" gives a
                                // null file and -1, and anything else is taken as a file name with
                                // line -1.
                                String thing = line.Substring(op + 1, cp - (op + 1));
                                if (StackElement.NATIVE_METHOD.Equals(thing))
                                {
                                    file = null;
                                    lineno = -2;
                                }
                                else if (StackElement.UNKNOWN_SOURCE.Equals(thing))
                                {
                                    file = null;
                                    lineno = -1;
                                }
                                else
                                {
                                    file = thing;
                                    lineno = -1;
                                }
                            }
                            else
                            {
                                file = line.Substring(op + 1, file_line_colon - (op + 1));
                                try
                                {
                                    // "C.java:abc" keeps the file "C.java", and the failed parse
                                    // sets the line to -1.
                                    lineno = BrileRix.Framework.Lang.JInteger.ParseInt(line.Substring(file_line_colon + 1, cp - (file_line_colon + 1)));
                                }
                                catch (FormatException)
                                {
                                    lineno = -1;
                                }
                            }

                            results.Add(new StackElement(klass, meth, file, lineno));
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // An IOException discards any frames already parsed.
                return EMPTY_ARRAY;
            }

            if (results.IsEmpty())
            {
                return EMPTY_ARRAY;
            }
            return (StackElement[])results.ToArray(EMPTY_ARRAY);
        }

        /// <summary>
        /// Returns the index of the first element after the first run of class names starting with
        /// klass. For [X, Log, Log, App] and "Log" the result is 3. The result is -1 if the prefix
        /// never occurs, the run reaches the end, or the stack is empty. Because this is a prefix
        /// match, "Log" also matches "Logger".
        /// </summary>
        public static int FirstFrameAfter(String klass, StackElement[] stack)
        {
            int i = 0;
            int len = stack.Length;

            while (i < len && !stack[i].GetClassName().StartsWith(klass))
            {
                i++;
            }

            while (i < len)
            {
                if (!stack[i].GetClassName().StartsWith(klass))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }
    }
}
