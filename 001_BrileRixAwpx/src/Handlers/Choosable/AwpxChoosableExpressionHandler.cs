using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Framework;
using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Handlers.Choosable {
 /// <summary>Represents and persists a chooser HTML element expression 
 /// (e.g., WebForm FormData vs. Session, or a regular expression).  This 
 /// element will translate to a horizontal slide to determine what 
 /// expression is used as the value for the chooser.  The value stored 
 /// in this AWPX element will be used in front-end expression 
 /// evaluation.</summary>
 public class AwpxChoosableExpressionHandler : AwpxPageHandler
 {
  /// <summary>The expression used to determine this chooser's value in the 
  /// front-end code.</summary>
  private AwpxChoosableExpression _expression = null;

  /// <summary>The name of the style for this element, which will dictate how 
  /// this chooser will be formatted.</summary>
  private string _styleClass = null;

  /// <summary>The flag that determines whether or not this chooser is 
  /// settable based on expressions (read only is false) or not 
  /// (read only is true).</summary>
  private bool _readOnly = false;

  /// <summary>The display id of the html element represented by this handler, 
  /// and used in the front-end for accessing and changing this 
  /// chooser's form value.</summary>
  private string _displayId = null;

  /// <summary>Sets default state.</summary>
  public AwpxChoosableExpressionHandler()
  {_AP_InitFields();
  } //end constructor

  /// <summary>Initializes this handler and derives a unique display 
  /// id.</summary>
  public override void Init()
  { base.Init();
   // Example: unique id 12 gives "expr12", and GetFieldId then gives "expr12Hidden". The id is
   // null until Init runs or SetDisplayId is called.
   _displayId = "expr" + Support.ToString(AwpxHtmlUtils.GetUniqueId(this));
  } //end method Init

  /// <summary>Sets the flag that determines whether or not this chooser is 
  /// settable based on expressions (read only is false) or not 
  /// (read only is true).</summary>
  /// <param name="readOnly">The flag to set.</param>
  public virtual void SetReadOnly( bool readOnly)
  {_readOnly = readOnly;} //end method SetReadOnly

  /// <summary>Returns the flag that determines whether or not this chooser 
  /// is settable based on expressions (read only is false) or not 
  /// (read only is true).</summary>
  /// <returns>The flag to whether or not this chooser is settable based 
  /// on expressions or not.</returns>
  public virtual bool IsReadOnly()
  {return _readOnly;} //end method IsReadOnly

  /// <summary>Sets the chooser HTML element style class name.</summary>
  /// <param name="styleClass">The name of the CSS class that defines inside 
  /// an awpx handler how this chooser element will be resent in the 
  /// UI.</param>
  public virtual void SetStyleClass( string styleClass)
  {_styleClass = styleClass;} //end method SetStyleClass

  /// <summary>Returns the style class.</summary>
  /// <returns>Returns the name of the CSS class that defines inside an awpx 
  /// handler how this chooser element will be resent in the UI.</returns>
  public virtual string GetStyleClass()
  {return _styleClass;} //end method GetStyleClass

  /// <summary>Sets the expression used for determining the front-end value of 
  /// this chooser.</summary>
  /// <param name="expression">The expression to use.</param>
  public virtual void SetExpression( AwpxChoosableExpression expression)
  {_expression = expression;} //end method SetExpression

  /// <summary>Returns the expression used for determining the front-end value 
  /// of this chooser.</summary>
  /// <returns>Returns the expression used.</returns>
  public virtual AwpxChoosableExpression GetExpression()
  {return _expression;} //end method GetExpression

  /// <summary>A convenience method that sets the given expression string prior 
  /// to any embedding.  The <code>GetExpressionString()</code> method 
  /// will then be able to retrieve the embeddable expression body.  This 
  /// body can get or set code for our front-end expression 
  /// logic.</summary>
  /// <param name="expression">The expression string to set.</param>
  public virtual void SetExpressionString( string expression)
  {_expression.SetExpressionString(expression);} //end method SetExpressionString

  /// <summary>Returns the expression body used for embedding this expression 
  /// logic.</summary>
  /// <returns>The embedded expression code.  This code can get or set 
  /// our front-end expression logic.</returns>
  public virtual string GetExpressionString()
  {return _expression.GetExpressionString();} //end method GetExpressionString

  /// <summary>Returns the id to use for this chooser's hidden form 
  /// element.</summary>
  /// <returns>The hidden form field id.</returns>
  public virtual string GetFieldId()
  {return Support.ToString(GetDisplayId()) + "Hidden";} //end method GetFieldId

  /// <summary>Returns the display id.  This value is derived on 
  /// Init.</summary>
  /// <returns>The display value.</returns>
  public virtual string GetDisplayId()
  {return _displayId;} //end method GetDisplayId

  /// <summary>Sets this handler's display id.</summary>
  public virtual void SetDisplayId( string displayId)
  {_displayId = displayId;} //end method SetDisplayId

  /// <summary>Returns a string javascript chunk that is dependent on the 
  /// dependent expressions returned by 
  /// <code>getDependentExpressions()</code>.  In addition to the 
  /// underlying expression dependencies, this method will embed any new 
  /// chooser-specific class defintions (e.g., <code>DateChooser</code> -- 
  /// but not the generic <code>Chooser</code> that each specific 
  /// declaration inherits from, as this class definition is always 
  /// statically-included in the base awpx js file).</summary>
  public virtual string GetExpressionDefinition()
  {return _expression.GetExpressionDefinition(null);
  } //end method GetExpressionDefinition

  /// <summary>Returns a string javascript chunk that initiates the expression 
  /// dependent on the variable name for this chooser's expression, 
  /// returned by <code>GetDisplayId()</code>.</summary>
  public virtual string GetExpressionInstance()
  {return _expression.GetExpressionInstance(GetDisplayId());
  } //end method GetExpressionInstance

  // BrileRix Class Instrumentor - Init Fields (Do not modify!) 
  private void _AP_InitFields() {
   // The expression starts null, and SetExpressionString, GetExpressionString,
   // GetExpressionDefinition and GetExpressionInstance all dereference it, so SetExpression must
   // be called before any of them. GetExpressionDefinition passes null, so every call starts with
   // an empty set of known classes. Two handlers whose expressions share a class that is not
   // predefined each emit its definition.
   _expression = null;
   // The default comes from the base handler. No method here passes the handler's style class or
   // read-only flag to the expression; what the script emits comes from the expression's own
   // SetStyleClass and SetReadOnly.
   _styleClass = GetDefaultStyleClass();
   // This flag is a plain bool, unlike the expression's flag, which can also be null.
   _readOnly = false;
   _displayId = null;
  }
 } //end class AwpxChoosableExpressionHandler
} //end namespace BrileRix.Awpx.Handlers.Choosable
