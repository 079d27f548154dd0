/*
 * Drives the console's web application over HTTP through the shared ConsoleAppFixture and checks
 * the HTML it returns. Form actions are posted in the page framework's encoding: a "~action"
 * naming a component path, fields under "~~" plus that path, and an empty "~vs". Every test in the
 * class runs against one application. Whatever one test manages or sends is still there for the
 * next, so each test that needs the Echo service managed calls Manage itself. Detail pages and the
 * statement form are reached by scraping links, form actions and component paths out of the
 * returned HTML, not by building them.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using BrileRix.Tests.Awpx;
using Xunit;

namespace BrileRix.Tests.Deved
{
    /// <summary>
    /// The console's screens through its web application: the home page and its frames, a web
    /// service's page and its management tools, the Excel export, the send-message tool and the
    /// messages tab with its detail.
    /// </summary>
    public class ConsolePageTests : IClassFixture<ConsoleAppFixture>
    {
        /// <summary>
        /// Query string that selects the web-service command for the service id agent|Echo; %7C is
        /// the URL encoding of '|'.
        /// </summary>
        private const string Ws = "~n~-cmd=ws&~n~wsid=agent%7CEcho";
        /// <summary>
        /// Query string that selects the operation command for the operation id agent|Echo|echo.
        /// </summary>
        private const string Op = "~n~-cmd=operation&~n~opid=agent%7CEcho%7Cecho";
        /// <summary>
        /// Component path of the send-message tool in the page tree; its fields are posted under
        /// "~~" plus this path, and its action is this path plus "~~done".
        /// </summary>
        private const string SendTool = "root~SelectorFrame~exhibit~operationmain~operationsendmessagetool";
        private readonly ConsoleAppFixture App;

        public ConsolePageTests(ConsoleAppFixture app)
        {
            App = app;
        }

        /// <summary>
        /// Looks only at the body text, not at the HTTP status, for an exception name or an error
        /// heading.
        /// </summary>
        private static void NoError(string page)
        {
            Assert.DoesNotContain("Exception", page);
            Assert.DoesNotContain("Error</h3>", page);
        }

        /// <summary>
        /// The count is passed as text so that tests can post values the tool must refuse, such as
        /// "-1" or "two". The XML is URL-escaped into the encodedXmlString field, and sendMessage=1
        /// keeps the tool as the shown screen.
        /// </summary>
        private string SendWithTool(string xml, string address, string count)
        {
            return App.Post("/ui/main.xhtml?~sol=1&" + Op + "&~n~sendMessage=1&~eol=1",
                "~action", SendTool + "~~done",
                "~~" + SendTool + "~docBuilder~~encodedXmlString", Uri.EscapeDataString(xml),
                "~~" + SendTool + "~docBuilder~~operationName", "echo",
                "~~" + SendTool + "~docBuilder~~targetNamespace", "urn:test:echo",
                "~~" + SendTool + "~~address", address,
                "~~" + SendTool + "~~messageCount", count, "~vs", "");
        }

        /// <summary>
        /// Takes the first exchangeId value, up to an '&amp;' or a quote; a page without one gives
        /// an empty string.
        /// </summary>
        private static string ExchangeId(string page)
        {
            return Regex.Match(page, "exchangeId=([^&\"]*)").Groups[1].Value;
        }

        /// <summary>
        /// Posts the done action of the management setup tool for Echo. Callers ignore the returned
        /// page and only rely on the service being managed afterwards.
        /// </summary>
        private string Manage()
        {
            return App.Post("/ui/main.xhtml?~sol=1&" + Ws + "&~eol=1",
                "~action", "root~SelectorFrame~exhibit~wsmain~wssetupmanagementtool~~done", "~vs", "");
        }

        [Fact]
        public void HomePageShowsTheSelectorAndTheExhibitFrames()
        {
            string home = App.Get("/ui/main.xhtml");
            NoError(home);
            // The exhibit frame reads the command and service the selector frame set.
            Assert.Contains("<!-- START Child: root.SelectorFrame.exhibit.", home);
            // The href in the page is HTML-escaped, so Ws is escaped the same way ('&' to '&amp;')
            // before it is matched.
            Assert.Contains("<a href=\"/ui/main.xhtml?" + Ws.Replace("&", "&amp;") + "\">Echo</a>", home);
            Assert.Contains("<script src=\"/awpx/html/js/awpxCommon.js\"></script>", home);
        }

        [Fact]
        public void WebServicePageShowsTheToolOrTheTabsByManagement()
        {
            // Management is set up first, so the service page shows its tabs with Performance
            // selected instead of the setup tool.
            Manage();
            string page = App.Get("/ui/main.xhtml?" + Ws);
            NoError(page);
            Assert.Contains("<li class=\"selected\">Performance</li>", page);
            // Excel export of buffer 0 for the service; it must hold a Messages cell.
            Assert.Matches("<td>Messages</td>", App.Get("/ui/ws/WsExcel.xhtml?~n~wsid=agent%7CEcho&~n~bufferId=0"));
            Assert.Contains("<a href=\"operation/OperationExcel.xhtml?~n~opid=agent%7CEcho%7Cecho&amp;~n~bufferId=0\">Excel</a>", App.Get("/ui/main.xhtml?" + Op));
            // With buffer id 9 the chart handler answers with its failure message instead of chart
            // data.
            Assert.Contains("<message>The performance chart could not be updated.</message>",
                App.Get("/ui/FlashPerformancePageHandler.awpx?webServiceId=agent%7CEcho&bufferId=9"));

            // Stops management, after which the service page falls back to the setup tool. Later
            // tests call Manage again for this reason.
            App.Post("/ui/main.xhtml?~sol=1&" + Ws + "&~n~stopManagement=1&~eol=1",
                "~action", "root~SelectorFrame~exhibit~wsmain~wsstopmanagementtool~~done", "~vs", "");
            page = App.Get("/ui/main.xhtml?" + Ws);
            NoError(page);
            Assert.Contains("<h3>Set up management</h3>", page);
        }

        [Fact]
        public void SendMessageToolSendsTheBuiltMessageAndTheMessagesTabShowsIt()
        {
            Manage();
            string tool = App.Get("/ui/main.xhtml?" + Op + "&~n~sendMessage=1");
            NoError(tool);
            Assert.Contains("soapBody.addChildFromType('echo');", tool);

            // A fresh GUID makes the text unique, so the checks match only this test's messages
            // and not ones left by earlier tests.
            string text = "sent " + Guid.NewGuid().ToString("N");
            string xml = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo></soap:Body></soap:Envelope>";
            // A count of 2 sends the message twice, so the echoed text must appear exactly twice
            // in the tool's response.
            string sent = SendWithTool(xml, "http://127.0.0.1:8121/Echo.asmx", "2");
            NoError(sent);
            Assert.Equal(2, Regex.Matches(sent, "<span class=\"value\">echo: " + text + "</span>").Count);
            Assert.DoesNotContain("messageFault", sent);

            string messages = App.Get("/ui/main.xhtml?" + Op + "&~n~Tab=messages");
            NoError(messages);
            // First exchange link in the messages tab; '&amp;' is turned back into '&' so the link
            // can be requested.
            string detail = Regex.Match(messages, "<a href=\"([^\"]*op.exchangeId=[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");
            string first = App.Get(detail);
            Assert.Contains("<span class=\"value\">echo: " + text + "</span>", first);

            // Next and Previous move from the shown exchange to its neighbours in the list.
            string form = Regex.Match(first, "<form id=\"statement\" action=\"([^\"]*)\"").Groups[1].Value;
            // Component path that precedes ~~nextExch in the page's HTML-escaped script (&#39; is
            // an escaped quote); the same path is used with ~~prevExch.
            string tab = Regex.Match(first, "&#39;([^&]*)~~nextExch&#39;").Groups[1].Value;
            string next = App.Post(form, "~action", tab + "~~nextExch", "~vs", "");
            Assert.NotEqual(ExchangeId(first), ExchangeId(next));
            // The form action is scraped again from the page Next returned, so Previous starts
            // from the exchange it showed.
            form = Regex.Match(next, "<form id=\"statement\" action=\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal(ExchangeId(first), ExchangeId(App.Post(form, "~action", tab + "~~prevExch", "~vs", "")));

            // A fault's code and reason show in the tool's response and in the newest exchange's detail.
            string faulting = xml.Replace("<soap:Body>", "<soap:Header><x soap:mustUnderstand=\"1\" xmlns=\"urn:x\"/></soap:Header><soap:Body>");
            // An unknown header marked mustUnderstand makes the service fault, and the tool shows
            // the fault code.
            Assert.Contains("<span class=\"value\">soap:MustUnderstand</span>", SendWithTool(faulting, "http://127.0.0.1:8121/Echo.asmx", "1"));
            // The first detail link is taken again; after this send it is expected to belong to
            // the faulting exchange.
            detail = Regex.Match(App.Get("/ui/main.xhtml?" + Op + "&~n~Tab=messages"), "<a href=\"([^\"]*op.exchangeId=[^\"]*)\"").Groups[1].Value;
            Assert.Contains("<span class=\"value\">System.Web.Services.Protocols.SoapHeaderException: ", App.Get(detail.Replace("&amp;", "&")));
        }

        [Fact]
        public void MessagesTabWithAStartTimeAndNoEndTimeListsTheMessagesSinceThen()
        {
            Manage();
            // Milliseconds since the Unix epoch, one hour back, as the startTime parameter
            // expects.
            long start = (long) (DateTime.UtcNow.AddHours(-1) - new DateTime(1970, 1, 1)).TotalMilliseconds;
            string messages = App.Get("/ui/main.xhtml?" + Op + "&~n~Tab=messages&startTime=" + start);
            NoError(messages);
            Assert.Contains("since(true(&#39;AFTER&#39;),dateTime(", messages);
            // A start a week back is seven days back, not today.
            start = (long) (DateTime.UtcNow.AddDays(-7) - new DateTime(1970, 1, 1)).TotalMilliseconds;
            // Seven days back is rendered as a relative day count of -7 in the query text.
            Assert.Contains("since(true(&#39;AFTER&#39;),dateTime(&#39;-7&#39;", App.Get("/ui/main.xhtml?" + Op + "&~n~Tab=messages&startTime=" + start));
        }

        /// <summary>Gets the URL, or posts the action to it, in one browser session (the list's results live there).</summary>
        private string InSession(CookieContainer session, string url, string action)
        {
            // Uses its own HttpWebRequest so that the CookieContainer carries one server session
            // across calls. A null action sends a GET; any other action is posted as a form body
            // with an empty ~vs.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(App.BaseUrl + url);
            request.CookieContainer = session;
            if (action == null)
            {
                return PageAppFixture.Send(request, null);
            }
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            return PageAppFixture.Send(request, Encoding.UTF8.GetBytes("~action=" + Uri.EscapeDataString(action) + "&~vs="));
        }

        private string Step(CookieContainer session, string page, string action)
        {
            // Same scraping as in the send-message test: the statement form's action and the path
            // before ~~nextExch, both within the session.
            string form = Regex.Match(page, "<form id=\"statement\" action=\"([^\"]*)\"").Groups[1].Value;
            string tab = Regex.Match(page, "&#39;([^&]*)~~nextExch&#39;").Groups[1].Value;
            return InSession(session, form, tab + "~~" + action);
        }

        [Fact]
        public void NextAndPreviousGoOnPastTheFirstPageOfMessages()
        {
            Manage();
            string xml = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<echo xmlns=\"urn:test:echo\"><text>paged</text></echo></soap:Body></soap:Envelope>";
            // Fifty-two exchanges are sent so that the list runs past its first page.
            SendWithTool(xml, "http://127.0.0.1:8121/Echo.asmx", "52");
            CookieContainer session = new CookieContainer();
            // Detail links on the first page of the messages tab, read within the session so the
            // list's results stay in it.
            MatchCollection rows = Regex.Matches(InSession(session, "/ui/main.xhtml?" + Op + "&~n~Tab=messages", null), "<a href=\"([^\"]*op.exchangeId=[^\"]*)\"");
            // The last row of the first page; Next loads the next batch, then goes on in it.
            string last = InSession(session, rows[rows.Count - 1].Groups[1].Value.Replace("&amp;", "&"), null);
            string next = Step(session, last, "nextExch");
            // Loading the address Next led to again (a refresh) shows the same exchange.
            string form = Regex.Match(last, "<form id=\"statement\" action=\"([^\"]*)\"").Groups[1].Value;
            // Every exchangeId in the form action is replaced with ssNext, and the resulting
            // address must show the exchange that Next showed.
            Assert.Equal(ExchangeId(next), ExchangeId(InSession(session, Regex.Replace(form, "exchangeId=[^&]*", "exchangeId=ssNext"), null)));
            string after = Step(session, next, "nextExch");
            NoError(after);
            // The three steps must have shown three different exchanges.
            Assert.Equal(3, new[] { ExchangeId(last), ExchangeId(next), ExchangeId(after) }.Distinct().Count());
            string back = Step(session, after, "prevExch");
            Assert.Equal(ExchangeId(next), ExchangeId(back));
            // Two Previous steps lead back through the same exchanges in reverse order.
            Assert.Equal(ExchangeId(last), ExchangeId(Step(session, back, "prevExch")));
        }

        [Fact]
        public void SendMessageToolShowsItsFieldErrorsAndKeepsTheRequest()
        {
            Manage();
            string text = "kept" + Guid.NewGuid().ToString("N");
            string xml = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<echo xmlns=\"urn:test:echo\"><text>" + text + "</text></echo></soap:Body></soap:Envelope>";
            // The tool's own check refuses a negative count.
            Assert.Contains("The number of messages must be a positive number.", SendWithTool(xml, "http://127.0.0.1:8121/Echo.asmx", "-1"));
            // A count that is no number is refused by the page framework, and nothing is sent.
            string notANumber = SendWithTool(xml, "http://127.0.0.1:8121/Echo.asmx", "two");
            Assert.Contains("could not set this.messageCount", notANumber);
            Assert.DoesNotContain("echo: " + text, notANumber);
            // The first 60 characters of the envelope cut it off mid-element, so the request is
            // not well-formed.
            Assert.Contains("The request is not well-formed XML.", SendWithTool(xml.Substring(0, 60), "http://127.0.0.1:8121/Echo.asmx", "1"));
            // The address is checked as a URL before anything is sent.
            string refused = SendWithTool(xml, "not a url", "1");
            NoError(refused);
            Assert.Contains("The address not a url is not a valid URL.", refused);
        }

        [Fact]
        public void VsManageDeploymentUnmanagesAndDeactivatesOrManagesTheDeployment()
        {
            Manage();
            using (WebClient client = new WebClient())
            {
                // WebClient is used here because the handler's result is read from the APStatus
                // response header.
                client.DownloadString(App.BaseUrl + "/ui/VSManageDeploymentPageHandler.awpx?~n~deployment=agent&~n~manage=false");
                Assert.Equal("OK", client.ResponseHeaders["APStatus"]);
            }
            // Unmanaging the deployment shows it as inactive in the manager's list.
            Assert.Contains("agent [inactive]", App.Get("/ui/manager.awpx?list="));
            Assert.Contains("<h3>Set up management</h3>", App.Get("/ui/main.xhtml?" + Ws));
            // manage=true restores management, and the service page shows its tabs again.
            App.Get("/ui/VSManageDeploymentPageHandler.awpx?~n~deployment=agent&~n~manage=true");
            Assert.Contains("<li class=\"selected\">Performance</li>", App.Get("/ui/main.xhtml?" + Ws));
        }

        [Fact]
        public void HelpAreaShowsTheDefaultHelpPageForAnIdWithoutHelp()
        {
            // An id with no help page of its own falls back to the default help page.
            string help = App.Get("/ui/AwpxHelpAreaPageHandler.awpx?id=tab_performance");
            NoError(help);
            Assert.Contains("<h3>BrileRix Express Help</h3>", help);
        }
    }
}
