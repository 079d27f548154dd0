/*
 * Gives StringBuilder the behaviour of Java-style StringBuffer calls. A null object is written as
 * the text "null", end positions are exclusive, and most methods rethrow the builder's
 * ArgumentOutOfRangeException as IndexOutOfRangeException with the same message and inner
 * exception. Where a StringBuilder is returned, it is the builder that was passed in.
 */
using System;
using System.Text;
using BrileRix.Framework;

namespace BrileRix.Framework.Lang
{
    public sealed class StringBufferSupport
    {
        private StringBufferSupport() { }


        // java.lang.StringBuffer class methods

        public static StringBuilder Append(StringBuilder sb, Object o)
        {
            // A null object becomes the four characters "null" rather than nothing.
            if (o == null) return sb.Append("null");
            return sb.Append(o);
        }

        public static StringBuilder Append(StringBuilder sb, char[] str, int offset, int len)
        {
            return sb.Append(str, offset, len);
        }
        
        public static StringBuilder Delete(StringBuilder sb, int start, int end)
        {
            try {
                // An end past the text is clamped, so deleting 2 to 100 from "hello" leaves "he";
                // a start beyond the text or after end still throws.
                if (end > sb.Length) end = sb.Length;
                return sb.Remove(start, end - start);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }
        
        public static void GetChars(StringBuilder sb, int start, int end, char[] dest, int dstStart)
        {
            try {
                // Copies the characters from start up to, but not including, end into dest at
                // dstStart.
                string newString = sb.ToString(start, end - start);
                char[] chars = newString.ToCharArray();
                chars.CopyTo(dest, dstStart);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }
        
        public static StringBuilder Insert(StringBuilder sb, int offset, Object o)
        {
            try {
                if (o == null) return sb.Insert(offset, "null");
                return sb.Insert(offset, o);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }
        
        public static StringBuilder Replace(StringBuilder sb, int start, int end, string replaceWith)
        {
            try {
                // Uses the same clamping as Delete, then removes the range and inserts the new
                // text at start: replacing 1 to 3 in "hello" with "EY" gives "hEYlo".
                if (end > sb.Length) end = sb.Length;
                sb.Remove(start, end - start);
                return sb.Insert(start, replaceWith);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }

        public static StringBuilder Reverse(StringBuilder sb)
        {
            // Swaps characters from both ends toward the middle; with an odd length the middle
            // character stays put, and an empty builder is left as is.
            int n1 = sb.Length - 1;
            int lim = sb.Length / 2;
            for (int i = 0; i < lim; ++i) {
                char c = sb[i];
                sb[i] = sb[n1-i];
                sb[n1-i] = c;
            }
            return sb;
        }

        public static void SetLength(StringBuilder sb, int newLength)
        {
            int currentLength = sb.Length;
            // Shrinking, or keeping the same length, goes through the Length property; a negative
            // length makes it throw ArgumentOutOfRangeException, which is not rewrapped here.
            if (currentLength >= newLength) {
                sb.Length = newLength;
            } else {
                // StringBuilder says newLength must be < MaxCapacity but Java doesn't
                // specify any behavior for this case. Filling the buffer with null
                // characters. This may well cause CapacityException to be thrown if
                // newLength exceeds sb.MaxCapacity
                char nullChar = '\0';
                for ( int i = currentLength; i < newLength; i++) {
                    sb.Append(nullChar);
                }
            }
        }

        public static string Substring(StringBuilder sb, int start)
        {
            try {
                // Takes everything from start to the end of the text; a start equal to the length
                // gives an empty string.
                return sb.ToString(start, sb.Length - start);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }
        
        public static string Substring(StringBuilder sb, int start, int end)
        {
            try {
                // The end is exclusive: start 1 and end 3 on "hello" give "el".
                return sb.ToString(start, end - start);
            } catch (ArgumentOutOfRangeException e) {
                throw new IndexOutOfRangeException(e.Message, e.InnerException);
            }
        }
    }
}
