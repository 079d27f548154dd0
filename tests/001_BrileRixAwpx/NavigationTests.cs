/*
 * Checks the URL form of navigation state and the discovery of handlers on CounterPageHandler,
 * using the framework's navigator, HTML utilities and event handler lookup.
 */
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using Xunit;

namespace BrileRix.Tests.Awpx
{
    /// <summary>The URL form of navigation state and the discovery of submit handlers.</summary>
    public class NavigationTests
    {
        [Fact]
        public void NavigationParameterIsReplacedNotRepeated()
        {
            string url = AwpxNavigator.AddUrlParameter("ws/WsExcel.xhtml", "wsid", "a");
            Assert.Equal("ws/WsExcel.xhtml?~n~wsid=a", url);
            Assert.True(AwpxNavigator.IsEncodedParamName("~n~wsid"));
            Assert.Equal("wsid", AwpxNavigator.DecodeParamName("~n~wsid"));
            // Removing the encoded parameter before adding it again leaves one wsid carrying the
            // new value, not a second ~n~wsid; the plain removal below also drops the matching
            // '&', keeping idx and b.
            url = AwpxNavigator.AddUrlParameter(AwpxNavigator.RemoveUrlParameter(url, "wsid"), "wsid", "b");
            Assert.Equal("ws/WsExcel.xhtml?~n~wsid=b", url);
            Assert.Equal("page.x?idx=1&b=3", AwpxHtmlUtils.RemoveUrlParameter("page.x?idx=1&id=2&b=3", "id"));
        }

        [Fact]
        public void OnlyMethodsTakingASubmitEventAreSubmitHandlers()
        {
            // Add takes an AwpxSubmitHandlerEvent and is found as a submit handler; GetTotal takes
            // no event and is not; Add is not a param handler.
            Assert.Equal("Add", EventHandler.GetSubmitHandler(typeof(CounterPageHandler), "Add").GetMethodName());
            Assert.Null(EventHandler.GetSubmitHandler(typeof(CounterPageHandler), "GetTotal"));
            Assert.Null(EventHandler.GetParamHandler(typeof(CounterPageHandler), "Add"));
        }
    }
}
