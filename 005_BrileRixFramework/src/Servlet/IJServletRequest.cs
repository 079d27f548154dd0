/*
 * An interface only: callers look up attributes and parameters by name, read the body through
 * GetInputStream or GetReader, and pass the request on through the dispatcher that
 * GetRequestDispatcher returns.
 */
namespace BrileRix.Framework.Servlet {
  using BrileRix.Framework.Util;
  using BrileRix.Framework.IO;

  /// <summary>
  /// The protocol-independent part of a request: attributes, parameters, body and the server and
  /// client it passes between.
  /// </summary>
  public interface IJServletRequest {
    object GetAttribute(string name);
    IJEnumerator GetAttributeNames();
    void SetAttribute(string name, object o);
    void RemoveAttribute(string name);
    string GetCharacterEncoding();
    void SetCharacterEncoding(string encoding);
    int GetContentLength();
    string GetContentType();
    JServletInputStream GetInputStream();
    JBufferedReader GetReader();
    string GetParameter(string name);
    IJMap GetParameterMap();
    IJEnumerator GetParameterNames();
    string[] GetParameterValues(string name);
    string GetProtocol();
    string GetScheme();
    string GetServerName();
    int GetServerPort();
    string GetRemoteAddr();
    string GetRemoteHost();
    bool IsSecure();
    /// <summary>
    /// The returned IJRequestDispatcher takes this request and a response, and uses them to Forward
    /// to or Include the resource at the url.
    /// </summary>
    IJRequestDispatcher GetRequestDispatcher(string url);
  }
}
