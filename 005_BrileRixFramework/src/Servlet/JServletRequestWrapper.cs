/*
 * Each method passes its call and arguments straight to the request given to the constructor and
 * returns that request's result unchanged. Every method is virtual, so a subclass can override
 * selected calls and still inherit forwarding for the rest. Attribute reads and writes reach the
 * wrapped request, so changes made through the wrapper are seen by the wrapped request.
 */
using System.Security.Principal;
using BrileRix.Framework.Util;
using BrileRix.Framework.IO;

namespace BrileRix.Framework.Servlet {
  ///
  /// <summary>
  /// This wrapper class does not pass along any methods that are XML Framework 
  /// specific.
  /// </summary>
  ///
  public class JServletRequestWrapper : IJServletRequest {

    /// <summary>
    /// The delegate is stored without a null check, so a null request only fails, with a
    /// NullReferenceException, at the first forwarded call.
    /// </summary>
    public JServletRequestWrapper(IJServletRequest req) {
      m_delegate = req;
    }

    public virtual object GetAttribute(string name) {
      return m_delegate.GetAttribute(name); 
    }

    public virtual IJEnumerator GetAttributeNames() {
      return m_delegate.GetAttributeNames(); 
    }

    public virtual string GetCharacterEncoding() {
      return m_delegate.GetCharacterEncoding(); 
    }

    public virtual int GetContentLength() {
      return m_delegate.GetContentLength(); 
    }

    public virtual string GetContentType() {
      return m_delegate.GetContentType(); 
    }

    public virtual JServletInputStream GetInputStream() {
      return m_delegate.GetInputStream(); 
    }

    /// <summary>
    /// Parameter lookups keep the delegate's rules; with a JHttpServletRequest delegate, requests
    /// other than GET or POST give null here.
    /// </summary>
    public virtual string GetParameter(string name) {
      return m_delegate.GetParameter(name); 
    }

    /// <summary>
    /// With a JHttpServletRequest delegate this throws InvalidOperationException, because the call
    /// is forwarded and not handled here.
    /// </summary>
    public virtual IJMap GetParameterMap() {
      return m_delegate.GetParameterMap(); 
    }

    public virtual IJEnumerator GetParameterNames() {
      return m_delegate.GetParameterNames(); 
    }

    public virtual string[] GetParameterValues(string name) {
      return m_delegate.GetParameterValues(name); 
    }

    public virtual string GetProtocol() {
      return m_delegate.GetProtocol(); 
    }

    public virtual JBufferedReader GetReader() {
      return m_delegate.GetReader(); 
    }

    public virtual string GetRemoteAddr() {
      return m_delegate.GetRemoteAddr(); 
    }

    public virtual string GetRemoteHost() {
      return m_delegate.GetRemoteHost(); 
    }

    public virtual IJRequestDispatcher GetRequestDispatcher(string url) {
      return m_delegate.GetRequestDispatcher(url); 
    }

    public virtual string GetScheme() {
      return m_delegate.GetScheme(); 
    }

    public virtual string GetServerName() {
      return m_delegate.GetServerName(); 
    }

    public virtual int GetServerPort() {
      return m_delegate.GetServerPort(); 
    }

    public virtual bool IsSecure() {
      return m_delegate.IsSecure(); 
    }

    public virtual void RemoveAttribute(string name) {
      m_delegate.RemoveAttribute(name); 
    }

    public virtual void SetAttribute(string name, object o) {
      m_delegate.SetAttribute(name, o); 
    }

    /// <summary>
    /// Forwarded unchanged, so a JHttpServletRequest delegate throws InvalidOperationException for
    /// any encoding.
    /// </summary>
    public virtual void SetCharacterEncoding(string encoding) {
      m_delegate.SetCharacterEncoding(encoding); 
    }

   private IJServletRequest m_delegate;
  }
}
