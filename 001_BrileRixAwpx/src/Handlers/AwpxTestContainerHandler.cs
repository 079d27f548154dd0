using System;

using HttpRequest = System.Web.HttpRequest;

using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framing;

namespace BrileRix.Awpx.Handlers {

  /// <summary>
  /// Provides facility to redirect to various requests based on whether this is the entry
  /// point or if one of the other sections are being referenced.
  /// </summary>
  public class AwpxTestContainerHandler : AwpxPageHandler {
    
    /// <summary>
    /// The name of the controlled child
    /// </summary>
    public const string CHILD_NAME = "child";

    public const string ACTION_CREATE = "create";

    public override void Init()
    {
      base.Init();

      // Empty defaults keep later calls safe: InitChild reads GetChildClass().Length, which would
      // fail on null.
      if (this.GetChildClass() == null) {
        this.SetChildClass("");
      }

      if (this.GetHead() == null) {
        this.SetHead("");
      }
    }
    
    /// <summary>
    /// Determines whether or not a tab should be created
    /// </summary>
    public override AwpxPageHandler InitChild(string name) {
      // The child is created only for the "child" name and a non-empty class name held in
      // navigation state; any reflection failure is wrapped in AwpxException.
      if (CHILD_NAME.Equals(name) && this.GetChildClass().Length > 0) {
        try {
          return this.AddChildOfType(CHILD_NAME, 
            BrileRix.Framework.Lang.ReflectionSupport.ClassForName(this.GetChildClass()));
        }
        catch(Exception e) {
          throw new AwpxException(e);
        }
      }
      return base.InitChild(name);
    }

    /// <summary>
    /// Sets the child class. This would generally be a child or a tab.
    /// </summary>
    public virtual void SetChildClass(string childClass) {
      this.SetNavigationStateAttribute("childClass", childClass);
    }

    /// <summary>
    /// Gets the child class.
    /// </summary>
    public virtual string GetChildClass() {
      return this.GetNavigationStateAttribute("childClass");
    }

    /// <summary>
    /// Sets the parameters to be passed with the tab/child.
    /// </summary>
    public virtual void SetHead(string head) {
      this.SetNavigationStateAttribute("head", head);
    }

    /// <summary>
    /// Gets the parameters to be passed to the child.
    /// </summary>
    public virtual string GetHead() {
      return this.GetNavigationStateAttribute("head");
    }

    public override AwpxForward Validate(AwpxErrors errors) {
      // Resolving the child forces it to be created through InitChild during validation; the
      // result is not used.
      this.GetChild(CHILD_NAME);

      return null;
    }
    
    public override AwpxForward DefaultHandler() {
      if (this.GetRequestContext().ConsumeAction(ACTION_CREATE)) {
        return null;
      }

      return null;
    }
  }
}
