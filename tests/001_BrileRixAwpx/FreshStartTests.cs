using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BrileRix.Tests.Awpx
{
    /// <summary>Many users opening a page of a freshly started page application at the same moment.</summary>
    public class FreshStartTests
    {
        /// <summary>The test page application on its own ports, ready once it reports an unknown module (no page is rendered yet).</summary>
        private class FreshPageApp : PageAppFixture
        {
            public FreshPageApp()
                : base("001_BrileRixAwpx/webapp/start.sh", "brilerix-awpx-fresh-test", "tests/001_BrileRixAwpx/webapp",
                       "/nomodule/x.xhtml", "The module [nomodule] refered in the RequestURI was not found", "BRILERIX_PORT", "8173", "BRILERIX_FCGI_PORT", "9173")
            {
            }
        }

        [Fact]
        public void PageRenderedForManyAtOnceOnAFreshStartIsRightForEach()
        {
            // The users meet in the first fill of the shared configuration only by chance: a few fresh starts.
            const int Users = 20;
            for (int start = 0; start < 3; start++)
            {
                using (FreshPageApp app = new FreshPageApp())
                {
                    ServicePointManager.FindServicePoint(new Uri(app.BaseUrl)).ConnectionLimit = Users;
                    string[] pages = new string[Users];
                    Task[] users = new Task[Users];
                    using (Barrier together = new Barrier(Users))
                    {
                        for (int i = 0; i < Users; i++)
                        {
                            int user = i;
                            users[i] = Task.Factory.StartNew(() =>
                            {
                                together.SignalAndWait();
                                pages[user] = app.Get("/test/pages/Counter.xhtml?~n~total=" + user);
                            }, TaskCreationOptions.LongRunning);
                        }
                        Task.WaitAll(users);
                    }
                    for (int i = 0; i < Users; i++)
                    {
                        Assert.Matches("Total:\\s*" + i + "</p>", pages[i]);
                        Assert.Contains("name=\"~~root~~amount\"", pages[i]);
                    }
                    // The configuration the first users filled serves the next one too.
                    Assert.Matches("Total:\\s*99</p>", app.Get("/test/pages/Counter.xhtml?~n~total=99"));
                }
            }
        }
    }
}
