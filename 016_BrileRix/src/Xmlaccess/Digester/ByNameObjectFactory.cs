/*
 * Creates an object by reflection from the class name given at construction, using a parameterless
 * constructor. If the object is a DigesterConfigurable, it then calls Configure with the digester
 * and node. A load or construction failure is reported to the digester as a fatal error and yields
 * null. Instantiate records the loaded type in Klass so that GetClassName can name it in later
 * messages.
 */
using BrileRix.Xmlaccess.Utils;
using System;
using System.Xml;
using System.Text;
using System.Reflection;



/////////////////////////////////////////////////////////////////////
//  ByNameObjectFactory
//
//  Create a object of type given by name (e.g., style="com.brilerix.turtleFactory"
//  then calls its configure method to do instance-specific configuration

namespace BrileRix.Xmlaccess.Digester {

using BrileRix.Framework; using BrileRix.Logging; using BrileRix.Framework.Lang; using BrileRix.Framework.Util;

public class ByNameObjectFactory : ObjectFactory {

  private string Name;
  private System.Type Klass;
  private static string BEGIN_ERR = "Couldn''t instantiate class ''{0}'': ";


  public ByNameObjectFactory(string name) {
    Name = name;
  }

  public virtual object NewInstance(Digester dig, XmlNode node) {
    DigesterConfigurable obj = null;

    try {
      obj = (DigesterConfigurable) Instantiate(dig, node);

      if (obj != null) {
        obj.Configure (dig, node);
      }
    } catch (InvalidCastException) {
      // Reached when the created object is not a DigesterConfigurable; obj stays null, so null is
      // returned after the error is reported.
      WrongTypeError (dig, node, "DigestConfigurable");
    }

    return obj;

  }

  // could be protected static, but then can't put back inline
  protected internal virtual object Instantiate (Digester dig, XmlNode node) {

    try {
      // Klass is assigned before construction, so construction errors can name the class.
      Klass = ReflectionSupport.ClassForName(Name);
      return JClassLoader.NewInstance(Klass);
    } catch (ReflectionTypeLoadException e) {
      dig.ReportError (ErrorList.FATAL, node, e, BEGIN_ERR + "the class was not found", e.Message);
    } catch (System.MemberAccessException e) {
      dig.ReportError (ErrorList.FATAL, node, e, BEGIN_ERR + "couldn''t access the class or its nullary constructor ({1})", GetClassName(), e.Message);
    } catch (JInstantiationException e) {
      dig.ReportError (ErrorList.FATAL, node, e, BEGIN_ERR + "instantiation failed ({1})", GetClassName(), e.Message);
    } // other exceptions (e.g., then ExceptionInInitializerErrors) pass through

    return null;
  }


  protected internal virtual void WrongTypeError(Digester dig, XmlNode node, string type) {
    dig.ReportError (ErrorList.FATAL, node, null,
                 BEGIN_ERR + "created an object with class {0}, but required an object with type {1}",
                 GetClassName(), type);
  }

  protected internal virtual string GetClassName() {
    StringBuilder sb = new StringBuilder();

    if (Klass == null) {
      // Shown when no class has been loaded yet by this factory.
      return "(null class)";
    }

    sb.Append (Klass.FullName);

    return sb.ToString();
  }
}
}
