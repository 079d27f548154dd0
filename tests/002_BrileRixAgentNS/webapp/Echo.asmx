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

    [WebMethod]
    public string reverse(string text)
    {
        char[] letters = text.ToCharArray();
        System.Array.Reverse(letters);
        return new string(letters);
    }

    // Answers with text, not XML.
    [WebMethod]
    public string plain(string text)
    {
        Context.Response.ContentType = "text/plain";
        Context.Response.Write(text);
        Context.Response.End();
        return null;
    }
}
