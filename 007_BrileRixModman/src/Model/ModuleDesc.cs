using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Logging;

using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;

using BrileRix.Modman.Constraints;
using BrileRix.Modman.Expr;


using System.Text;
using System.Threading;

using System.Xml;
namespace BrileRix.Modman.Model
{
  using DOM = BrileRix.Xmlaccess.Xml.DOM;

  /**
   * A <code>ModuleDesc</code> describes a module: its name, version,
   * implementing class, constraints, and "capabilities".

   * @version $Date: 2005/04/06 $
   * @since 0.5.0
   * @see Constraint
   * @see Capability
   */
  public class ModuleDesc : CapableEntity, Constrainable
  {

    /**
     * The prefix to specify that a particular module is "to the left".
     */
    private const string LEFT = "left";
    
    /**
     * The prefix to specify that a particular module is "to the right".
     */
    private const string RIGHT = "right";
    private static readonly string CLASS_NAME = "com.brilerix.modman.model" + ".ModuleDesc";
    private static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static readonly TextManager Errors = BrileRix.Modman.Model.Package.Errors;

    /**
     * A <code>Reference</code> is the evaluation state of a &lt;module&gt; element
     * inside another module.
     */
    public class Reference: DeferredEvaluation
    {

      /// <summary>
      /// The module whose &lt;module&gt; element this reference was read from; links found by
      /// Evaluate are recorded on it.
      /// </summary>
      private ModuleDesc _AP_this;


      private XmlElement M_element;
      private string M_type;
      private string M_name;
      private Test M_test;
      public Reference(ModuleDesc _AP_this)
      {

        this._AP_this = _AP_this;

      }
      public virtual bool IsValid()
      {
        return (M_type != null && M_name != null && M_test != null);
      }
      /// <summary>
      /// Child takes precedence: when both child and parent are given, parent is ignored. A
      /// reference missing both, or ending with no expression, leaves M_test null so IsValid is
      /// false and it is never deferred.
      /// </summary>
      public virtual void ReadXML(XmlElement el, ErrorList errs)
      {
        M_element = el;
        string childName = DOM.GetTrimmed(DOM.GetAttr(el, null, "child"));
        string parentName = DOM.GetTrimmed(DOM.GetAttr(el, null, "parent"));
        if ((childName == null) || (childName.Length == 0))
        {
          if ((parentName == null) || (parentName.Length == 0))
          {
            errs.ReportError(ErrorList.ERROR,
                             el,
                             null /* cause */,
                             "In a module reference, one of the child or parent attributes must be present.");
            return;
          }
          else
          {
            M_type = "parent";
            M_name = parentName;
          }
        }
        else
        {
          M_type = "child";
          M_name = childName;
        }

        // The expression is built as text; for name "x" and test "t" it becomes hasName('x') &&
        // (t). A name of "*" adds no name clause, so the test alone must select modules.
        StringBuilder expr = new StringBuilder();
        if (!M_name.Equals("*"))
        {
          expr.Append("hasName('").Append(M_name).Append("')");
        }

        string testAttr = DOM.GetTrimmed(DOM.GetAttr(el, null, "test"));
        if (testAttr != null && testAttr.Length > 0)
        {
          if (expr.Length > 0)
          {
            expr.Append(" && (").Append(testAttr).Append(")");
          }
          else
          {
            expr.Append(testAttr);
          }
        }
        // Only reachable for a "*" name with no test, since any other name produces a hasName
        // clause.
        if (expr.Length == 0)
        {
          errs.ReportError(ErrorList.ERROR,
                          el,
                          null,
                          "On module {0} (version {1}, module reference with a \"*\" name must have a test attribute",
                          _AP_this.GetName(),
                          _AP_this.GetVersion());
        }
        else
        {
          SavedLocation where = _AP_this.GetLoader().GetSavedLocation(el, errs);
          M_test = new Test(expr.ToString(), where);
        }
      }

      /// <summary>
      /// Runs deferred, after every module has been loaded, so the test can match against the full
      /// module list from the loader.
      /// </summary>
      public virtual void Evaluate(ErrorList errs)
      {
        // Determine a set of modules that satisfy these expressions
        JHashSet s = new JHashSet();
        IJIterator iter = _AP_this.GetLoader().GetAllModules().Iterator();
        M_test.Evaluate(iter, s);
        if (s.Size() == 0)
        {
          errs.ReportError(ErrorList.ERROR,
                          M_element,
                          null,
                          "On module {0} (version {1}), no {2} was found to have the {3} property.",
                          _AP_this.GetName(),
                          _AP_this.GetVersion(),
                          M_type,
                          M_test);
        }
        else if (M_type.Equals("parent"))
        {
          // A parent reference is recorded on both sides: this module gains the parent, and the
          // parent lists this module as an indirect child, which Dump prints beneath it.
          for (IJIterator i = s.Iterator(); i.HasNext();)
          {
            ModuleDesc value = (ModuleDesc)i.Next();
            value.M_indirectChildren.Add(_AP_this);
            _AP_this.M_parents.Add(value);
          }
        }
        else
        {
          // A child reference is recorded only on this module; the child is not told about it.
          for (IJIterator i = s.Iterator(); i.HasNext();)
          {
            ModuleDesc value = (ModuleDesc)i.Next();
            _AP_this.M_children.Add(value);
          }
        }
      }

    }


    private JHashSet M_parents;
    protected internal JHashSet M_children;
    protected internal JHashSet M_indirectChildren;
    protected internal JArrayList M_constraints; // Constraints
    protected internal string M_description;
    protected internal string M_klass;
    protected internal string M_location; // location of distributable artifacts
    protected internal int M_priority;

    public ModuleDesc() 
    {
      _AP_Init();
    }

    /// <summary>
    /// Collections are created here so that references, constraints and children can be added while
    /// XML is still being read.
    /// </summary>
    private void _AP_Init()
    {
      M_parents = new JHashSet();
      M_children = new JHashSet();
      M_indirectChildren = new JHashSet();
      M_constraints = new JArrayList();
    }

    /**
     * Perform any editing or fix up after the ModuleDesc is loaded
     * in from the XML.  This happens on all modules before any constraints
     * or anything is applied.
     */
    public virtual void Setup(ModelLoader loader, ErrorList errs) 
    {
      SetLoader(loader);
    }

    /**
     * Record if a property is "better" on the left (this),
     * or if it's "better" on the right (the next module)
     * or if the property isn't an issue.
     */
    private int Compare(int cmp, string what, Selection sel)
    {
      // Turns a precomputed comparison sign into 1, -1 or 0, tracing only when the sides differ.
      string result = cmp == 0 ? null : cmp > 0 ? LEFT : RIGHT;
      if (result == null)
      {
        return 0;
      }
      sel.Trace("{0}: {1}.", what, result);
      return (result == LEFT) ? 1 : -1;
    }

    /**
     * Record if a property is "better" on the left (this),
     * or if it's "better" on the right (the next module)
     * or if the property isn't an issue.
     */
    private int Compare(int i1, int i2, string what, Selection sel)
    {
      string result = i1 == i2 ? null : i1 > i2 ? LEFT : RIGHT;
      if (result == null)
      {
        return 0;
      }
      sel.Trace("{0}: {1} ({2} vs {3}).", what, result, new JInteger(i1), new JInteger(i2));
      return (result == LEFT) ? 1 : -1;
    }

    /**
     * Record if a property is "better" on the left (this),
     * or if it's "better" on the right (the next module)
     * or if the property isn't an issue.
     */
    private int Compare(IComparable c1, IComparable c2, string what, Selection sel)
    {
      int cmp = c1.CompareTo(c2);
      string result = cmp == 0 ? null : cmp > 0 ? LEFT : RIGHT;
      if (result == null)
      {
        return 0;
      }
      sel.Trace("{0}: {1} ({2} vs {3}).", what, result, c1, c2);
      return (result == LEFT) ? 1 : -1;
    }

    /**
     * Determine whether this module is better than another one.
     * Specifically this is the case if this module has the higher priority,
     * or if it has the same name and a higher version number,
     * or if its shared capabilities have higher versions overall.
     *
     * @param m the module that we're comparing to check if it's better.
     * @return true if this module is better than another, false otherwise.
     */
    public virtual bool BetterThan(ModuleDesc m, Selection sel)
    {
      // A different priority decides outright; only equal priorities go on to the later checks.
      int byPriority = Compare(this.M_priority, m.M_priority, "higher priority", sel);
      if (byPriority != 0)
      {
        return byPriority > 0;
      }
      if (this.M_name.Equals(m.M_name))
      {
        if (Compare((IComparable)this.M_version, (IComparable)m.M_version, "higher version", sel) > 0)
        {
          return true;
        }
      }
      // Sums one vote per capability name both modules share: +1 where this version is higher, -1
      // where lower. For versions 2 vs 1 and 1 vs 3 the sum is 0, so neither side wins on
      // capabilities.
      int overallCapabilityVersions = 0;
      int thisCapCount = (M_caps == null) ? 0 : M_caps.Size();
      int otherCapCount = (m.M_caps == null) ? 0 : m.M_caps.Size();
      for (int i = 0; i < thisCapCount; i++)
      {
        Capability tmpCap1 = (Capability)M_caps.Get(i);
        for (int j = 0; j < otherCapCount; j++)
        {
          Capability tmpCap2 = (Capability)m.M_caps.Get(j);
          if (tmpCap1.GetName().Equals(tmpCap2.GetName()))
          {
            Version v1 = tmpCap1.GetVersion();
            Version v2 = tmpCap2.GetVersion();
            sel.Trace("comparing capability: " + Support.ToString(tmpCap1.GetName()));
            int tag = sel.Nest();
            overallCapabilityVersions += Compare((IComparable)v1, (IComparable)v2, "higher version", sel);
            sel.Reset(tag);
          }
        }
      }
      if (Compare(overallCapabilityVersions, "higher overall capabilities", sel) > 0)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Inclusion is driven by graph construction and constraints, never by direct selection.
    /// </summary>
    public override void Select(bool selected, Selection sel)
    {
      throw new InvalidOperationException("Modules must not be selected directly.");
    }

    /**
     * Change the possible bit and includedCount to an initial state.
     * This resets every module, adding it to the set of possible ones.
     */
    public virtual void Reset()
    {
      M_possible = true;
      this.M_includedCount = 0;
    }

    /// <summary>
    /// Unlike ApplyToGraph, this always resets and marks the module even if it is already in the
    /// graph, then pulls in its children (with edges) and its parents (without edges).
    /// </summary>
    public virtual void FeatureApplyToGraph(Graph g, ErrorList errs)
    {
      Reset();
      MarkIncluded(true);
      if (!g.HasNode(this))
      {
        g.AddNode(this);
      }
      for (IJIterator i = M_children.Iterator(); i.HasNext();)
      {
        ModuleDesc n = (ModuleDesc)i.Next();
        n.FeatureApplyToGraph(g, errs);
        if (!g.HasEdge(this, n))
        {
          g.AddEdge(this, n);
        }
      }
      for (IJIterator i = M_parents.Iterator(); i.HasNext();)
      {
        ModuleDesc n = (ModuleDesc)i.Next();
        n.ApplyToGraph(g, errs);
      }
    }

    public virtual void ApplyToGraph(Graph g, ErrorList errs)
    {
      // be resilient about being added to a graph multiple times
      if (g.HasNode(this))
      {
        return;
      }
      M_possible = true;
      this.M_includedCount = 0;
      MarkIncluded(true);
      g.AddNode(this);
      for (IJIterator i = M_children.Iterator(); i.HasNext();)
      {
        ModuleDesc n = (ModuleDesc)i.Next();
        n.ApplyToGraph(g, errs);
        if (!g.HasEdge(this, n))
        {
          g.AddEdge(this, n);
        }
      }
      // Parents are added as nodes but no edge is drawn from them here; their own walk over
      // M_children draws any edges they have.
      for (IJIterator i = M_parents.Iterator(); i.HasNext();)
      {
        ModuleDesc n = (ModuleDesc)i.Next();
        n.ApplyToGraph(g, errs);
      }
    }

    public virtual void ConflictRemoveFromGraph(Graph g)
    {
      // Marked impossible before the check, so a failed removal still leaves the module flagged as
      // not possible.
      M_possible = false;
      if (MarkIncluded(false))
      {
        throw new InvalidOperationException("Other modules still reference " + this
                                  + "; can't remove it");
      }
      g.RemoveNode(this);
    }

    public virtual int ApplyConstraints(Graph g, Selection sel)
    {
      int missingRequirements = 0;
      JHashSet problemReqs = new JHashSet();
      IJIterator i = M_constraints.Iterator();
      if (i.HasNext())
      {
        sel.Trace("{0}", this);
      }
      int tag = sel.Nest();
      // Stops at the first unsatisfied constraint, so the result is 0 or 1, not a count of all
      // failures.
      while (i.HasNext())
      {
        // problemReqs is cleared per constraint and never read afterwards.
        problemReqs.Clear();
        Constraint c = (Constraint)i.Next();
        Constraint.Status result = c.ApplyTo(this, g, problemReqs, sel);
        if (result != Constraint.SATISFIED)
        {
          missingRequirements++;
          break;
        }
      }
      sel.Reset(tag);
      return missingRequirements;
    }

    public override string ToString()
    {
      return "module " + Support.ToString(base.ToString());
    }

    public virtual string GetImplementingClass()
    {
      return M_klass;
    }

    public virtual string GetLocation()
    {
      return M_location;
    }

    public virtual void SetLocation(string l)
    {
      M_location = l;
    }

    public override void Dump(string indent, JPrintStream @out)
    {
      @out.Println(Support.ToString(indent) + Support.ToString(ToString()));
      indent += "  ";
      // Copies into a list before sorting so the hash sets themselves are left unchanged; sorting
      // needs ModuleDesc to be comparable.
      JArrayList tmp = new JArrayList(M_children);
      JCollections.Sort(tmp);
      for (IJIterator i = tmp.Iterator(); i.HasNext();)
      {
        ModuleDesc m = (ModuleDesc)i.Next();
        m.Dump(indent, @out);
      }
      tmp = new JArrayList(M_indirectChildren);
      JCollections.Sort(tmp);
      for (IJIterator i = tmp.Iterator(); i.HasNext();)
      {
        ModuleDesc m = (ModuleDesc)i.Next();
        m.Dump(indent, @out);
      }
    }

    /**
     * Load the module.
     * Instantiate the correct class for this module
     * and return it.
     *
     * @return the instance of the class for this module or null
     * if it couldn't be initialized properly.
     */
    public virtual ModmanModule Load(ErrorList errs)
    {
      // A module without a <class> element is a description only and yields no instance.
      if (M_klass == null)
      { // There's nothing to load
        return null;
      }
      Logger.Log(Level.FINEST, "About to load module {0} with class {1}.",
                 M_name, M_klass);
      ModmanModule m;
      try
      {
        m = (ModmanModule)ObjectUtil.Instantiate(M_klass);
      }
      catch (Exception ex)
      {
        errs.ReportError(ErrorList.ERROR, null /*node*/, ex,
                         "Got an error while creating an instance of the class {0} for module {1}.",
                         M_klass, M_name);
        // The error is reported before rethrowing, so an aborted thread still leaves an entry in
        // errs.
        if (ex is ThreadAbortException)
        {
          throw;
        }
        return null;
      }
      return m;
    }

    /**
     * Finish up the "XML parsing" and perform post-processing.
     * Remove from the indirect children those modules that are also direct children.
     */
    public virtual void FinishXML(ErrorList errs)
    {
      // Removes through the iterator so the set can be edited while walking it; a module that is
      // both a direct and an indirect child is dumped once.
      for (IJIterator i = M_indirectChildren.Iterator(); i.HasNext();)
      {
        if (M_children.Contains(i.Next()))
        {
          i.Remove();
        }
      }
    }

    protected internal override bool HandleElement(XmlElement el, ErrorList errs)
    {
      if (DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "description"))
      {
        M_description = DOM.GetTrimmedText(el);
        return true;
      }
      if (DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "class"))
      {
        M_klass = DOM.GetTrimmedText(el);
        return true;
      }
      if (DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "constraint"))
      {
        Constraint c = Constraint.CreateFromXML((NamedEntity)this, el, errs);
        if (c != null)
        {
          M_constraints.Add(c);
        }
        return true;
      }
      if (DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "module"))
      {
        Reference moduleRef = new Reference(this);
        moduleRef.ReadXML(el, errs);
        // Invalid references were already reported by ReadXML and are dropped here.
        if (moduleRef.IsValid())
        {
          GetLoader().Defer(moduleRef);
        }
        return true;
      }
      return base.HandleElement(el, errs);
    }

    protected internal override void HandleAttrs(XmlElement el, ErrorList errs)
    {
      base.HandleAttrs(el, errs);
      string priorityValue = DOM.GetTrimmed(DOM.GetAttr(el, null, "priority"));
      // A missing priority attribute defaults to 10. An unparsable one is reported and leaves
      // M_priority unchanged, which is 0 unless set earlier.
      if (priorityValue == null)
      {
        M_priority = 10;
        return;
      }
      try
      {
        M_priority = JInteger.ParseInt(priorityValue);
      }
      catch (FormatException)
      {
        errs.ReportError(ErrorList.ERROR, el, null,
                         "Invalid priority number \"{0}\": priority must have an integral value.",
                         priorityValue);
      }
    }
  }
}
