/*
 * Checks the built-in formatters that AwpxFormatterFactory builds from a name and an optional
 * property map: parsing text into JNumber values, formatting values back, and the validation error
 * keys they raise. ErrorOf turns a failed parse into one sorted, space-joined string of error
 * keys, so a test can compare several errors at once. TextsContext is a RealProxy standing in for
 * AwpxRequestContext, and only the month test passes it to Parse and Format. Every other test
 * passes a null context.
 */
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using BrileRix.Awpx.Format;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using Xunit;

namespace BrileRix.Tests.Awpx
{
    /// <summary>The built-in formatters, made by name as pages and request parameters make them.</summary>
    public class FormatterTests
    {
        /// <summary>The keys of the errors parsing the text gives, joined by spaces in key order.</summary>
        private static string ErrorOf(AwpxFormatter formatter, string text)
        {
            // Parses with a null context; the test fails here unless AwpxValidationException is
            // thrown.
            AwpxValidationException e = Assert.Throws<AwpxValidationException>(() => formatter.Parse(null, text));
            string[] keys = (string[]) e.GetValidationErrors().KeySet().ToArray(new string[0]);
            // Sorting makes the result independent of the map's key order; for example, two errors
            // give "formatter-incorrect-format formatter-incorrect-regex".
            System.Array.Sort(keys);
            return string.Join(" ", keys);
        }

        [Fact]
        public void LongFormatterParsesAndFormatsWithinItsBounds()
        {
            AwpxFormatter formatter = AwpxFormatterFactory.Create(null, "nonNegativeLong");
            Assert.Equal(42L, ((JNumber) formatter.Parse(null, "42")).LongValue());
            Assert.Equal("7", formatter.Format(null, new JLong(7)));
            // -1 breaks the inclusive minimum of zero. "1.5" gives only the regex key and no bound
            // or format key.
            Assert.Equal("formatter-min-value-inclusive-violated", ErrorOf(formatter, "-1"));
            Assert.Equal("formatter-incorrect-regex", ErrorOf(formatter, "1.5"));
            // Format validates too: a negative value throws instead of being written out.
            Assert.Throws<AwpxValidationException>(() => formatter.Format(null, new JLong(-1)));
        }

        [Fact]
        public void ByteFormatterRefusesANumberPastItsRange()
        {
            AwpxFormatter formatter = AwpxFormatterFactory.Create(null, "byte");
            // A string value is accepted and written as it is, but "300", past the byte range,
            // throws.
            Assert.Equal("100", formatter.Format(null, "100"));
            Assert.Throws<AwpxValidationException>(() => formatter.Format(null, "300"));
        }

        [Fact]
        public void DoubleFormatterChecksExclusiveBounds()
        {
            AwpxFormatter positive = AwpxFormatterFactory.Create(null, "positiveDouble");
            Assert.Equal(2.5, ((JNumber) positive.Parse(null, "2.5")).DoubleValue());
            // 0 is refused because positiveDouble's minimum is exclusive.
            Assert.Equal("formatter-min-value-exclusive-violated", ErrorOf(positive, "0"));
            AwpxFormatter nonPositive = AwpxFormatterFactory.Create(null, "nonPositiveDouble");
            Assert.Equal(0.0, ((JNumber) nonPositive.Parse(null, "0")).DoubleValue());
            // Text that is not a number raises the format error and the regex error together.
            Assert.Equal("formatter-incorrect-format formatter-incorrect-regex", ErrorOf(nonPositive, "abc"));
            // A whole number is checked against fractional bounds as they are.
            AwpxFormatter range = new AwpxDoubleFormatter(new JDouble(2.5), null, new JDouble(9.5), null);
            // 2 is below the inclusive minimum 2.5, while 9 lies within 2.5 to 9.5 and parses to a
            // number whose LongValue is 9.
            Assert.Equal("formatter-min-value-inclusive-violated", ErrorOf(range, "2"));
            Assert.Equal(9L, ((JNumber) range.Parse(null, "9")).LongValue());
        }

        [Fact]
        public void NumberWithAnExponentManyDigitsOrBlanksIsParsed()
        {
            AwpxFormatter number = AwpxFormatterFactory.Create(null, "double");
            Assert.Equal(2000.0, ((JNumber) number.Parse(null, "2E3")).DoubleValue());
            // 1e20 must survive Format followed by Parse, whatever notation Format writes it in.
            Assert.Equal(1e20, ((JNumber) number.Parse(null, number.Format(null, new JDouble(1e20)))).DoubleValue());
            AwpxFormatter integral = AwpxFormatterFactory.Create(null, "long");
            // A trailing blank is accepted.
            Assert.Equal(12L, ((JNumber) integral.Parse(null, "12 ")).LongValue());
            // This is one past long.MaxValue (9223372036854775807), so it must give a format error
            // rather than an overflowed value.
            Assert.Equal("formatter-incorrect-format", ErrorOf(integral, "9223372036854775808"));
        }

        /// <summary>A request context that gives the page framework's texts, as a page's context does.</summary>
        private class TextsContext : RealProxy
        {
            public TextsContext() : base(typeof(AwpxRequestContext)) { }

            /// <summary>
            /// Every call on the proxy returns the framework's root TextManager, whatever member is
            /// called. The context is therefore usable only through members whose return type
            /// accepts that object.
            /// </summary>
            public override IMessage Invoke(IMessage message)
            {
                TextManager texts = TextManager.GetRootTextManager("com.brilerix.awpx", "text", typeof(RequestContext));
                return new ReturnMessage(texts, null, 0, null, (IMethodCallMessage) message);
            }
        }

        [Fact]
        public void MonthOfOneDigitIsParsedAndARefusedMonthNamesTheTextTyped()
        {
            AwpxRequestContext context = (AwpxRequestContext) new TextsContext().GetTransparentProxy();
            IJMap properties = new JHashMap();
            // gMonth makes the formatter handle a month alone: "7" is parsed and written back with
            // two digits, as "07".
            properties.Put("patternName", "gMonth");
            AwpxFormatter month = AwpxFormatterFactory.Create(null, "dateTime", properties);
            Assert.Equal("07", month.Format(context, month.Parse(context, "7")));
            AwpxValidationException e = Assert.Throws<AwpxValidationException>(() => month.Parse(context, "13"));
            // The error map keeps the refused text, "13", under the format key.
            Assert.Equal("13", e.GetValidationErrors().Get("formatter-incorrect-format"));
        }

        [Fact]
        public void FormatterWhoseSetterRefusesAPropertyIsNotMade()
        {
            IJMap properties = new JHashMap();
            // "[0-9" is an unclosed character class. Create must fail with AwpxException, which
            // carries the regex error as its InnerException.
            properties.Put("regexPattern", "[0-9");
            AwpxException e = Assert.Throws<AwpxException>(() => AwpxFormatterFactory.Create(null, "nonNegativeLong", properties));
            Assert.Contains("Invalid regular expression", e.InnerException.Message);
        }

        [Fact]
        public void UnknownFormatterNameGivesNone()
        {
            // An unknown or null name gives null instead of throwing.
            Assert.Null(AwpxFormatterFactory.Create(null, "noSuchFormatter"));
            Assert.Null(AwpxFormatterFactory.Create(null, null));
        }
    }
}
