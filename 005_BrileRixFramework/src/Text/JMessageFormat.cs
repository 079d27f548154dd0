namespace BrileRix.Framework.Text {
  using System;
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
      String retVal = null;

      // With no arguments the pattern is returned as it is, so "{0}" stays literal and escaped
      // braces are not unescaped.
      if (arguments == null || arguments.Length == 0) return pattern;
      JMessageFormat.fixupEntries(arguments);
      // Uses .NET composite format rules, so Java-only syntax such as {0,number} or quotes around
      // literals is not understood.
      retVal = String.Format(pattern, arguments);

      return retVal;
    }
  }
}
