namespace BrileRix.Framework.Text {
  using System;
  using System.Globalization;
  using System.Text;

  /// <summary>
  /// Description of JMessageFormat.
  /// </summary>
  public class JMessageFormat {
    private string theFormat;

    public JMessageFormat(string format)
    {
      theFormat = format;
    }

    public StringBuilder Format(System.Object[] source, StringBuilder buf, object ignore)
    {
      // The arguments array is changed in place: nulls and exceptions are replaced before
      // formatting.
      string s = realFormat(theFormat, source);
      return buf.Append(s);
    }
    
    public static String Format(String pattern, params Object[] arguments)
    {
      return realFormat(pattern, arguments);
    }

    private static void fixupEntries(System.Object[] source) {
      for (int i = 0; i < source.Length; i++) {
        // This turns nulls into "null" and exceptions into their message, so the output matches
        // Java rather than the .NET text.
        if (source[i] == null) {
          source[i] = "null";
        } else if (source[i] is System.Exception) {
          System.Exception e = (System.Exception)source[i];
          source[i] = e.Message;
        }
      }
    }

    public static String realFormat(String pattern, Object[] arguments) {
      // With no arguments the pattern is returned as it is, as the logging formatter does, so
      // "{0}" and quotes stay literal.
      if (arguments == null || arguments.Length == 0) return pattern;
      JMessageFormat.fixupEntries(arguments);
      // Java MessageFormat rules: '' is a quote, text between single quotes is literal, and {n}
      // puts in argument n. A pattern that breaks them or names a format type gives a
      // FormatException.
      StringBuilder buf = new StringBuilder();
      bool inQuote = false;
      for (int i = 0; i < pattern.Length; i++) {
        char c = pattern[i];
        if (c == '\'') {
          if (i + 1 < pattern.Length && pattern[i + 1] == '\'') buf.Append(pattern[++i]);
          else inQuote = !inQuote;
        } else if (c != '{' || inQuote) {
          buf.Append(c);
        } else {
          // The argument runs to its matching '}'; quotes and inner braces are kept for the style.
          string[] parts = new string[3];
          StringBuilder seg = new StringBuilder();
          int part = 0, depth = 0;
          bool quoted = false;
          for (i++; ; i++) {
            if (i >= pattern.Length) throw new FormatException("Unmatched braces in the pattern.");
            c = pattern[i];
            if (c == '\'') quoted = !quoted;
            if (!quoted && c == ',' && part < 2) {
              parts[part++] = seg.ToString();
              seg.Length = 0;
              continue;
            }
            if (!quoted && c == '}') {
              if (depth == 0) break;
              depth--;
            }
            if (!quoted && c == '{') depth++;
            seg.Append(c);
          }
          parts[part] = seg.ToString();
          buf.Append(formatArgument(parts, arguments));
        }
      }
      return buf.ToString();
    }

    private static string formatArgument(string[] parts, Object[] arguments) {
      int n;
      if (!int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out n)) {
        throw new FormatException("can't parse argument number: " + parts[0]);
      }
      // An argument that is not given is written as its place, as Java does.
      if (n >= arguments.Length) return "{" + n + "}";
      // A format type ({n,number} and the like) is not supported.
      if (parts[1] != null) throw new FormatException("unknown format type: " + parts[1]);
      return String.Format("{0}", arguments[n]);
    }
  }
}
