namespace BrileRix.Framework.Text
{
  using System;
  using System.Text.RegularExpressions;

  /// <summary>
  /// The Regular Expression processing class.
  /// </summary>
  public class JRegex
  {
    /// <summary>
    /// Default Constructor for the regular expression processor.
    /// </summary>
    public JRegex()
    {
    }

    /// <summary>
    /// The string replace expression.  Modification to support Perl REgEx.
    /// The original JAVA Code does not support "s" style requests.
    /// </summary>
    public static string Replace(string fullPattern, String input)
    {
      // Expects the form s<sep>pattern<sep>replacement<sep>, where the separator is whatever
      // character follows "s". For example, "s#a+#b#" turns "caat" into "cbt".
      string s = fullPattern.TrimStart();

      if (s.StartsWith("s"))
      {
        string sep = s.Substring(1, 1);
        // The search starts after the separator itself, at index 2.
        int ndx = s.IndexOf(sep, 2);
        int lastNdx = s.LastIndexOf(sep);

        if (ndx == -1 || lastNdx == -1)
        {
          throw new NotSupportedException("Separator character not found in the Perl substitution pattern: " + fullPattern);
        }
			
        string pattern = s.Substring(2, ndx - 2);
        // Text after the last separator, such as Perl flags, is ignored. If the middle and last
        // separators are the same one, the length goes negative and Substring throws.
        string substitution = s.Substring(ndx + 1, lastNdx - ndx - 1);

        // The replacement uses .NET syntax, where $1 refers to a group and \1 does not.
        return System.Text.RegularExpressions.Regex.Replace(input, pattern, substitution);
      }
      throw new NotSupportedException("The Perl substitution expression should be of the form s#pattern_string#subst_string# Failed to process the expression: " + fullPattern);
    }
  }
}
