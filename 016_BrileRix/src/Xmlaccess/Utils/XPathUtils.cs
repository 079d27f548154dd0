/*
 * Writes text into a buffer as one XPath string literal. It uses apostrophes if the text has none,
 * and quotation marks if it has apostrophes but no quotation marks. When the text has both, it
 * builds a concat() call whose pieces each use a quote the piece lacks.
 */
using System;
using System.Text;
using BrileRix.Framework.Lang;
using BrileRix.Framework;

namespace BrileRix.Xmlaccess.Utils
{

    public class XPathUtils
    {
        private XPathUtils() {} // Not instantiable



        /// <summary>
        /// Appends a quoted string to the buffer, properly handling embedded
        /// quote characters (both apostrophes and quotation marks)
        /// </summary>
        public static void AppendQuotedString(StringBuilder buffer, String content) {
          if (content.IndexOf(APOS) < 0) {
            System_Mappings.StringBuilder.append(buffer, APOS);
            System_Mappings.StringBuilder.append(buffer, content);
            System_Mappings.StringBuilder.append(buffer, APOS);
          } else if (content.IndexOf(QUOT) < 0) {
	          System_Mappings.StringBuilder.append(buffer, QUOT);
	          System_Mappings.StringBuilder.append(buffer, content);
            System_Mappings.StringBuilder.append(buffer, QUOT);
          } else {
            // For a'b"c this branch emits concat('a', "'", 'b"c').
            int length = content.Length;
            int i = 0;
            System_Mappings.StringBuilder.append(buffer, "concat(");
            while (i < length) {
              if (content[i] == APOS) {
                // Consecutive apostrophes go into one quotation-mark piece, because an apostrophe
                // can't appear inside an apostrophe-quoted literal.
                int j = i + 1;
                while (j < length && content[j] == APOS) j++;
                System_Mappings.StringBuilder.append(buffer, QUOT);
                for (int k = i; k < j; k++) System_Mappings.StringBuilder.append(buffer, APOS);
                System_Mappings.StringBuilder.append(buffer, QUOT);
                i = j;
              } else {
                // A non-apostrophe run reaches the next apostrophe or the end, and may hold
                // quotation marks safely.
                int j = content.IndexOf(APOS, i);
                if (j < 0) j = length;
                System_Mappings.StringBuilder.append(buffer, APOS);
                System_Mappings.StringBuilder.append(buffer, StringSupport.Substring(content, i, j));
                System_Mappings.StringBuilder.append(buffer, APOS);
                i = j;
              }
              // The comma is added only between pieces, so none follows the last.
              if (i < length) System_Mappings.StringBuilder.append(buffer, ", ");
            }
            System_Mappings.StringBuilder.append(buffer, ")");
          }
        }



        private static char APOS = '\'';
        private static char QUOT = '"';
    }
}
