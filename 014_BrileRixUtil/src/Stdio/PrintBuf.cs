/*
 * Formats values printf-style into a caller-supplied StringBuilder, one argument per call. Format
 * records where output starts in the buffer and copies literal text up to the first conversion.
 * Each Arg overload then calls Setup to parse that conversion's flags, width, precision and
 * letter, and dispatches on the letter to a Do* writer that appends the converted text.
 * PadAndCompleteConversion, or DoString for strings, then pads the result and copies the next
 * literal run. Flags, width, precision, the format cursor and the written count are all instance
 * fields, so arguments must be passed in the order their conversions appear, and End runs once the
 * format is used up.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.System_Mappings;

namespace BrileRix.Util.Stdio
{
    public class PrintBuf
    {
        /// <summary>
        /// Upper bound for both field width and precision. Setup rejects anything larger, which
        /// keeps every pad or zero-fill count within the length of the SPACES and ZEROS arrays.
        /// </summary>
        private const int MAX_FIELD_WIDTH = 0x400;
        /// <summary>
        /// Filled once by the static constructor with MAX_FIELD_WIDTH characters each, so padding
        /// can be copied as a slice instead of built per call.
        /// </summary>
        private static readonly char[] SPACES;
        private static readonly char[] ZEROS;
        /// <summary>
        /// Target buffer, owned by the caller; it is appended to and never replaced.
        /// </summary>
        private System.Text.StringBuilder M_buf;
        /// <summary>
        /// Buffer length at the last Format call; everything this formatter writes lies after this
        /// index.
        /// </summary>
        private int M_bufStart;
        /// <summary>
        /// Characters written since M_bufStart, counting literal text, converted values and
        /// padding. M_bufStart + M_put must equal the buffer length after each conversion.
        /// </summary>
        private int M_put;
        /// <summary>
        /// Format string and its read cursor; GetFormatChar reads at M_fmtPos and
        /// Setup/CopyFromFormat advance it.
        /// </summary>
        private string M_fmt;
        private int M_fmtLen;
        private int M_fmtPos;
        /// <summary>
        /// 1-based index of the argument being converted, used only in error messages; Setup
        /// increments it before parsing.
        /// </summary>
        private int M_arg;
        /// <summary>
        /// Per-conversion flags for '#', '0' and '-', cleared by Setup before each conversion.
        /// </summary>
        private bool M_alternate;
        private bool M_zeroPad;
        private bool M_leftJustify;
        /// <summary>
        /// -1 when no sign character is requested, otherwise the code of '+' or ' ' to write before
        /// non-negative decimals.
        /// </summary>
        private int M_plusChar;
        /// <summary>
        /// -1 means no width was given; otherwise 0..MAX_FIELD_WIDTH.
        /// </summary>
        private int M_fieldWidth;
        /// <summary>
        /// -1 means no precision was given; for numbers it is a minimum digit count and for strings
        /// a maximum length.
        /// </summary>
        private int M_precision;

        /// <summary>
        /// Only stores the buffer; Format must be called before any Arg.
        /// </summary>
        public PrintBuf(System.Text.StringBuilder buf)
        {
            this.M_buf = buf;
        }

        /// <summary>
        /// Calls Format at once, so literal text up to the first conversion is appended during
        /// construction.
        /// </summary>
        public PrintBuf(System.Text.StringBuilder buf, string format)
        {
            this.M_buf = buf;
            this.Format(format);
        }

        /// <summary>
        /// Starts a new format. Returns this so Arg calls can be chained.
        /// </summary>
        public virtual PrintBuf Format(string format)
        {
            // Output is measured from the current end, so text already in the buffer is left alone
            // and excluded from Count.
            this.M_bufStart = this.M_buf.Length;
            this.M_put = 0;
            this.M_fmt = format;
            this.M_fmtLen = format.Length;
            this.M_fmtPos = 0;
            this.M_arg = 0;
            // Copies the leading literal text, stopping on the first conversion; an empty format
            // goes straight to End.
            this.CopyFromFormat();
            return this;
        }

        /// <summary>
        /// Hook that CopyFromFormat calls once the format cursor reaches the end; the base version
        /// does nothing.
        /// </summary>
        public virtual PrintBuf End()
        {
            return this;
        }

        /// <summary>
        /// Removes every character from the buffer, including text that was there before Format;
        /// M_bufStart and M_put are left unchanged.
        /// </summary>
        public void Clear()
        {
            StringBufferSupport.Delete(this.M_buf, 0, this.M_buf.Length);
        }

        /// <summary>
        /// Characters written since the last Format, e.g. "a%5db" with 7 gives 7: 'a', four spaces
        /// plus '7', then 'b'.
        /// </summary>
        public int Count()
        {
            return this.M_put;
        }

        /// <summary>
        /// Returns the whole buffer, including any text that preceded Format.
        /// </summary>
        public sealed override string ToString()
        {
            return this.M_buf.ToString();
        }

        /// <summary>
        /// Booleans: 'x','X','d','i','u','o' print 1 or 0; 'b'/'B' print true/TRUE or false/FALSE;
        /// 'c'/'C' print t/T or f/F.
        /// </summary>
        public PrintBuf Arg(bool b)
        {
            int c = this.Setup();
            switch (c)
            {
                case 0x78:
                case 88:
                    this.DoHexInteger(c, b ? 1 : 0);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(c, b ? 1 : 0);
                    break;

                case 0x62:
                case 0x42:
                case 0x63:
                case 0x43:
                    this.DoBoolean(c, b);
                    break;

                case 0x6f:
                    this.DoOctalInteger(c, b ? 1 : 0);
                    break;

                // The floating-point letters e, f, g in either case are recognised but always
                // throw SystemException, here and in every numeric overload.
                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                // Any other letter, including -1 from a format that has run out of conversions, is
                // reported as a type mismatch with the 1-based argument number.
                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        public PrintBuf Arg(byte b)
        {
            // The byte is cast to sbyte before widening, so values 128..255 come out negative,
            // e.g. 200 with "%d" prints "-56".
            int num = this.Setup();
            switch (num)
            {
                case 0x78:
                case 88:
                    this.DoHexShort(num, (sbyte) b);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(num, (sbyte) b);
                    break;

                case 0x6f:
                    this.DoOctalShort(num, (sbyte) b);
                    break;

                // The char conversion also goes through sbyte, so bytes of 128 and above become
                // chars near the top of the 16-bit range.
                case 0x63:
                case 0x43:
                    this.DoChar((char) (sbyte) b);
                    break;

                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// The char's code is the number for hex, decimal and octal, e.g. 'A' with "%d" prints
        /// "65".
        /// </summary>
        public PrintBuf Arg(char c)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x78:
                case 88:
                    this.DoHexInteger(num, c);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(num, (long) c);
                    break;

                case 0x6f:
                    this.DoOctalInteger(num, c);
                    break;

                case 0x63:
                case 0x43:
                    this.DoChar(c);
                    break;

                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// Integer letters truncate the double toward zero through a long cast, e.g. 3.9 with "%d"
        /// prints "3"; there is no 'c' case, so "%c" throws a type mismatch.
        /// </summary>
        public PrintBuf Arg(double d)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x78:
                case 88:
                    this.DoHexLong(num, (long) d);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(num, (long) d);
                    break;

                case 0x6f:
                    this.DoOctalLong(num, (long) d);
                    break;

                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// Hex and octal cast the float to int, decimal casts it to long; as with double, 'c' is
        /// not accepted.
        /// </summary>
        public PrintBuf Arg(float f)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x78:
                case 88:
                    this.DoHexInteger(num, (int) f);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(num, (long) f);
                    break;

                case 0x6f:
                    this.DoOctalInteger(num, (int) f);
                    break;

                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// For 'c' the int is cast to char, keeping only its low 16 bits.
        /// </summary>
        public PrintBuf Arg(int i)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x78:
                case 88:
                    this.DoHexInteger(num, i);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(num, i);
                    break;

                case 0x6f:
                    this.DoOctalInteger(num, i);
                    break;

                case 0x63:
                case 0x43:
                    this.DoChar((char) i);
                    break;

                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// Hex and octal use the long writers, so negative values get 16 hex digits; 'c' keeps only
        /// the low 16 bits.
        /// </summary>
        public PrintBuf Arg(long l)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x78:
                case 88:
                    this.DoHexLong(num, l);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(num, l);
                    break;

                case 0x6f:
                    this.DoOctalLong(num, l);
                    break;

                case 0x63:
                case 0x43:
                    this.DoChar((char) l);
                    break;

                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// Hex and octal go through the short writers, which limit negative values to the short's
        /// own width.
        /// </summary>
        public PrintBuf Arg(short s)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x78:
                case 88:
                    this.DoHexShort(num, s);
                    break;

                case 100:
                case 0x69:
                case 0x75:
                    this.DoDecimal(num, (long) s);
                    break;

                case 0x6f:
                    this.DoOctalShort(num, s);
                    break;

                case 0x63:
                case 0x43:
                    this.DoChar((char) s);
                    break;

                case 0x45:
                case 0x46:
                case 0x47:
                case 0x65:
                case 0x66:
                case 0x67:
                    throw new SystemException("Unsupported exception - not mapped to C# yet");

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// Each wrapper unwraps its value and reuses the matching primitive overload, so the
        /// accepted letters are identical.
        /// </summary>
        public PrintBuf Arg(JBoolean obj)
        {
            return this.Arg(obj.BooleanValue());
        }

        public PrintBuf Arg(JByte obj)
        {
            return this.Arg(obj.ByteValue());
        }

        public PrintBuf Arg(JCharacter obj)
        {
            return this.Arg(obj.CharValue());
        }

        public PrintBuf Arg(JDouble obj)
        {
            return this.Arg(obj.DoubleValue());
        }

        public PrintBuf Arg(JFloat obj)
        {
            return this.Arg(obj.FloatValue());
        }

        public PrintBuf Arg(JInteger obj)
        {
            return this.Arg(obj.IntValue());
        }

        public PrintBuf Arg(JLong obj)
        {
            return this.Arg(obj.LongValue());
        }

        public PrintBuf Arg(JShort obj)
        {
            return this.Arg(obj.ShortValue());
        }

        /// <summary>
        /// Strings accept only 'p'/'P' (identity hash) and 's'; numeric letters throw a type
        /// mismatch.
        /// </summary>
        public PrintBuf Arg(string str)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x70:
                case 80:
                    this.DoPointer(num, str);
                    break;

                // A null string reaches DoString and fails on str.Length with a
                // NullReferenceException.
                case 0x73:
                    this.DoString(str);
                    break;

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// For 's' the object's ToString result is printed, so a null obj throws a
        /// NullReferenceException there; 'p'/'P' accept null and hash it.
        /// </summary>
        public PrintBuf Arg(object obj)
        {
            int num = this.Setup();
            switch (num)
            {
                case 0x70:
                case 80:
                    this.DoPointer(num, obj);
                    break;

                case 0x73:
                    this.DoString(obj.ToString());
                    break;

                default:
                    throw new ArgumentException(("Invalid format string '" + Support.ToString(this.M_fmt)) + "': type mismatch at argument " + this.M_arg);
            }
            return this;
        }

        /// <summary>
        /// Writes the boolean word for the letter Setup returned, then pads with spaces only,
        /// because it passes numeric = false.
        /// </summary>
        private void DoBoolean(int conv, bool val)
        {
            switch (conv)
            {
                case 0x62:
                    StringBuilder.append(this.M_buf, val ? "true" : "false");
                    break;

                case 0x42:
                    StringBuilder.append(this.M_buf, val ? "TRUE" : "FALSE");
                    break;

                case 0x63:
                    StringBuilder.append(this.M_buf, val ? "t" : "f");
                    break;

                case 0x43:
                    StringBuilder.append(this.M_buf, val ? "T" : "F");
                    break;
            }
            this.PadAndCompleteConversion(false, 0);
        }

        /// <summary>
        /// Without '#', writes the char as-is. With '#', writes control chars and some character
        /// categories as visible escapes.
        /// </summary>
        private void DoChar(char c)
        {
            if (!this.M_alternate)
            {
                StringBuilder.append(this.M_buf, c);
            }
            else
            {
                int charType = JCharacter.GetCharType(c);
                // Control range is below space or 0x7F..0x9F; named codes get their mnemonic, the
                // rest fall to the hex form below.
                if ((c < ' ') || ((c >= '\x007f') && (c < 160)))
                {
                    switch (c)
                    {
                        case '\x0000':
                            StringBuilder.append(this.M_buf, "<NUL>");
                            break;

                        case '\a':
                            StringBuilder.append(this.M_buf, "<BEL>");
                            break;

                        case '\b':
                            StringBuilder.append(this.M_buf, "<BS>");
                            break;

                        case '\t':
                            StringBuilder.append(this.M_buf, "<HT>");
                            break;

                        case '\n':
                            StringBuilder.append(this.M_buf, "<LF>");
                            break;

                        case '\v':
                            StringBuilder.append(this.M_buf, "<VT>");
                            break;

                        case '\f':
                            StringBuilder.append(this.M_buf, "<FF>");
                            break;

                        case '\r':
                            StringBuilder.append(this.M_buf, "<CR>");
                            break;

                        case '\x001c':
                            StringBuilder.append(this.M_buf, "<FS>");
                            break;

                        case '\x001d':
                            StringBuilder.append(this.M_buf, "<GS>");
                            break;

                        case '\x001e':
                            StringBuilder.append(this.M_buf, "<RS>");
                            break;

                        case '\x001f':
                            StringBuilder.append(this.M_buf, "<US>");
                            break;

                        // Two lowercase hex digits are enough for every char reaching here, since
                        // all are below 0xA0, e.g. 0x1B gives "<0x1b>" and 0x85 gives "<0x85>".
                        default:
                            StringBuilder.append(this.M_buf, "<0x");
                            int num2 = c / 0x10;
                            StringBuilder.append(this.M_buf, (char)((num2 >= 10) ? ((0x61 + num2) - 10) : (0x30 + num2)));
                            num2 = c % 0x10;
                            StringBuilder.append(this.M_buf, (char)((num2 >= 10) ? ((0x61 + num2) - 10) : (0x30 + num2)));
                            StringBuilder.append(this.M_buf, ">");
                            break;
                    }
                }
                else
                {
                    switch (charType)
                    {
                        case 5:
                        case 12:
                        case 13:
                        case 15:
                        case 0x11:
                        case 0x1d:
                            StringBuilder.append(this.M_buf, "<\\u");
                            StringBuilder.append(this.M_buf, JInteger.ToHexString(c));
                            StringBuilder.append(this.M_buf, ">");
                            break;

                        default:
                            StringBuilder.append(this.M_buf, c);
                            break;
                    }
                }
            }
            // numeric = false, so the '0' flag is ignored and width is padded with spaces.
            this.PadAndCompleteConversion(false, 0);
        }

        /// <summary>
        /// Handles 'd', 'i' and 'u' alike as signed decimal; precision sets a minimum digit count,
        /// e.g. "%.4d" with 7 prints "0007".
        /// </summary>
        private void DoDecimal(int conv, long val)
        {
            // padPlus is 1 when a sign was written, so zero padding later goes after the sign:
            // "%05d" with -42 gives "-0042", not "00-42".
            int padPlus = this.PutSign(val);
            // The sign is already written, so only the magnitude's digits follow; for
            // long.MinValue, Math.Abs throws OverflowException.
            string str = JLong.ToString(System.Math.Abs(val));
            int length = str.Length;
            if (length < this.M_precision)
            {
                StringBuilder.append(this.M_buf, ZEROS, 0, this.M_precision - length);
            }
            StringBuilder.append(this.M_buf, str);
            // Trace "%5d" with -42: "-42" is 3 chars, width 5, so two spaces go before it, giving
            // "  -42".
            this.PadAndCompleteConversion(true, padPlus);
        }

        /// <summary>
        /// Like DoHexInteger, but long hex text is cut so a short shows at most four digits; 'X'
        /// uppercases the digits but the '#' prefix stays "0x".
        /// </summary>
        private void DoHexShort(int conv, short val)
        {
            int padPlus = 0;
            // Zero prints a bare '0' with no "0x" prefix and no precision fill.
            if (val == 0)
            {
                StringBuilder.append(this.M_buf, '0');
            }
            else
            {
                bool flag = false;
                if (conv == 0x58)
                {
                    flag = true;
                }
                // The prefix length becomes padPlus so '0'-flag zeros are inserted after "0x"
                // rather than before it.
                if (this.M_alternate)
                {
                    StringBuilder.append(this.M_buf, "0x");
                    padPlus += 2;
                }
                string str = JInteger.ToHexString(val);
                int length = str.Length;
                // Results longer than four digits are trimmed with substring at index 4, and the
                // length is re-read for the precision check below.
                if (length > 4)
                {
                    str = BrileRix.System_Mappings.String.substring(str, 4);
                    length = str.Length;
                }
                if (length < this.M_precision)
                {
                    StringBuilder.append(this.M_buf, ZEROS, 0, this.M_precision - length);
                }
                if (flag)
                {
                    StringBuilder.append(this.M_buf, str.ToUpper());
                }
                else
                {
                    StringBuilder.append(this.M_buf, str);
                }
            }
            this.PadAndCompleteConversion(true, padPlus);
        }

        /// <summary>
        /// Int hex writer. With '#' and '0', "%#06x" on 255 writes "0x" then "ff", and two zeros
        /// are inserted after the prefix, giving "0x00ff".
        /// </summary>
        private void DoHexInteger(int conv, int val)
        {
            int padPlus = 0;
            if (val == 0)
            {
                StringBuilder.append(this.M_buf, '0');
            }
            else
            {
                bool flag = false;
                if (conv == 0x58)
                {
                    flag = true;
                }
                if (this.M_alternate)
                {
                    StringBuilder.append(this.M_buf, "0x");
                    padPlus += 2;
                }
                string str = JInteger.ToHexString(val);
                int length = str.Length;
                // Precision is a minimum digit count, e.g. "%.4x" on 255 gives "00ff"; the prefix
                // is not counted.
                if (length < this.M_precision)
                {
                    StringBuilder.append(this.M_buf, ZEROS, 0, this.M_precision - length);
                }
                if (flag)
                {
                    StringBuilder.append(this.M_buf, str.ToUpper());
                }
                else
                {
                    StringBuilder.append(this.M_buf, str);
                }
            }
            this.PadAndCompleteConversion(true, padPlus);
        }

        /// <summary>
        /// Long hex writer, also used by DoPointer and by double; unlike the int and short writers,
        /// its '#' prefix follows the letter's case ("0X" for 'X').
        /// </summary>
        private void DoHexLong(int conv, long val)
        {
            int padPlus = 0;
            if (val == 0L)
            {
                StringBuilder.append(this.M_buf, '0');
            }
            else
            {
                bool flag = false;
                if (conv == 0x58)
                {
                    flag = true;
                }
                if (this.M_alternate)
                {
                    if (flag)
                    {
                        StringBuilder.append(this.M_buf, "0X");
                    }
                    else
                    {
                        StringBuilder.append(this.M_buf, "0x");
                    }
                    padPlus += 2;
                }
                string str = JLong.ToHexString(val);
                int length = str.Length;
                if (length < this.M_precision)
                {
                    StringBuilder.append(this.M_buf, ZEROS, 0, this.M_precision - length);
                }
                if (flag)
                {
                    StringBuilder.append(this.M_buf, str.ToUpper());
                }
                else
                {
                    StringBuilder.append(this.M_buf, str);
                }
            }
            this.PadAndCompleteConversion(true, padPlus);
        }

        /// <summary>
        /// Octal writers: '#' adds one leading '0' (padPlus 1), and zero prints a single '0'
        /// without it.
        /// </summary>
        private void DoOctalShort(int conv, short val)
        {
            int padPlus = 0;
            if (val == 0)
            {
                StringBuilder.append(this.M_buf, '0');
            }
            else
            {
                // The prefix is counted in padPlus so zero padding from the '0' flag goes after
                // it.
                if (this.M_alternate)
                {
                    StringBuilder.append(this.M_buf, '0');
                    padPlus++;
                }
                string str = JInteger.ToOctalString(val);
                int length = str.Length;
                if (length < this.M_precision)
                {
                    StringBuilder.append(this.M_buf, ZEROS, 0, this.M_precision - length);
                }
                StringBuilder.append(this.M_buf, str);
            }
            this.PadAndCompleteConversion(true, padPlus);
        }

        private void DoOctalInteger(int conv, int val)
        {
            int padPlus = 0;
            if (val == 0)
            {
                StringBuilder.append(this.M_buf, '0');
            }
            else
            {
                if (this.M_alternate)
                {
                    StringBuilder.append(this.M_buf, '0');
                    padPlus++;
                }
                string str = JInteger.ToOctalString(val);
                int length = str.Length;
                if (length < this.M_precision)
                {
                    StringBuilder.append(this.M_buf, ZEROS, 0, this.M_precision - length);
                }
                StringBuilder.append(this.M_buf, str);
            }
            this.PadAndCompleteConversion(true, padPlus);
        }

        private void DoOctalLong(int conv, long val)
        {
            int padPlus = 0;
            if (val == 0L)
            {
                StringBuilder.append(this.M_buf, '0');
            }
            else
            {
                if (this.M_alternate)
                {
                    StringBuilder.append(this.M_buf, '0');
                    padPlus++;
                }
                string str = JLong.ToOctalString(val);
                int length = str.Length;
                if (length < this.M_precision)
                {
                    StringBuilder.append(this.M_buf, ZEROS, 0, this.M_precision - length);
                }
                StringBuilder.append(this.M_buf, str);
            }
            this.PadAndCompleteConversion(true, padPlus);
        }

        /// <summary>
        /// Overrides the parsed flags: '#', '0' and no sign are forced and precision is set to 8,
        /// so the format's own precision is ignored while its width still applies.
        /// </summary>
        private void DoPointer(int conv, object o)
        {
            this.M_alternate = true;
            this.M_zeroPad = true;
            this.M_plusChar = -1;
            this.M_precision = 8;
            // '@' is written before the hex digits and counts toward the width like the rest of
            // the output.
            StringBuilder.append(this.M_buf, '@');
            // 'p' maps to lowercase 'x' and 'P' to uppercase 'X'; the value is the object's
            // identity hash code, so the output depends on object identity, not on string
            // contents.
            this.DoHexLong((conv == 0x70) ? 120 : 0x58, JSystem.IdentityHashCode(o));
        }

        /// <summary>
        /// Strings do their own space padding instead of going through PadAndCompleteConversion, so
        /// the '0' flag has no effect.
        /// </summary>
        private void DoString(string str)
        {
            int length = str.Length;
            // Precision is a maximum length, e.g. "%.3s" on "hello" gives "hel"; with no precision
            // (-1) the whole string is kept.
            if (((this.M_precision >= 0) && (this.M_precision < length)))
            {
                str = StringSupport.Substring(str, 0, this.M_precision);
                length = this.M_precision;
            }
            // Only one of PadLeft and PadRight writes anything, depending on the '-' flag, e.g.
            // "%-6s" on "abc" gives "abc" then three spaces.
            this.PadLeft(length);
            StringBuilder.append(this.M_buf, str);
            this.PadRight(length);
            // M_put is recomputed from the buffer length rather than incremented, so no
            // consistency check runs on this path.
            this.M_put = this.M_buf.Length - this.M_bufStart;
            this.CopyFromFormat();
        }

        /// <summary>
        /// Parses one conversion spec, starting just after '%', and returns the conversion letter's
        /// code, or -1 if the format has ended.
        /// </summary>
        private int Setup()
        {
            // Every setting is reset, so flags from the previous conversion never carry over.
            this.M_alternate = false;
            this.M_zeroPad = false;
            this.M_leftJustify = false;
            this.M_plusChar = -1;
            this.M_fieldWidth = -1;
            this.M_precision = -1;
            this.M_arg++;
            int num = 0;
            // Flags may repeat and come in any order; whichever of '+' or ' ' appears last sets
            // M_plusChar.
            while (true)
            {
                num = this.GetFormatChar();
                switch (num)
                {
                    case 0x2d:
                        this.M_leftJustify = true;
                        this.M_fmtPos++;
                        continue;

                    case 0x2b:
                        this.M_plusChar = 0x2b;
                        this.M_fmtPos++;
                        continue;

                    // A leading '0' is taken here as a flag, so "%05d" means zero padding with
                    // width 5.
                    case 0x30:
                        this.M_zeroPad = true;
                        this.M_fmtPos++;
                        continue;

                    case 0x20:
                        this.M_plusChar = 0x20;
                        this.M_fmtPos++;
                        continue;

                    case 0x23:
                        this.M_alternate = true;
                        this.M_fmtPos++;
                        continue;
                }
                break;
            }
            // Width digits are accumulated in base 10, e.g. "12" becomes 1, then 1*10+2 = 12.
            while (true)
            {
                num = this.GetFormatChar();
                if ((num < 0x30) || (num > 0x39))
                {
                    break;
                }
                if (this.M_fieldWidth < 0)
                {
                    this.M_fieldWidth = num - 0x30;
                }
                else
                {
                    this.M_fieldWidth = (this.M_fieldWidth * 10) + (num - 0x30);
                }
                this.M_fmtPos++;
            }
            // Checked after all digits are read; the limit matches the SPACES/ZEROS length that
            // padding copies from.
            if (this.M_fieldWidth > 0x400)
            {
                throw new ArgumentException(string.Concat(new object[] { "Invalid format string '", Support.ToString(this.M_fmt), "': field width of ", this.M_fieldWidth, " is greater than the maximum field of ", 0x400 }));
            }
            // A '.' starts the precision; a '.' followed by no digits leaves precision at -1, the
            // same as none.
            if (num == 0x2e)
            {
                this.M_fmtPos++;
                num = this.GetFormatChar();
                while (true)
                {
                    num = this.GetFormatChar();
                    if ((num < 0x30) || (num > 0x39))
                    {
                        break;
                    }
                    if (this.M_precision < 0)
                    {
                        this.M_precision = num - 0x30;
                    }
                    else
                    {
                        this.M_precision = (this.M_precision * 10) + (num - 0x30);
                    }
                    this.M_fmtPos++;
                }
            }
            // Same limit as width, since precision zero fill also copies from ZEROS.
            if (this.M_precision > 0x400)
            {
                throw new ArgumentException(string.Concat(new object[] { "Invalid format string '", Support.ToString(this.M_fmt), "': precision of ", this.M_precision, " is greater than the maximum precision of ", 0x400 }));
            }
            // Skips past the conversion letter. If the format had ended, the cursor moves past the
            // end and -1 is returned, which every Arg overload rejects.
            this.M_fmtPos++;
            return num;
        }

        /// <summary>
        /// Appends literal format text until the next conversion or the end of the format, turning
        /// "%%" into one '%'.
        /// </summary>
        private void CopyFromFormat()
        {
            if (this.M_fmtPos < this.M_fmtLen)
            {
                while (true)
                {
                    int formatChar = this.GetFormatChar();
                    if (formatChar == -1)
                    {
                        break;
                    }
                    // On '%', the cursor moves to the following character. A '%' at the very end
                    // throws ArgumentException.
                    if (formatChar == 0x25)
                    {
                        this.M_fmtPos++;
                        formatChar = this.GetFormatChar();
                        if (formatChar == -1)
                        {
                            throw new ArgumentException("Invalid format string '" + Support.ToString(this.M_fmt) + "'");
                        }
                        // "%%" writes a single '%', which is counted by the increment below.
                        if (formatChar == 0x25)
                        {
                        }
                        else
                        {
                            // Any other character after '%' starts a conversion; the cursor is
                            // left on it for the next Setup.
                            break;
                        }
                    }
                    // Each literal char, and the second '%' of "%%", is appended and counted in
                    // M_put.
                    StringBuilder.append(this.M_buf, (char) formatChar);
                    this.M_fmtPos++;
                    this.M_put++;
                }
            }
            // Once the whole format is consumed, End is called. A later Arg then fails in Setup
            // with a type mismatch.
            if (this.M_fmtPos >= this.M_fmtLen)
            {
                this.End();
            }
        }

        /// <summary>
        /// Pads the text just written by a Do* writer to the field width, adds its length to M_put,
        /// checks the buffer, then copies the next literal run.
        /// </summary>
        private void PadAndCompleteConversion(bool numeric, int padPlus)
        {
            char[] spaces;
            // Start of this conversion's output, since M_put has not yet counted it; count is how
            // many chars the writer appended.
            int bufStart = this.M_bufStart + this.M_put;
            int length = this.M_buf.Length;
            int count = length - bufStart;
            // No padding when width is unset (-1) or the text is already at least as wide.
            int padChars = this.M_fieldWidth - count;
            if (padChars > 0)
            {
                spaces = SPACES;
                // Left-justified padding goes after the text; otherwise spaces go before it, or
                // zeros go after the sign/prefix when the output is numeric and '0' was given.
                if (this.M_leftJustify)
                {
                    bufStart = length;
                }
                else if (numeric && this.M_zeroPad)
                {
                    // Skips the sign or "0x"/"0" prefix so zeros land between it and the digits.
                    bufStart += padPlus;
                    spaces = ZEROS;
                }
                StringBuilder.insert(this.M_buf, bufStart, spaces, 0, padChars);
                count += padChars;
            }
            // Padding is now part of the output, so it is included in M_put.
            this.M_put += count;
            // Throws InvalidOperationException if the buffer length no longer equals start plus
            // counted characters, as happens when the buffer was changed outside this formatter.
            if ((this.M_bufStart + this.M_put) != this.M_buf.Length)
            {
                throw new InvalidOperationException("m_fmtPos and m_buf.length() don't agree.");
            }
            this.CopyFromFormat();
        }

        /// <summary>
        /// Right-justifying spaces for DoString, written before the text only when '-' was not
        /// given.
        /// </summary>
        private void PadLeft(int len)
        {
            int num = this.M_fieldWidth - len;
            if ((num > 0) && !this.M_leftJustify)
            {
                StringBuilder.append(this.M_buf, SPACES, 0, num);
            }
        }

        /// <summary>
        /// Left-justifying spaces for DoString, written after the text only when '-' was given.
        /// </summary>
        private void PadRight(int len)
        {
            int num = this.M_fieldWidth - len;
            if ((num > 0) && this.M_leftJustify)
            {
                StringBuilder.append(this.M_buf, SPACES, 0, num);
            }
        }

        /// <summary>
        /// Writes '-' for negatives, otherwise the '+' or ' ' flag character if one was set, and
        /// returns how many chars were written (0 or 1) for use as padPlus.
        /// </summary>
        private int PutSign(long val)
        {
            int num = 0;
            if (val < 0L)
            {
                StringBuilder.append(this.M_buf, '-');
                num++;
            }
            else if (this.M_plusChar >= 0)
            {
                StringBuilder.append(this.M_buf, (char) this.M_plusChar);
                num++;
            }
            return num;
        }

        /// <summary>
        /// Returns the char code at the cursor, or -1 exactly at the end.
        /// </summary>
        private int GetFormatChar()
        {
            if (this.M_fmtPos == this.M_fmtLen)
            {
                return -1;
            }
            // A cursor past the end is reported as an invalid format string.
            if (this.M_fmtPos > this.M_fmtLen)
            {
                throw new ArgumentException("Invalid format string '" + Support.ToString(this.M_fmt) + "'");
            }
            return this.M_fmt[this.M_fmtPos];
        }

        /// <summary>
        /// Builds the shared padding sources once per type.
        /// </summary>
        static PrintBuf()
        {
            SPACES = new char[MAX_FIELD_WIDTH];
            ZEROS = new char[MAX_FIELD_WIDTH];
            for (int i = 0; i < MAX_FIELD_WIDTH; i++)
            {
                SPACES[i] = ' ';
                ZEROS[i] = '0';
            }
        }
    }
}
