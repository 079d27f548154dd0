/*
 * Unit tests that run library types in process, with no web application started. Each test builds
 * its object, feeds it fixed input and checks one result: which labels a selectable list keeps,
 * what script a message builder derives from a small WSDL, how trace verification lists match
 * logged entries, how a time chooser reads an expression, how the console log formats a time, and
 * which tag attributes count as required. The tests share no state, and the two loggers they take
 * have different names.
 */
using System;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Handlers.Choosable;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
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
            // Of purple and blue only blue is among the possible labels, so purple is dropped, not
            // added, and the selection holds one item.
            list.SetPossible(Arrays.AsList(new object[] { "red", "green", "blue" }));
            list.SetSelectedLabelsCommaSeparated("purple,blue");
            Assert.Equal(new object[] { "blue" }, list.GetSelected().ToArray());
        }

        /// <summary>A message builder as a page holds it, with its application's logger.</summary>
        private class MessageBuilder : AwpxMessageBuilderHandler
        {
            /// <summary>
            /// Gives the builder its named logger when it is made, before SetReader or any script
            /// is asked for.
            /// </summary>
            public MessageBuilder() { Logger = Logger.GetLogger("awpx.test.builder"); }
        }

        [Fact]
        public void MessagePartOfAnElementInAnotherNamespaceIsBuiltInThatNamespace()
        {
            WSDLReader reader = new WSDLReader();
            // Element order lies in urn:types while the definitions target urn:svc, so part body,
            // declared by element t:order, has to take the element's namespace rather than the
            // WSDL's.
            reader.Read(DocumentInstanceFactory.Create("<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' xmlns:t='urn:types' targetNamespace='urn:svc'>"
                + "<types><schema xmlns='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:types'><element name='order' type='string'/></schema></types>"
                + "<message name='req'><part name='body' element='t:order'/></message></definitions>", false), "svc.wsdl");
            MessageBuilder builder = new MessageBuilder();
            builder.SetReader(reader);
            builder.SetMessageName("req");
            string script = builder.GetTypeDefinitionScript();
            // The script must declare body as a string SimpleType in urn:types, and give the first
            // built type an xmlns attribute for that namespace, prefixed or not.
            Assert.Contains("new SimpleType('body','string',null,'urn:types');", script);
            Assert.Matches("type0.addAttribute\\(new AttributeType\\('xmlns(:\\w+)?','string','urn:types'\\)\\);", script);
        }

        [Fact]
        public void TraceEndingWithAnUnorderedBlockIsVerifiedByItsEntries()
        {
            AwpxTrace trace = new AwpxTrace("awpxtest");
            // The trace holds a, c, b, d. The first list matches a, then an unordered block whose
            // b and c fit c and b in either order; d is left over after the block, yet the result
            // is VERIFY_OK. The second list opens with x, which no entry matches. Both lists reuse
            // the same begin, end and b objects.
            foreach (string text in new string[] { "a", "c", "b", "d" }) trace.Add(text);
            AwpxTraceEntryVerification begin = new AwpxTraceEntryVerificationUnorderedSequenceBegin();
            AwpxTraceEntryVerification end = new AwpxTraceEntryVerificationUnorderedSequenceEnd();
            AwpxTraceEntryVerification b = new AwpxTraceEntryVerification("b");
            Assert.Equal(AwpxTrace.VERIFY_OK, trace.Verify(new AwpxTraceEntryVerification[] {
                new AwpxTraceEntryVerification("a"), begin, b, new AwpxTraceEntryVerification("c"), end }));
            Assert.Equal(AwpxTrace.VERIFY_NOT_ALL_ENTRIES_VERIFIED, trace.Verify(new AwpxTraceEntryVerification[] {
                new AwpxTraceEntryVerification("x"), begin, b, end }));
        }

        [Fact]
        public void TraceEntriesTheFrameworkLogsAsTextAreVerifiedByTheirText()
        {
            AwpxTrace trace = new AwpxTrace("awpxtest");
            trace.AddDefaultHandler("ENTRY");
            trace.Add(AwpxTrace.ENTRY_TYPE_FORWARD, "In-server forward");
            Assert.True(trace.Verify(new AwpxTraceEntryVerification(AwpxTrace.ENTRY_TYPE_DEFAULT_HANDLER, "ENTRY")));
            // The forward entry is found by In-server alone, although its full text is In-server
            // forward.
            Assert.True(trace.Verify(new AwpxTraceEntryVerification(AwpxTrace.ENTRY_TYPE_FORWARD, "In-server")));
        }

        [Fact]
        public void TimeChooserGivesBackTheTimeItWasSet()
        {
            AwpxTimeChooser time = new AwpxTimeChooser();
            time.SetUseSeconds(true);
            // With seconds in use the chooser reads the quoted time off the front and returns what
            // follows it, leading space included; written back, the time has the same quoted form.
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
            // The record's time is a local clock time turned into UTC milliseconds since the Unix
            // epoch; the formatter turns it back into local time, so the line opens with 14:07 in
            // any time zone.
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
            // Only id is marked required; title keeps the default, so the list holds id alone, as
            // the same object that was added.
            Assert.Equal(new object[] { id }, tag.GetRequiredAttributes().ToArray());
        }
    }
}
