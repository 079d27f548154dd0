using System;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Text;
using Xunit;

namespace BrileRix.Tests.Text {
	public class MessageFormatTests {
		[Fact]
		public void QuotesFollowJavaRules() {
			Assert.Equal("it's 'a' {0} y }", JMessageFormat.Format("it''s '''a''' '{0}' {1} }", "x", "y"));
			Assert.Equal("{0} can''t", JMessageFormat.Format("{0} can''t"));
		}

		[Fact]
		public void TypedArgumentsAreFormattedByTheirStyle() {
			Assert.Equal("1,234 files, 2.5, 007, 50%",
				JMessageFormat.Format("{0,choice,0#no files|1#one file|1<{0,number,integer} files}, {1,number}, {2,number,000}, {3,number,percent}",
					new JInteger(1234), 2.5, 7, 0.5));
			Assert.Equal("no files", JMessageFormat.Format("{0,choice,0#no files|1#one file}", 0));
			Assert.Throws<FormatException>(() => JMessageFormat.Format("{0,size}", 1));
			Assert.Throws<FormatException>(() => JMessageFormat.Format("{0", 1));
		}
	}
}
