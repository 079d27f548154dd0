/*
 * Checks the Java-style number wrappers: parsing with a radix and its errors, signed byte values,
 * Java text forms for integers and doubles, and equality between boxed values. Every failed parse
 * here surfaces as FormatException.
 */
using System;
using BrileRix.Framework.Lang;
using Xunit;

namespace BrileRix.Tests.Lang {
	public class NumbersTests {
		[Fact]
		public void ParseIntReadsTheRadixAndRejectsBadInput() {
			Assert.Equal(255, JInteger.ParseInt("ff", 16));
			// In radix 2, "-101" is -(4 + 1) = -5.
			Assert.Equal(-5, JInteger.ParseInt("-101", 2));
			Assert.Equal(42, new JInteger("42").IntValue());
			Assert.Throws<FormatException>(() => JInteger.ParseInt("12a"));
			Assert.Throws<FormatException>(() => JInteger.ParseInt(""));
			// 2147483648 is one past int's maximum, so it is rejected instead of wrapping.
			Assert.Throws<FormatException>(() => JInteger.ParseInt("2147483648"));
			// 9 is not an octal digit.
			Assert.Throws<FormatException>(() => JInteger.ParseInt("9", 8));
			Assert.Equal(JLong.MAX_VALUE, JLong.ParseLong("9223372036854775807"));
			Assert.Equal(JLong.MIN_VALUE, JLong.ParseLong("-9223372036854775808"));
			// Twenty digits exceed long's range.
			Assert.Throws<FormatException>(() => JLong.ParseLong("12345678901234567890"));
			// 40000 is above short's maximum of 32767.
			Assert.Throws<FormatException>(() => JShort.ValueOf("40000"));
		}

		[Fact]
		public void ByteValuesAreSignedAsInJava() {
			JByte b = JByte.ValueOf("-5");
			Assert.Equal(-5, b.IntValue());
			// ByteValue gives the same bits read as unsigned: -5 + 256 = 251.
			Assert.Equal((byte)251, b.ByteValue());
			Assert.Equal("-5", b.ToString());
			// 200 is above the signed byte maximum of 127.
			Assert.Throws<FormatException>(() => JByte.ValueOf("200"));
		}

		[Fact]
		public void NumbersFormatAsJavaDoes() {
			// With no radix argument, -1 prints as its 32-bit two's complement; ToString with a
			// radix keeps the sign instead.
			Assert.Equal("ffffffff", JInteger.ToHexString(-1));
			Assert.Equal("17", JInteger.ToOctalString(15));
			Assert.Equal("-1f", JInteger.ToString(-31, 16));
			// Whole values keep ".0"; 0.001 and 100.5 stay plain, while 1e7 and 0.00015 switch to
			// E notation.
			Assert.Equal("1.0", JDouble.ToString(1));
			Assert.Equal("100.5", JDouble.ToString(100.5));
			Assert.Equal("0.001", JDouble.ToString(0.001));
			Assert.Equal("1.0E7", JDouble.ToString(1e7));
			Assert.Equal("1.5E-4", JDouble.ToString(0.00015));
			Assert.Equal("-1.2345E20", JDouble.ToString(-1.2345e20));
			Assert.Equal("NaN", JDouble.ToString(double.NaN));
			Assert.Equal("0.1", new JFloat(0.1f).ToString());
			// ParseDouble accepts surrounding spaces.
			Assert.Equal(2.5, JDouble.ParseDouble(" 2.5 "));
		}

		[Fact]
		public void WrappersAreEqualByTypeAndValue() {
			Assert.Equal(new JInteger(3), new JInteger(3));
			Assert.Equal(new JInteger(3).GetHashCode(), new JInteger(3).GetHashCode());
			// The same value in different wrapper types is not equal.
			Assert.NotEqual<object>(new JInteger(3), new JLong(3));
			Assert.Equal(new JInteger(7), ReflectionSupport.Box(7));
			Assert.Equal(7L, ReflectionSupport.Unbox(new JLong(7)));
			Assert.Same(JBoolean.TRUE, JBoolean.ValueOf("TRUE"));
			// Both calls return the shared constants, not new instances; a null string yields
			// FALSE.
			Assert.Same(JBoolean.FALSE, JBoolean.ValueOf((string)null));
			Assert.True(new JInteger(2).CompareTo(new JInteger(10)) < 0);
		}

		[Fact]
		public void CharacterHelpers() {
			Assert.Equal('b', JCharacter.ForDigit(11, 16));
			// 16 is not a digit in radix 16, so the result is the null character.
			Assert.Equal('\0', JCharacter.ForDigit(16, 16));
			Assert.Equal(new JCharacter('x'), new JCharacter('x'));
			// the alternate printf form escapes these categories
			Assert.Equal(15, JCharacter.GetCharType('\u200B'));
			Assert.Equal(17, JCharacter.GetCharType('\uE000'));
		}
	}
}
