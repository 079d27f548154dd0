/*
 * Parses exception records from XML into ExcInstanceImpl and writes them back, checking how fields
 * and the trigger time are read. Parse calls Deployer.Initialize before every parse and returns
 * what ParseExcInstance gives for the document element.
 */
using System.Xml;
using BrileRix.Wsm.Deploy;
using BrileRix.Wsm.Deploy.Impl;
using BrileRix.Xmlaccess.Xml;
using Xunit;

namespace BrileRix.Tests.Wsm
{
	public class ExceptionRecordTests
	{
		private const string Record =
			"<exception><id>112</id><correlation-id>41</correlation-id><correlation-keys>symbol: IBM</correlation-keys>" +
			"<type>42.processTooLongTemplate</type><priority>high</priority><status>Open</status>" +
			"<detectionTime>1031097190000</detectionTime><trigger>StockQuoteService.GetQuote.Request 2002-09-03 17:53:10-0600</trigger>" +
			"<explanation>took too long</explanation><currentMessage>1</currentMessage></exception>";

		private static ExcInstanceImpl Parse(string xml)
		{
			Deployer.Initialize();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return ExcInstanceImpl.ParseExcInstance(doc.DocumentElement);
		}

		[Fact]
		public void ExceptionRecordIsReadAndWrittenThroughTheXmlStore()
		{
			ExcInstanceImpl exc = Parse(Record);
			Assert.Equal(112L, exc.GetID());
			// The group id is the number before the dot in the type, 42 from
			// "42.processTooLongTemplate".
			Assert.Equal(42, exc.GetGroupDefnId());
			// The trigger text splits at the space into the message name and its time.
			Assert.Equal("StockQuoteService.GetQuote.Request", exc.GetTriggerMsg());
			Assert.Equal("2002-09-03 17:53:10", exc.GetTriggerMsgTime());
			// With the offsets -0600, +0100 and +00:00, the time comes back exactly as written, so
			// the offset is dropped rather than applied.
			Assert.Equal("2002-09-03 17:53:10", Parse(Record.Replace("-0600", "+0100")).GetTriggerMsgTime());
			Assert.Equal("2002-09-03 23:53:10", Parse(Record.Replace("17:53:10-0600", "23:53:10+00:00")).GetTriggerMsgTime());
			Assert.False(exc.IsResolved());

			exc.SetStatus(ExcInstance_Constants.STATUS_RESOLVED);
			XMLCreator creator = new XMLCreator();
			exc.ToXML(creator);
			// Writing with XMLCreator and parsing again must keep both the changed status and the
			// explanation.
			ExcInstanceImpl again = Parse(creator.ToString());
			Assert.Equal(ExcInstance_Constants.STATUS_RESOLVED, again.GetStatus());
			Assert.Equal("took too long", again.GetExplanation());
		}

		[Fact]
		public void RecordWithoutExceptionElementGivesNull()
		{
			// A document with no exception element gives null rather than throwing.
			Assert.Null(Parse("<other/>"));
		}
	}
}
