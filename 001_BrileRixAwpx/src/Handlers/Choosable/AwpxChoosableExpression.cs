using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using StringBuilder = BrileRix.System_Mappings.StringBuilder;

namespace BrileRix.Awpx.Handlers.Choosable {
 /// <summary>Defines a javascript instance and associated class that can 
 /// be used by choosers in AWP as the backing value for the chooser.  
 /// Like javascript, this expression should be viewed as both a 
 /// class definition and an instance declaration all rolled into one.  
 /// Also, this class will roll up all dependent expressions and the 
 /// base class into one javascript chunk that can be included in an 
 /// <code>AwpxChoosableExpressionHandler</code>.</summary>
 [Serializable]
 public abstract class AwpxChoosableExpression
 {
  /// <summary>The name of the base javascript class that choosers 
  /// extend.</summary>
  public const string BASE_JS_CLASS = "Chooser";

  /// <summary>The flag that determines whether or not the chooser is settable 
  /// or not based on expressions.</summary>
  private JBoolean _readOnly = null;

  /// <summary>The javascript class for the base class of this expression 
  /// instance.  This class will be used to extend this specificy 
  /// javascript class.</summary>
  private string _baseJsClass = null;

  /// <summary>The javascript class for this chooser expression instance.</summary>
  private string _jsClass = null;

  /// <summary>The name of the style class that represents how this chooser 
  /// will be styled in the UI if inside an awpx handler.</summary>
  private string _styleClass = null;

  /// <summary>This is a flag set by the constructor indicating that this 
  /// chooser definition already exists somewhere: either in the common 
  /// js or in some known library, that may be included alongside any 
  /// chooser that has this expression as its backing value.</summary>
  private bool _predefined = false;

  /// <summary>The list of javascript listeners.</summary>
  private IJList _changeListeners = new JLinkedList();

  /// <summary>The custom body of this expression that is injected in between 
  /// the opening and closing brackets of this expression definition.</summary>
  private string _customBody = null;

  /// <summary>Sets the expression from the given string and returns the 
  /// remainder of the string.</summary>
  /// <param name="expression">The expression string value.</param>
  /// <returns>The remainder of the given string.</returns>
  public abstract string SetExpressionString( string expression);

  /// <summary>Returns the javascript expression string for this 
  /// expression.</summary>
  /// <returns>The expression string.</returns>
  public abstract string GetExpressionString();

  /// <summary>Returns the pretty-printed expression value.</summary>
  /// <param name="indent">The indentation to prefix.</param>
  /// <returns>The pretty-printed expression value.</returns>
  public abstract string ToString( string indent);

  /// <summary>Constructor that sets the javascript class with which this 
  /// expression will be created.  Also caches whether or not this 
  /// class has already been created somewhere else (and thus does not 
  /// need to be output as a definition by itself).</summary>
  /// <param name="baseJsClass">The javascript base class that this one 
  /// extends.</param><param name="jsClass">The javascript class for this 
  /// expression instance.</param>
  protected internal AwpxChoosableExpression(  string baseJsClass, string jsClass)
  {_AP_InitFields();
   // _AP_InitFields resets every field, so the two class names must be stored after it. Assigning
   // them first would leave both null.
   _baseJsClass = baseJsClass;
   _jsClass = jsClass;
  }

  /// <summary>Sets the flag that determines whether or not this chooser is 
  /// settable based on some expression (read only is false) or not 
  /// (read only is true).</summary>
  /// <param name="readOnly">The flag to set.  A value of <code>null</code> 
  /// is the same as <code>false</code>.</param>
  public virtual void SetReadOnly( JBoolean readOnly)
  {_readOnly = readOnly;} //end method SetReadOnly

  /// <summary>Returns the flag that determines whether or not this chooser 
  /// is settable based on some expression (read only is false) or not 
  /// (read only is true).</summary>
  /// <returns>The flag to whether or not this chooser is settable based 
  /// on some expression or not.</returns>
  public virtual JBoolean IsReadOnly()
  {return _readOnly;} //end method IsReadOnly

  /// <summary>Adds a javascript change listener to this chooser with the given 
  /// body.</summary>
  /// <param name="jsListenerBody">The body of the javascript change listener 
  /// to add to this chooser, for example: 
  /// <code>"if (true) { alert('test'); return true; }"</code></param>
  public virtual void AddChangeListener( string jsListenerBody)
  {_changeListeners.Add(jsListenerBody);} //end method AddChangeListener

  /// <summary>Returns the collection of all change listeners for this chooser.</summary>
  /// <returns>The collection of all change listeners.</returns>
  public virtual IJList GetChangeListeners()
  {return _changeListeners;} //end method GetChangeListeners

  /// <summary>Sets the custom expression definition body.</summary>
  public virtual void SetCustomExpressionDefinitionBody( string customBody)
  {_customBody = customBody;} //end method SetCustomExpressionDefinitionBody

  /// <summary>Returns the custom body set by calling 
  /// <code>.setCustomExpressionDefinition()</code>, or null if none has 
  /// been set yet.</summary>
  public virtual string GetCustomExpressionDefinitionBody()
  {return _customBody;} //end method GetCustomExpressionDefinitionBody

  /// <summary>Sets the chooser HTML element style class name.</summary>
  /// <param name="styleClass">The name of the CSS class that defines inside 
  /// an awpx handler how this expression will be resent in the 
  /// UI.</param>
  public virtual void SetStyleClass( string styleClass)
  {_styleClass = styleClass;} //end method SetStyleClass

  /// <summary>Returns the style class.</summary>
  /// <returns>Returns the name of the CSS class that defines inside an awpx 
  /// handler how this expression will be resent in the UI.</returns>
  public virtual string GetStyleClass()
  {return _styleClass;} //end method GetStyleClass

  /// <summary>Sets whether or not this expression has already been declared as 
  /// a variable (that is, taken care of by the base library js or some 
  /// other statically-included library js).</summary>
  /// <param name="predefined">Whether or not this expression has already 
  /// been handled by the presences of an associated JavaScript include 
  /// file.</param>
  public virtual void SetPredefined( bool predefined)
  {_predefined = predefined;} //end method SetPredefined

  /// <summary>Returns whether or not this expression has already been declared 
  /// as a variable (that is, taken care of by the base library js or 
  /// some other statically-included library js).</summary>
  /// <returns>Whether or not this expression has already been handled 
  /// by the presences of an associated JavaScript include 
  /// file.</returns>
  public virtual bool IsPredefined()
  {return _predefined;} //end method IsPredefined

  /// <summary>Returns the javascript class for this chooser expression instance.</summary>
  /// <returns>The javascript class for this chooser expression 
  /// instance.</returns>
  public virtual string GetJSClass()
  {return _jsClass;} //end method GetJSClass

  /// <summary>Returns the javascript class for this chooser expression's base 
  /// class.</summary>
  /// <returns>The javascript class for this chooser expression's base 
  /// class.</returns>
  public virtual string GetBaseJSClass()
  {return _baseJsClass;} //end method GetBaseJSClass

  /// <summary>Returns a string javascript chunk that is dependent on the 
  /// dependent expressions returned by 
  /// <code>getDependentExpressions()</code>, as well as the expression 
  /// definition returned by <code>getExpressionDefinitionBody()</code>.  
  /// If the class of this expression and all its dependents are already 
  /// "predefined", and thus declared elsewhere in the awpx base js, 
  /// then nothing is returned.</summary>
  public virtual string GetExpressionDefinition( IJCollection knownJSClasses)
  { IJCollection preclasses = (knownJSClasses != null) ? knownJSClasses
        : new JHashSet();
   // newClass is true only for the first expression of a given JS class seen in this call tree.
   // Later expressions of the same class emit no definition even when they are not predefined.
   bool newClass = false;
   if (!preclasses.Contains(GetJSClass()))
   { newClass = true;
    // The class is recorded before its dependents are visited, and even when it is predefined, so
    // no dependent of the same class writes a second copy. The caller's knownJSClasses is changed
    // in place, which lets one set deduplicate across several expressions.
    preclasses.Add(GetJSClass());
   }

   // Dependents are written first so their functions and prototypes exist before this class is
   // defined. They are visited even when this expression is predefined, so a predefined class can
   // still bring in its dependents' definitions.
   System.Text.StringBuilder chunk = new System.Text.StringBuilder();
   IJIterator itr = GetDependentExpressions().Iterator();
   while (itr.HasNext())
   { AwpxChoosableExpression d = (AwpxChoosableExpression)
          itr.Next();
    // Passing the same set down is what keeps each class to one definition across the whole tree.
    string def = d.GetExpressionDefinition(preclasses);
    if ((def != null) && (def.Length > 0))
     StringBuilder.append( StringBuilder.append(chunk, def), '\n');
   }

    /*if this expression hasn't been handled yet or declared, also output 
         appropriate definition*/
   if (!IsPredefined() && newClass)
   { StringBuilder.append( StringBuilder.append(
      StringBuilder.append(chunk, "function "), GetJSClass()), "() {\n");

    /*embed style class if set*/
    if (GetStyleClass() != null)
     StringBuilder.append(StringBuilder.append(
       StringBuilder.append(chunk, "this.className = '"), 
       GetStyleClass()), "';\n");

    // The body is appended even when empty, which leaves a blank line. The base
    // GetExpressionDefinitionBody never returns null.
    StringBuilder.append( StringBuilder.append(chunk, 
       GetExpressionDefinitionBody()), '\n');

    // A null flag writes no readOnly assignment at all. Only a non-null flag, true or false, is
    // written.
    if (IsReadOnly() != null)
     StringBuilder.append( StringBufferSupport.Append( StringBuilder.append(chunk, 
       "this.readOnly = "), IsReadOnly()), ";\n");

    // The function must close before the prototype line, which refers to it by name.
    StringBuilder.append(chunk, "}\n");

    // This line has no trailing newline; a caller that includes it as a dependent adds one.
    // Example: class X, base Chooser, style s, body b and no flag give "function X()
    // {\nthis.className = 's';\nb\n}\nX.prototype = new Chooser();".
    StringBuilder.append( StringBuilder.append( StringBuilder.append( 
       StringBuilder.append(chunk, GetJSClass()),
      ".prototype = new "), GetBaseJSClass()), "();");
   } //end it's predefined or is declared, but only used once
   // Returns an empty string, not null, when the class is already known or predefined and no
   // dependent wrote anything.
   return chunk.ToString();
  } //end method GetExpressionDefinition 

  /// <summary>Returns the string body of this expression, which can be included 
  /// verbatim: For example, one implementation would be: 
  /// <blockquote><code><pre>public string 
  /// GetExpressionDefinitionBody() { return "if (true) { return false; 
  /// }"; } </pre></code></blockquote>, which would create the javascript defintion 
  /// for a datechooser instance as follows: <blockquote><code><pre>function 
  /// someDateChooser() { if (true) { return false; } } 
  /// someDateChooser.prototype = new Chooser(); </pre></code></blockquote> 
  /// <p>This string may be overridden by subclasses to add any customization 
  /// necessary to the expression -- it is simply the body of the function call.</p></summary>
  /// <returns>The expression definition body.</returns>
  public virtual string GetExpressionDefinitionBody()
  {string custom = GetCustomExpressionDefinitionBody();
   return (custom != null) ? custom : ""; //need the "" outside of 
                //GetCustomExpressionDefinitionBody for subclass-specific 
                //changes in override of GetExpressionDefinitionBody
  } //end method GetExpressionDefinitionBody

  /// <summary>Returns a collection of dependent expressions, all of which must 
  /// <code>GetExpressionDefinition()</code> before this expression 
  /// can use its definition.  By default this method returns an empty collection.</summary>
  /// <returns>The collection of expression dependents.</returns>
  public virtual IJCollection GetDependentExpressions()
  {return new JArrayList(0);} //end method GetDependentExpressions

  /// <summary>Returns a list of arguments that this expression's constructor 
  /// should take.  By default this version returns an empty 
  /// collection.</summary>
  /// <param name="displayId">The variable name for this expression in js.</param>
  /// <returns>The arguments to the constructor (already javascript-enabled 
  /// strings).</returns>
  public virtual IJList GetConstructorArgs( string displayId)
  {return new JArrayList(0);} //end method GetConstructorArgs

  /// <summary>Returns a string javascript chunk that initiates the given 
  /// instance with the arguments returned by 
  /// <code>GetConstructorArgs()</code>.</summary>
  /// <param name="displayId">The name of the variable to give this 
  /// instance.</param>
  public virtual string GetExpressionInstance( string displayId)
  {System.Text.StringBuilder chunk = new System.Text.StringBuilder();
   // Example: displayId expr7, class DateChooser and arguments a and b give "var expr7 = new
   // DateChooser(a,b);".
   StringBuilder.append( StringBuilder.append( StringBuilder.append(
         StringBuilder.append( StringBuilder.append(chunk,	"var "),	displayId),
       " = new "), GetJSClass()), '(');

   // Arguments are pasted verbatim, so each must already be a JavaScript literal or expression.
   // Commas go only between arguments, and an empty list gives "()".
   IJCollection args = (IJCollection) GetConstructorArgs(displayId);
   IJIterator itr = args.Iterator();
   while (itr.HasNext())
   { StringBufferSupport.Append( chunk, itr.Next());
    if (itr.HasNext()) StringBuilder.append(chunk, ',');
   }
   StringBuilder.append(chunk, ");");

   /*add js change listeners*/
   IJCollection listeners = (IJCollection) GetChangeListeners();
   // Listeners are written in the order added, each on its own line after the declaration, for
   // example "expr7.addChangeListener(function() { body });". Each body is inserted raw inside the
   // function.
   IJIterator liter = listeners.Iterator();
   while (liter.HasNext())
   { StringBuilder.append( chunk, '\n');
    StringBuilder.append( StringBufferSupport.Append( StringBuilder.append( StringBuilder.append(
       chunk, displayId), ".addChangeListener(function() { "), 
       liter.Next()), " });");
   } //end loop through all js change listeners
   // The result has no trailing newline.
   return chunk.ToString();
  }//end method GetExpressionInstance

  /// <summary>Returns a pretty-printed expression value.</summary>
  /// <returns>The string representation of this chooser expression's value.</returns>
  public override string ToString()
  {return ToString("");} //end method ToString

  /// <summary>Creates and returns an <code>InvalidOperationException</code> 
  /// that represents a user error (and improper incoming expression 
  /// value).</summary>
  /// <param name="expression">The incoming expression.</param>
  /// <param name="value">The expected incoming expression.</param>
  /// <returns>The created <code>InvalidOperationException</code>.</returns>
  protected internal virtual System.InvalidOperationException InvalidValueException(	string expression, string value)
  {return new System.InvalidOperationException(
      Support.ToString(GetJSClass()) + ": Can't set from '" + 
         Support.ToString(expression) + "'.  Expected '" + 
         Support.ToString(value) + "'");
  } //end method InvalidValueException

  /// <summary>Creates and returns an <code>InvalidOperationException</code> 
  /// that represents a user error (and improper incoming expression 
  /// value).</summary>
  /// <param name="expression">The incoming expression.</param>
  /// <returns>The created <code>InvalidOperationException</code>.</returns>
  protected internal virtual System.InvalidOperationException InvalidValueException(	string expression)
  {return new System.InvalidOperationException(
      Support.ToString(GetJSClass()) + ": Can't set from '" + 
         Support.ToString(expression) + "'");
  } //end method InvalidValueException

  // BrileRix Class Instrumentor - Init Fields (Do not modify!) 
  private void _AP_InitFields() {
   // This runs first in the constructor and repeats the field initializers, so a new field's
   // default has to be set here as well as in its declaration.
   _readOnly = null;
   _baseJsClass = null;
   _jsClass = null;
   _styleClass = null;
   _predefined = false;
   // Each instance gets its own listener list, so listeners added to one chooser never appear on
   // another.
   _changeListeners = new JLinkedList();
   _customBody = null;
  }
 } //end class AwpxChoosableExpression
} //end namespace BrileRix.Awpx.Handlers.Choosable
