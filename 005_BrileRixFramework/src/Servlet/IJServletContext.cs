namespace BrileRix.Framework.Servlet {
  using BrileRix.Framework.Net;
  using BrileRix.Framework.Util;

  /// <summary>
  /// The web application a servlet runs in: its name, files, init parameters, attributes and log.
  /// </summary>
  public interface IJServletContext {
    string GetServletContextName();
    string GetServerInfo();
    string GetRealPath(string path);
    JUrl GetResource(string path);
    string GetInitParameter(string name);
    IJEnumerator GetInitParameterNames();
    object GetAttribute(string name);
    IJEnumerator GetAttributeNames();
    void Log(string msg);
  }
}
