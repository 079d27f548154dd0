/*
 * Holds the definition of one named context property: its name, description, built-in flag, and
 * two lists linking it to the properties it depends on and the properties that depend on it. The
 * base class reports an unknown type, writes no XML, declares no dependencies and checks only that
 * the name is non-empty; its virtual methods leave the rest to subclasses. Both dependency lists
 * are created only when their first entry is added, so their getters return null until then.
 * AddCorrelationSets walks the Dependencies list recursively, passing the same collection to each
 * dependency in turn.
 */
using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;

namespace BrileRix.Wsm.Model {
  [Serializable]
  public class ContextPropertyDef : OmObjectImpl, AppValidatable {
    /// <summary>
    /// Written to only by Dump.
    /// </summary>
    private static Logger Lgr = Logger.GetLogger ("com.brilerix.wsm.model.ContextPropertyDef");

    //property types
    public const int UNKNOWN_TYPE = -1;
    /// <summary>
    /// Type codes returned by GetPropertyType; the base class always answers UNKNOWN_TYPE.
    /// </summary>
    public const int LONG_TYPE = 0;
    public const int DOUBLE_TYPE = 1;
    public const int INTEGER_TYPE = 2;
    public const int STRING_TYPE = 3;
    public const int BOOLEAN_TYPE = 4;
    public const int NODESET_TYPE = 5;
    public const int TIMESTAMP_TYPE = 6;

    // Filter flags of ContextDef.GetProperties: the phases, then the kinds of property, each
    // the characteristic flag its properties answer to in HasCharacteristic.
    public const int CTX_PROP_REQUEST = IMsgProperty_Constants.FLAG_REQUEST;
    public const int CTX_PROP_RESPONSE = IMsgProperty_Constants.FLAG_RESPONSE;
    public const int CTX_PROP_FAULT = IMsgProperty_Constants.FLAG_FAULT;
    public const int CTX_PROP_UI = IMsgProperty_Constants.FLAG_GENERATED;
    public const int CTX_PROP_EDITOR = IMsgProperty_Constants.FLAG_CUSTOM;
    public const int CTX_PROP_TPID = IMsgProperty_Constants.FLAG_BUILTIN;
    public const int CTX_PROP_DETECTION = IMsgProperty_Constants.FLAG_VALID_KEY;
    /// <summary>
    /// These two carry the same flag values as CTX_PROP_UI and CTX_PROP_DETECTION, so a
    /// GetProperties filter and a characteristic test compare against one value.
    /// </summary>
    public const int UI_CHARACTERISTIC = IMsgProperty_Constants.FLAG_GENERATED;
    public const int DETECTION_CHARACTERISTIC = IMsgProperty_Constants.FLAG_VALID_KEY;

    private string MName; // The context property name, defaults to the path
    protected internal String Description; // Single line rich text attachment.
    protected internal bool BIsBuiltIn; // true if this is a generated variable

    protected internal JArrayList Dependents; // List of ContextPropertyDef objects that depend on this one
    protected internal JArrayList Dependencies; // List of ContextPropertyDef objects that this one depends on

    /// <summary>
    /// The name is not checked here; a null or empty name is accepted and only reported later by
    /// Validate.
    /// </summary>
    public ContextPropertyDef (String name) {
      MName = name;
    }

    //---------------------------------------------------------------------------

    public virtual bool AlwaysEvaluate () {
      return false;
    }

    public virtual int GetPropertyType () {
      return UNKNOWN_TYPE;
    }

    /**
    * Subclasses should override this method, and call the base class method
    * after their processing.
    */
    public virtual XmlElement PopulateDocument (XmlDocument doc, XmlNode parent) {
      return null;
    }

    /// <summary>
    /// Problems are added as message strings to errors rather than thrown, so one pass can collect
    /// every fault in the model.
    /// </summary>
    public virtual void Validate (ExceptionManager model, ApplicationDef _appDef, IJCollection errors) {
      if (null == MName || 0 == MName.Length) {
        errors.Add ("context property has a null or empty name");
      }
    }

    public virtual void DeclareDependencies (ApplicationDef appDef){}

    //---------------------------------------------------------------------------

    public override string GetFullName () {
      return MName;
    }

    protected internal virtual void UpdateName (string name) {
      MName = name;
    }

    public override string GetId () {
      return null;
    }

    public virtual String GetQualifiedName () {
      return MName;
    }

    public virtual bool IsBuiltIn () {
      return BIsBuiltIn;
    }

    public virtual void SetBuiltIn (bool value) {
      BIsBuiltIn = value;
    }

    public virtual string GetDescription () {
      return Description;
    }

    public virtual void SetDescription (string value) {
      Description = value;
    }

    /**
    * Create a new physically different, copy of this object.
    * Note that Dependents and Dependencies are not copied. They should
    * automatically as the initial dependent and dependency lists are built after all metadata objects have been constructed.
    * @return  the copy
    */
    public virtual ContextPropertyDef MakeCopy() {
      // The copy is always a plain ContextPropertyDef, and its dependency lists start null.
      ContextPropertyDef cloned = new ContextPropertyDef(MName);

      cloned.Description = Description;
      cloned.BIsBuiltIn = BIsBuiltIn;

      return cloned;
    }

    /// <summary>
    /// Returns null, not an empty list, while no dependent has been added.
    /// </summary>
    public virtual JArrayList GetDependents () {
      return Dependents;
    }

    public virtual JArrayList GetDependencies () {
      return Dependencies;
    }

    public virtual void AddDependent (ContextPropertyDef cpDef) {
      // The list is created on first use, which is why the getters and Dump must allow for null.
      if (null == Dependents) {
        Dependents = new JArrayList ();
      }
      // Nothing stops duplicates; adding the same property twice lists it twice.
      Dependents.Add (cpDef);
    }

    public virtual void AddDependency (ContextPropertyDef cpDef) {
      if (null == Dependencies) {
        Dependencies = new JArrayList ();
      }
      Dependencies.Add (cpDef);
    }

    /// <summary>
    /// Does nothing if no dependent was ever added, since the list is still null.
    /// </summary>
    public virtual void RemoveDependent (ContextPropertyDef cpDef) {
      if (null != Dependents) {
        Dependents.Remove (cpDef);
      }
    }

    public virtual void RemoveDependency (ContextPropertyDef cpDef) {
      if (null != Dependencies) {
        Dependencies.Remove (cpDef);
      }
    }
 
    public virtual String getType () {
      // XPath is tested first. A computed property reports "alias" when IsSimple is true and
      // "custom" otherwise, and any other type also reports "custom". This differs from the .NET
      // GetType used in Dump.
      if (this is XPathContextPropertyDef) {
        return "Xpath";
      } else if (this is ComputedContextPropertyDef) {
        ComputedContextPropertyDef comp = (ComputedContextPropertyDef) this;
        if (comp.IsSimple()) {
          return "alias";
        } else {
          return "custom";
        }
      } else {
        return "custom";
      }
    }

    public virtual void Dump (string indent) {
      String className = GetType().FullName; 

      // Keeps the text after the last dot, e.g. "BrileRix.Wsm.Model.ContextPropertyDef" gives
      // "ContextPropertyDef"; with no dot, LastIndexOf gives -1, so the whole name is kept.
      String baseClassName = className.Substring ( className.LastIndexOf('.') + 1);
      Lgr.Info (indent + "Name='" + GetQualifiedName() + "' " + baseClassName 
                           + (BIsBuiltIn ? " BUILTIN" : ""));

      String coIndent = indent + "  ";
      Lgr.Info (coIndent + "Description: " + Description);
      // A null list prints no heading at all, while an empty list prints the heading with no
      // entries.
      if (null != Dependents) {
        Lgr.Info (coIndent + "Dependents");
        for (int i = 0, n = Dependents.Size(); i < n; ++ i) {
          ContextPropertyDef dep = (ContextPropertyDef) Dependents.Get (i);
          Lgr.Info (coIndent + "  '" + dep.GetQualifiedName() + "'");
        }
      }
      if (null != Dependencies) {
        Lgr.Info (coIndent + "Dependencies");
        for (int i = 0, n = Dependencies.Size(); i < n; ++ i) {
          ContextPropertyDef dep = (ContextPropertyDef) Dependencies.Get(i);
          Lgr.Info (coIndent + "  '" + dep.GetQualifiedName() + "'");
        }
      }
    }

    public virtual void CorrelationDependencies () {

    }

    /**
    * Process dependencies.
    */
    public virtual void AddCorrelationSets (JArrayList cSets) {

      // The base class adds nothing to cSets itself; it only forwards the same collection to each
      // dependency, so a property without dependencies leaves cSets unchanged.
      if (null != Dependencies) {
        for (int i = 0, n = Dependencies.Size(); i < n; ++i) {
          ContextPropertyDef dep = (ContextPropertyDef) Dependencies.Get(i);
          dep.AddCorrelationSets (cSets);
        }
      }
    }
  }
  
}
