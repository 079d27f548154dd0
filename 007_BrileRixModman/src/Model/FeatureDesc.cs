/*
 * Models a feature as a named, versioned entity that groups modules, nested features and
 * constraints, and takes part in selection and conflict resolution. Loading reads feature, module
 * and constraint child elements, queues the feature and module references with the loader and
 * fills the sets once the loader evaluates them. During selection, Select records the feature in
 * the selected-features holder, marks its nested features, asks the loader to recheck module
 * possibilities and reports a conflict for any selected feature that is no longer possible.
 * ApplyConstraints walks the nested features depth first and sets each feature's possible flag
 * from its failure count.
 */
using System;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Modman.Constraints;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using QN = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.Modman.Model {
using DOM = BrileRix.Xmlaccess.Xml.DOM;
/// <summary>
/// A feature can hold modules, other features and constraints, and can be checked against a module
/// graph.
/// </summary>
public class FeatureDesc : CapableEntity, Constrainable
{
  /// <summary>
  /// Features nested directly in this one; a set, so including the same feature twice has no
  /// effect.
  /// </summary>
  internal JHashSet M_included = new JHashSet();
  /// <summary>
  /// Modules named directly by this feature, filled when the deferred module references are
  /// evaluated.
  /// </summary>
  internal JHashSet M_modules = new JHashSet();
  /// <summary>
  /// Constraints in the order they were read from the XML; ApplyConstraints applies them in that
  /// order.
  /// </summary>
  internal JArrayList M_constraints = new JArrayList();
  /// <summary>
  /// Feature whose included set records which features are selected; the one-argument constructor
  /// makes it this feature itself.
  /// </summary>
  internal FeatureDesc M_selectedFeatures;

  public FeatureDesc(ModelLoader loader) {
    SetLoader(loader);
    M_selectedFeatures = this;
  }

  public FeatureDesc(ModelLoader loader, FeatureDesc selected) {
    SetLoader(loader);
    M_selectedFeatures = selected;
  }

  /// <summary>
  /// Recurses through every nested feature, so the whole subtree starts out possible again.
  /// </summary>
  public virtual void ResetPossible() {
    M_possible = true;
    
    IJIterator iter = M_included.Iterator();
    while(iter.HasNext()) {
      FeatureDesc includedFeature = (FeatureDesc) iter.Next();
      includedFeature.ResetPossible();
    }
  }

  public virtual bool Include(FeatureDesc f) {
    // Returns the set's own result for the add, true only when the feature was not already
    // included.
    return M_included.Add(f);
  }

  public virtual bool Remove(FeatureDesc f) {
    return M_included.Remove(f);
  }

  /// <summary>
  /// Searches only the directly included features, not nested ones, and needs both name and version
  /// to match; returns null when none does.
  /// </summary>
  public virtual FeatureDesc FindFeature(QN name, Version version) {
    IJIterator iter = M_included.Iterator();
    while(iter.HasNext()) {
      FeatureDesc f = (FeatureDesc) iter.Next();
      if (f.GetName().Equals(name) && f.GetVersion().Equals(version))
        return f;
    }

    return null;
  }

  public virtual IJSet GetIncluded() {
    return M_included;
  }

  //////////////////////////////////////////
  // conflict resolution / selection process
  //
  public override void Select(bool selected, Selection sel) {
    // Updates the holder before any check, so the conflict scan below already sees this feature as
    // selected or removed.
    MarkSelected(selected, sel);

    if (selected) {
      M_selectedFeatures.Include(this);
    }
    else {
      M_selectedFeatures.Remove(this);
    }

    IJIterator iter = M_included.Iterator();
    while(iter.HasNext()) {
      FeatureDesc f = (FeatureDesc) iter.Next();
      // Marks only the direct children; going deeper is left to MarkIncluded.
      f.MarkIncluded(selected);
    }
      
    // The scan below reads IsPossible only after this call, so it sees whatever this recheck sets.
    GetLoader().CheckModulePossibilities(sel);

    // The set is created only when a conflict is found, so a null set here means there was no
    // conflict.
    JHashSet conflicts = null;
    iter = M_selectedFeatures.GetIncluded().Iterator();
    while(iter.HasNext()) {
      FeatureDesc f = (FeatureDesc) iter.Next();
      if (f.IsSelected() && !f.IsPossible()) {
        if (conflicts == null) {
          conflicts = new JHashSet();
        }
        conflicts.Add(f);
      }
    }

    if (conflicts != null) {
      // This feature joins the conflict set because its selection caused the clash.
      conflicts.Add(this);
      Conflict c = new Conflict(Conflict.FEATURE_CONFLICT, "Feature conflict", conflicts);
      sel.AddConflict(c);
    }
  }    

  public override String ToString() {
    return "feature "+ base.ToString();
  }

  /// <summary>
  /// Prints this feature, then its modules and nested features sorted, each level indented two more
  /// spaces; sorting needs the elements to be comparable.
  /// </summary>
  public override void Dump(String indent, JPrintStream @out) {
    @out.Println(indent + ToString());
    String more = "  ";
    indent = indent + more;
      
    IJList sorted = new JArrayList(M_modules);
    JCollections.Sort(sorted);

    IJIterator iter = sorted.Iterator();
    while(iter.HasNext()) {
      ModuleDesc mod = (ModuleDesc) iter.Next();
      @out.Println(indent + "has " + mod);
    }

    sorted = new JArrayList(M_included);
    JCollections.Sort(sorted);
    iter = sorted.Iterator();
    while(iter.HasNext()) {
      FeatureDesc f = (FeatureDesc) iter.Next();
      f.Dump(indent, @out);
    }
  }

  /// <summary>
  /// Returns only this feature's own modules that are nodes of g, without those of nested features.
  /// </summary>
  public virtual IJSet GetDirectlyIncludedModules(Graph g) {
    JHashSet incl = new JHashSet();

    IJIterator iter = M_modules.Iterator();
    while(iter.HasNext()) {
      ModuleDesc mod = (ModuleDesc) iter.Next();
      if (g.HasNode(mod)) {
        incl.Add(mod);
      }
    }

    return incl;
  }

  public virtual void AddIncludedModules(IJSet @out) {
    IJIterator iter = M_modules.Iterator();
    while(iter.HasNext()) {
      ModuleDesc mod = (ModuleDesc) iter.Next();
      @out.Add(mod);
    }

    iter = M_included.Iterator();
    while(iter.HasNext()) {
      FeatureDesc f = (FeatureDesc) iter.Next();
      f.AddIncludedModules(@out);
    }
  }

  /// <summary>
  /// Returns the failed-constraint count for this feature and all nested ones; for example, two
  /// children with one failure each and none here give 2, so this feature becomes impossible.
  /// </summary>
  public virtual int ApplyConstraints(Graph g, Selection sel) {
    int count = 0;

    IJIterator iter = M_included.Iterator();
    while(iter.HasNext()) {
      FeatureDesc f = (FeatureDesc) iter.Next();
      count += f.ApplyConstraints(g, sel);
    }

    JHashSet active = new JHashSet();

    iter = M_constraints.Iterator();
    // The trace names the feature only when it has constraints to apply.
    if (iter.HasNext())
      sel.Trace("{0}", this);
    int cp = sel.Nest();
    while(iter.HasNext()) {
      // Each constraint starts with an empty active set, so no state carries over from the
      // previous one.
      active.Clear();
      Constraint c = (Constraint) iter.Next();
      Constraint.Status s = c.ApplyTo(null, g, active, sel);
      if (s != Constraint.SATISFIED)
        ++count;
    }
    // Returns the trace nesting to the level saved before the loop.
    sel.Reset(cp);

    M_possible = count == 0;

    return count;
  }

  //////////////////////////////////////////////////////
  // XML loading
  //
  internal class FeatureReference : DeferredEvaluation {
    private FeatureDesc owner;
    internal QN M_name;
    internal Version M_version;
    internal XmlElement M_context;

    internal FeatureReference(FeatureDesc owner) {
      this.owner = owner;
    }

    public virtual void ReadXML(XmlElement el, ErrorList errs) {
      // The element is kept so that a failed lookup can report where it came from.
      M_context = el;
      M_name = owner.GetLoader().ReadName("include", el, errs);
      M_version = Version.CreateFromXML(el, errs);
    }

    public virtual bool IsValid() {
      return (M_name != null) && (M_version != null);
    }

    public virtual void Evaluate(ErrorList errs) {
      // If the lookup succeeds, the found feature joins the owner's included set; if not, an error
      // is reported with both names and versions.
      FeatureDesc f = owner.GetLoader().FindFeature(M_name, M_version);
      if (f == null) {
        errs.ReportError(ErrorList.ERROR, M_context, null,
                         "Feature {0} version {1} does not exist and cannot be included in {2} version {3}.",
                         M_name, M_version, owner.GetName(), owner.GetVersion());
      } else {
        owner.M_included.Add(f);
      }
    }
  }

  /// <summary>
  /// Same as FeatureReference, but it resolves a module and adds it to the owner's module set.
  /// </summary>
  internal class ModuleReference : DeferredEvaluation {
    private FeatureDesc owner;
    internal QN M_name;
    internal Version M_version;
    internal XmlElement M_context;

    internal ModuleReference(FeatureDesc owner) {
      this.owner = owner;
    }

    public virtual void ReadXML(XmlElement el, ErrorList errs) {
      M_context = el;
      M_name = owner.GetLoader().ReadName("include", el, errs);
      M_version = Version.CreateFromXML(el, errs);
    }

    public virtual bool IsValid() {
      return (M_name != null) && (M_version != null);
    }

    public virtual void Evaluate(ErrorList errs) {
      ModuleDesc m = owner.GetLoader().FindModule(M_name, M_version);
      if (m == null) {
        errs.ReportError(ErrorList.ERROR, M_context, null,
                         "The {0} feature (version {1}) includes the {2} module (version {3}) but that module is not defined.  Please check that the name and version are correct and that the module description is in the search path.",
                         owner.GetName(), owner.GetVersion(), M_name, M_version);
      } else {
        owner.M_modules.Add(m);
      }
    }
  }

  /// <summary>
  /// Each of the three known elements returns true even when its reference is invalid, so the base
  /// class does not handle it again; an invalid reference is dropped without being deferred.
  /// </summary>
  protected internal override bool HandleElement(XmlElement el, ErrorList errs) {
    if (DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "feature")) {
      FeatureReference r = new FeatureReference(this);
      r.ReadXML(el, errs);
      if (r.IsValid()) {
        // Resolution waits until the loader evaluates its deferred items.
        GetLoader().Defer(r);
      }
      return true;
    }
        
    if (DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "module")) {
      ModuleReference r = new ModuleReference(this);
      r.ReadXML(el, errs);
      if (r.IsValid()) {
        GetLoader().Defer(r);
      }
      return true;
    }
       
    if (DOM.IsNodeNamed(el, "http://namespace.brilerix.com/amf", "constraint")) {
      // A null result, meaning the constraint could not be built, is not added.
      Constraint c = Constraint.CreateFromXML(this, el, errs);
      if (c != null) {
        M_constraints.Add(c);
      }
      return true;
    }
        
    return base.HandleElement(el,errs);
  }
}
}
