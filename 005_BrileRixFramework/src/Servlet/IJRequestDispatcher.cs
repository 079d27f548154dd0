namespace BrileRix.Framework.Servlet {

  /// <summary>
  /// Hands a request on to another resource of the same application, for good (Forward) or to
  /// add its output to this response (Include).
  /// </summary>
  public interface IJRequestDispatcher {
    void Forward(IJHttpServletRequest req, IJHttpServletResponse resp);
    void Include(IJHttpServletRequest req, IJHttpServletResponse resp);
  }
}
