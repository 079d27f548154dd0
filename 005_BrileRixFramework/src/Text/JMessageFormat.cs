namespace BrileRix.Framework.Text {
  using System;
  using System.Globalization;
  using System.Text;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Util;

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
      // Java MessageFormat rules: '' is a quote, text between single quotes is literal, and {n},
      // {n,type} or {n,type,style} puts in argument n. A pattern that breaks them gives a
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
      Object arg = arguments[n];
      string type = parts[1] == null ? "" : parts[1].Trim().ToLowerInvariant();
      string style = parts[2] == null ? "" : parts[2];
      string key = style.Trim().ToLowerInvariant();
      // A null argument (made "null" above) is written as "null" whatever its format.
      if (type.Length == 0 || "null".Equals(arg)) return String.Format("{0}", arg);
      switch (type) {
        case "number":
          double d = toDouble(arg);
          if (key == "currency") return d.ToString("C");
          if (key == "integer") d = Math.Round(d);
          string fmt = key == "" ? "#,##0.###" : key == "integer" ? "#,##0" : key == "percent" ? "#,##0%" : style;
          return new JDecimalFormat(fmt).Format(d);
        case "date":
        case "time":
          JDate date = arg is DateTime ? JDate.CreateDateFromLocal((DateTime) arg) : arg as JDate;
          if (date == null) throw new FormatException("Cannot format given Object as a Date");
          JDateFormat df;
          if (key == "" || key == "short" || key == "medium" || key == "long" || key == "full") {
            int ds = key == "short" ? JDateFormat.SHORT : JDateFormat.LONG;
            df = type == "date" ? JDateFormat.GetDateInstance(ds) : JDateFormat.GetTimeInstance(ds);
          } else {
            df = new JSimpleDateFormat(style);
          }
          return df.Format(date);
        case "choice":
          // A chosen text that holds a '{' is formatted again with the same arguments.
          string text = formatChoice(toDouble(arg), style);
          return text.IndexOf('{') >= 0 ? realFormat(text, arguments) : text;
        default:
          throw new FormatException("unknown format type: " + parts[1]);
      }
    }

    private static double toDouble(Object arg) {
      if (arg is JNumber) return ((JNumber) arg).DoubleValue();
      TypeCode t = Type.GetTypeCode(arg.GetType());
      if (t < TypeCode.SByte || t > TypeCode.Decimal) {
        throw new FormatException("Cannot format given Object as a Number");
      }
      return Convert.ToDouble(arg, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A choice style is "limit#text|limit<text|...": '#' takes numbers from the limit on, '<'
    /// numbers above it; the last limit the number reaches chooses, else the first text.
    /// </summary>
    private static string formatChoice(double d, string style) {
      StringBuilder seg = new StringBuilder();
      string result = null;
      double limit = 0;
      bool above = false, inQuote = false, inText = false, done = false;
      for (int i = 0; i <= style.Length; i++) {
        char c = i < style.Length ? style[i] : '|';
        if (c == '\'' && i + 1 < style.Length && style[i + 1] == '\'') {
          seg.Append(style[++i]);
        } else if (c == '\'') {
          inQuote = !inQuote;
        } else if (inQuote && i < style.Length) {
          seg.Append(c);
        } else if (!inText && (c == '#' || c == '<' || c == '\u2264')) {
          string s = seg.ToString().Trim();
          limit = s == "\u221E" ? double.PositiveInfinity : s == "-\u221E" ? double.NegativeInfinity
                                 : double.Parse(s, CultureInfo.InvariantCulture);
          above = c == '<';
          inText = true;
          seg.Length = 0;
        } else if (c == '|') {
          if (!inText) throw new FormatException("Each interval must contain a number before a format");
          if (!done && (result == null || (above ? d > limit : d >= limit))) result = seg.ToString();
          else done = true;
          inText = false;
          seg.Length = 0;
        } else {
          seg.Append(c);
        }
      }
      return result;
    }
  }
}
