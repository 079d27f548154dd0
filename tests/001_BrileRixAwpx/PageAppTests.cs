/*
 * Tests that send HTTP requests to the running test page application and check the HTML it
 * answers. A single PageAppFixture holds the server; xUnit creates it before the first test and
 * hands it to each one as App, and its Get and Post return the body whatever the status. Form
 * posts copy the ~vs and ~ps values out of a page rendered just before, through Field. The
 * counter's total travels in the URL as navigation state, so each test sets the total it starts
 * from.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrileRix.Framework.Util;
using Xunit;

namespace BrileRix.Tests.Awpx
{
    /// <summary>
    /// Requests to the test page application, answered by DriverServlet through the request
    /// handler, the page handlers of TestModule and the tag engine.
    /// </summary>
    public class PageAppTests : IClassFixture<PageAppFixture>
    {
        private readonly PageAppFixture App;

        public PageAppTests(PageAppFixture app)
        {
            App = app;
        }

        private static string Field(string page, string name)
        {
            // Takes the value attribute that directly follows name="…"; if no such pair is in the
            // page the match fails and the empty string is returned.
            return Regex.Match(page, "name=\"" + Regex.Escape(name) + "\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        [Fact]
        public void PageOfAModuleIsRenderedFromItsHandler()
        {
            string page = App.Get("/test/pages/Hello.xhtml?name=World");
            Assert.Contains("<p id=\"greeting\">Hello World</p>", page);
        }

        [Fact]
        public void PageVariantOfTheBrowsersLanguageIsRendered()
        {
            // de-DE picks the German variant, whose text may break between Hallo and Welt, hence
            // the \s*; en-US gets the plain page.
            Assert.Matches("Hallo\\s*Welt</p>", App.Get("/test/pages/Hello.xhtml?name=Welt", "de-DE,de;q=0.9"));
            Assert.Contains("Hello World</p>", App.Get("/test/pages/Hello.xhtml?name=World", "en-US"));
        }

        [Fact]
        public void PageFilePutBackToAnOlderCopyIsReadAgain()
        {
            // The German variant lies under the fixture's run directory in the temp folder; its
            // text and write time are kept so the file can be restored.
            string file = Path.Combine(Path.GetTempPath(), "brilerix-awpx-test/webapp/test/pages/Hello_de.xhtml");
            string text = File.ReadAllText(file);
            DateTime time = File.GetLastWriteTimeUtc(file);
            Assert.Matches("Hallo\\s*Welt</p>", App.Get("/test/pages/Hello.xhtml?name=Welt", "de"));
            try
            {
                File.WriteAllText(file, text.Replace("Hallo", "Servus"));
                // The changed copy is dated an hour earlier than before, so a check that only took
                // newer files would keep the cached page; Servus is expected all the same.
                File.SetLastWriteTimeUtc(file, time.AddHours(-1));
                Assert.Matches("Servus\\s*Welt</p>", App.Get("/test/pages/Hello.xhtml?name=Welt", "de"));
            }
            finally
            {
                // Restoring in finally gives the later tests, which share this application, Hallo
                // again.
                File.WriteAllText(file, text);
            }
        }

        [Fact]
        public void SubmitRunsTheSubmitHandlerWithTheBoundValueAndKeepsTheNavigationState()
        {
            string form = App.Get("/test/pages/Counter.xhtml?~n~total=5");
            Assert.Contains("Total:", form);
            // The form's action carries total=5 between ~sol and ~eol, so posting to it brings
            // that state back to the handler.
            Assert.Contains("action=\"/test/pages/Counter.xhtml?~sol=1&~n~total=5&~eol=1\"", form);

            // Add runs with 3 bound to root's amount: GetTotal reads 5 from the navigation state
            // and Add stores 5 + 3 = 8, which the next page shows and carries in its links.
            string page = App.Post("/test/pages/Counter.xhtml?~sol=1&~n~total=5&~eol=1",
                "~action", "root~~Add", "~~root~~amount", "3", "~vs", Field(form, "~vs"), "~ps", Field(form, "~ps"));
            Assert.Matches("Total:\\s*8</p>", page);
            Assert.Contains("~n~total=8", page);
        }

        [Fact]
        public void PageSessionHoldingATypeThePagesDoNotWriteIsRefused()
        {
            // A session map whose root entry holds a System.Version, a type no handler of
            // TestModule stores, is serialized and encoded as ~ps; the application answers with
            // its error page and Add never reaches 8.
            JHashMap root = new JHashMap();
            root.Put("note", new Version(1, 2));
            JHashMap session = new JHashMap();
            session.Put("root", root);
            string ps = BrileRix.Util.Radix64.BytesToRadix64(BrileRix.Util.SerializationUtil.Serialize(session));
            string page = App.Post("/test/pages/Counter.xhtml?~n~total=5",
                "~action", "root~~Add", "~~root~~amount", "3", "~vs", "~~root~~amount=1", "~ps", ps);
            Assert.Contains("Fatal error occurred!", page);
            Assert.DoesNotMatch("Total:\\s*8</p>", page);
        }

        [Fact]
        public void QuotesOfTheSubmitHandlersAreEscapedInTheirAttributes()
        {
            // The input, the button and the anchor each pass the confirm text on as "Add?".
            string form = App.Get("/test/pages/Counter.xhtml");
            // Exactly three matches, one per element; the pattern allows any arguments before the
            // confirm text and ignores the case of onClick.
            Assert.Equal(3, Regex.Matches(form, "onClick=\"return awpxSubmitHandler\\([^\"]*, &quot;Add\\?&quot;\\);\"", RegexOptions.IgnoreCase).Count);
        }

        [Fact]
        public void FieldTheBrowserDoesNotSendKeepsTheValueThePageShowed()
        {
            // A disabled field is not sent: its formatter parses the value kept in the view state.
            string form = App.Get("/test/pages/Counter.xhtml?~n~total=5");
            // No amount is sent; the amount the page showed was the handler's starting 1, so the
            // total goes from 5 to 6.
            string page = App.Post("/test/pages/Counter.xhtml?~n~total=5",
                "~action", "root~~Add", "~vs", Field(form, "~vs"), "~ps", Field(form, "~ps"));
            Assert.Matches("Total:\\s*6</p>", page);
        }

        [Fact]
        public void ValueTheFormatterRefusesIsReportedAndTheActionDoesNotRun()
        {
            string form = App.Get("/test/pages/Counter.xhtml?~n~total=5");
            // -4 is refused: Validate receives the errors and forwards to render, so Add does not
            // run, the total stays 5 and the field shows -4 again beside the message.
            string page = App.Post("/test/pages/Counter.xhtml?~n~total=5",
                "~action", "root~~Add", "~~root~~amount", "-4", "~vs", Field(form, "~vs"), "~ps", Field(form, "~ps"));
            Assert.Contains("<span style=\"color:red\">Value must be at least 0</span>", page);
            Assert.Matches("Total:\\s*5</p>", page);
            Assert.Contains("value=\"-4\"", page);
        }

        [Fact]
        public void ValueThatCannotBeBoundIsReported()
        {
            // abc cannot become the long amount; ~vs is written by hand and no ~ps is sent. The
            // bind error is reported and the total stays 5.
            string page = App.Post("/test/pages/Counter.xhtml?~n~total=5",
                "~action", "root~~Add", "~~root~~amount", "abc", "~vs", "~~root~~amount=0");
            Assert.Contains("Handler root could not set this.amount", page);
            Assert.Matches("Total:\\s*5</p>", page);
        }

        [Fact]
        public void ScriptsTheHeadLinksDefineTheFunctionsFieldsAndPopupsCall()
        {
            Assert.Contains("function awpxValidateWithDialog(", App.Get("/awpx/html/js/awpxValidate.js"));
            Assert.Contains("function awpxPopupClose(", App.Get("/awpx/html/js/awpxPopup.js"));
            Assert.Contains("function awpxHelp_displayHelpUrl(", App.Get("/awpx/html/js/awpxHelp.js"));
        }

        [Fact]
        public void TabsOfTheHandlerLibraryShowTheTabTheirLinkSelects()
        {
            string first = App.Get("/test/pages/TabsTest.xhtml");
            Assert.Contains("<li class=\"selected\">Inner</li>", first);
            Assert.Contains("<p>inner</p>", first);
            // The Other link is taken from the HTML and its &amp; turned back into & before it is
            // requested.
            string link = Regex.Match(first, "<a href=\"([^\"]*)\"[^>]*>Other</a>").Groups[1].Value.Replace("&amp;", "&");
            // The tab's state keeps its own name (no parent set a prefix), so every frame reads it.
            Assert.Contains("~n~Tab=other", link);

            string second = App.Get(link);
            Assert.Contains("<li class=\"selected\">Other</li>", second);
            Assert.Contains("<p>other</p>", second);
            Assert.DoesNotContain("<p>inner</p>", second);
        }

        [Fact]
        public void TabTheHandlerNoLongerHasGivesWayToTheFirstTab()
        {
            // gone names no tab of the handler, so the first tab, inner, is selected and shown.
            string page = App.Get("/test/pages/TabsTest.xhtml?~n~Tab=gone");
            Assert.Contains("<li class=\"selected\">Inner</li>", page);
            Assert.Contains("<p>inner</p>", page);
        }

        [Fact]
        public void HandlerKeepsWhatItsInitSetUpWhileItsPageRenders()
        {
            // initialized shows only if Init ran and Destroy had not yet run when the page
            // rendered; otherwise new or destroyed would appear.
            Assert.Contains("<p id=\"state\">initialized</p>", App.Get("/test/pages/Lifecycle.xhtml"));
        }

        [Fact]
        public void IncludeHandlerInsertsTheFileBesideItsParentsPage()
        {
            // The fragment prints the path of the page that includes it.
            Assert.Matches("<p[^>]*>fragment of\\s*/test/pages/IncludeTest.xhtml</p>", App.Get("/test/pages/IncludeTest.xhtml"));
        }

        [Fact]
        public void TestContainerRendersTheHandlerClassItIsGiven()
        {
            // childClass is an assembly-qualified name escaped for the query; OtherPageHandler is
            // no root page, yet the container renders it as its child root.child.
            string page = App.Get("/awpx/html/pages/AwpxTestContainer.xhtml?~n~childClass="
                + System.Uri.EscapeDataString(typeof(OtherPageHandler).FullName + ", BrileRix.Tests"));
            Assert.Contains("<!-- START Child: root.child -->", page);
            Assert.Contains("<p>other</p>", page);
        }

        [Fact]
        public void DocumentDisplayShowsTheElementTreeOfItsDocument()
        {
            // In the test container the display handler shows its own sample SOAP message.
            string page = App.Get("/awpx/html/pages/AwpxTestContainer.xhtml?~n~childClass=BrileRix.Awpx.Handlers.AwpxDocumentDisplayHandler");
            Assert.Contains("<div class=\"node\">&lt;Body&gt;</div>", page);
            Assert.Matches("&lt;btString&gt;\\s*<span class=\"value\">Some Value</span>", page);
        }

        [Fact]
        public void FailingPageHandlerGivesTheErrorPage()
        {
            // The handler throws in OnEnter; the error page carries the exception's message and
            // none of the page's own content.
            string page = App.Get("/test/pages/Failing.xhtml");
            Assert.Contains("Fatal error occurred!", page);
            Assert.Contains("the failing page fails", page);
            Assert.DoesNotContain("not reached", page);
        }

        [Fact]
        public void UnknownModuleAndMissingPageAreReported()
        {
            // The first text is also what the FreshStartTests fixture waits for; Nothing.xhtml
            // lies in a known module but has no file.
            Assert.Contains("The module [nomodule] refered in the RequestURI was not found", App.Get("/nomodule/x.xhtml"));
            Assert.Contains("None of these pages was found", App.Get("/test/pages/Nothing.xhtml"));
        }

        [Fact]
        public void PageThatIsNotARootIsNotServed()
        {
            // InnerPageHandler is defined without the root flag, so its text is not served for its
            // URL.
            Assert.DoesNotContain("inner", App.Get("/test/pages/Inner.xhtml"));
        }
    }
}
