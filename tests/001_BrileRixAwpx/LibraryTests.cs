using System;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Handlers.Choosable;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using Xunit;

namespace BrileRix.Tests.Awpx
{
    /// <summary>The handler library's selectable list, the framework's console log and its tag descriptors.</summary>
    public class LibraryTests
    {
        [Fact]
        public void SelectableListSelectsOnlyTheLabelsItHas()
        {
            AwpxSelectableListHandler list = new AwpxSelectableListHandler();
            list.SetPossible(Arrays.AsList(new object[] { "red", "green", "blue" }));
            list.SetSelectedLabelsCommaSeparated("purple,blue");
            Assert.Equal(new object[] { "blue" }, list.GetSelected().ToArray());
        }

        [Fact]
        public void TimeChooserGivesBackTheTimeItWasSet()
        {
            AwpxTimeChooser time = new AwpxTimeChooser();
            time.SetUseSeconds(true);
            Assert.Equal(" rest", time.SetExpressionString("'09:05:30 PM' rest"));
            Assert.Equal("'09:05:30 PM'", time.GetExpressionString());
        }

        [Fact]
        public void ConsoleLogLineStartsWithTheHourAndMinute()
        {
            Logger logger = Logger.GetLogger("awpx.test.console");
            AwpxLoggerUtil.SetConsoleLog(logger, Level.INFO);
            LogRecord record = new LogRecord(Level.INFO, "m");
            DateTime time = new DateTime(2026, 12, 13, 14, 7, 45, DateTimeKind.Local);
            record.SetMillis((long) (time.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds);
            Assert.StartsWith("14:07 ", logger.GetHandlers()[0].GetFormatter().Format(record));
        }

        [Fact]
        public void TagListsOnlyItsRequiredAttributesAsRequired()
        {
            TagDescriptor tag = new TagDescriptor();
            AttributeDescriptor id = new AttributeDescriptor(tag);
            id.SetName("id");
            id.SetRequired(true);
            tag.AddAttribute(id);
            AttributeDescriptor title = new AttributeDescriptor(tag);
            title.SetName("title");
            tag.AddAttribute(title);
            Assert.Equal(new object[] { id }, tag.GetRequiredAttributes().ToArray());
        }
    }
}
