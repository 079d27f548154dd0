/*
 * IJHttpServletRequest adds HTTP details to the generic request: headers, cookies, the paths of
 * the request, the session and the authenticated user.
 */
namespace BrileRix.Framework.Servlet {
  using System.Text;
  using System.Security.Principal;
  using BrileRix.Framework.Util;

  /// <summary>
  /// An HTTP request: headers, cookies, paths, session and the authenticated user, on top of the
  /// generic request.
  /// </summary>
  public interface IJHttpServletRequest : IJServletRequest {
    string GetAuthType();
    string GetContextPath();
    JCookie[] GetCookiesAsArray();
    long GetDateHeader(string name);
    string GetHeader(string name);
    /// <summary>
    /// Headers can repeat, so this returns an enumerator over every value of the one name.
    /// </summary>
    IJEnumerator GetHeaders(string name);
    IJEnumerator GetHeaderNames();
    int GetIntHeader(string name);
    string GetMethod();
    string GetPathInfo();
    string GetPathTranslated();
    string GetQueryString();
    string GetRemoteUser();
    string GetRequestedSessionId();
    string GetRequestURI();
    /// <summary>
    /// A StringBuilder, so the caller can add to the URL it gets back.
    /// </summary>
    StringBuilder GetRequestURL();
    string GetServletPath();
    JHttpSession GetSession();
    JHttpSession GetSession(bool create);
    IPrincipal GetUserPrincipal();
    bool IsRequestedSessionIdValid();
    bool IsRequestedSessionIdFromCookie();
    bool IsRequestedSessionIdFromURL();
    bool IsUserInRole(string role);
  }
}
