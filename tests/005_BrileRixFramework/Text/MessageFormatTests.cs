using System;
using BrileRix.Framework.Text;
using Xunit;

namespace BrileRix.Tests.Text {
	public class MessageFormatTests {
		[Fact]
		public void QuotesFollowJavaRules() {
			// '' gives a literal quote, and '{0}' is quoted text rather than a placeholder.
			Assert.Equal("it's 'a' {0} y }", JMessageFormat.Format("it''s '''a''' '{0}' {1} }", "x", "y"));
			Assert.Equal("{0} can''t", JMessageFormat.Format("{0} can''t"));
		}

		[Fact]
		public void FormatTypesAndUnmatchedBracesAreRefused() {
			Assert.Throws<FormatException>(() => JMessageFormat.Format("{0,number}", 1));
			Assert.Throws<FormatException>(() => JMessageFormat.Format("{0", 1));
		}
	}
}
