<%@ WebService Language="C#" Class="Echo" %>
// A web service of the agent's own web application, for the tests: the agent manages it in-server.
using System.Web.Services;

[WebService(Namespace = "urn:test:echo")]
public class Echo : WebService
{
    [WebMethod]
    public string echo(string text)
    {
        return "echo: " + text;
    }

    [WebMethod]
    public string shout(string text)
    {
        return text.ToUpper();
    }
}
