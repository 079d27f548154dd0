namespace BrileRix.Framework.Servlet {
  using BrileRix.Framework.IO;
  using BrileRix.Framework.Util;

  /// <summary>
  /// An HTTP response: status, headers, cookies and the body stream or writer. Status codes are in
  /// IJHttpServletResponse_Constants.
  /// </summary>
  public interface IJHttpServletResponse {
    void AddCookie(JCookie cookie);
    void AddHeader(string name, string value);
    void SetStatus(int status);
    void SetContentType(string type);
    void SetContentLength(int len);
    void SendError(int status);
    void SendError(int status, string message);
    void SendRedirect(string location);
    JServletOutputStream GetOutputStream();
    JPrintWriter GetWriter();
    void FlushBuffer();
    bool IsCommitted();
    void Reset();
    void ResetBuffer();
    string EncodeURL(string url);
    string EncodeRedirectURL(string url);
    JLocale GetLocale();
    int GetBufferSize();
    string GetCharacterEncoding();
  }
}
