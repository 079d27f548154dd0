/*
 * Carries no configuration: the constructor stores nothing and every accessor returns null.
 * Callers must handle a null name, context, parameter or parameter list.
 */
namespace BrileRix.Framework.Servlet {
	using System;
	using BrileRix.Framework.Util;

	/// <summary>
	/// Description of JServletConfig.
	/// </summary>
	public class JServletConfig {
    public JServletConfig() { }

    public String GetInitParameter(String name) { 
      return null; 
    }

    public String GetServletName() { 
      return null; 
    }

    public JServletContext GetServletContext() { 
      return null; 
    }

    public IJEnumerator GetInitParameterNames() { 
      return null; 
    }

	}
}
