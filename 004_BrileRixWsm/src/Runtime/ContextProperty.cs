/*
 * Holds the runtime value of one context property described by a ContextPropertyDef, and links it
 * into a graph of other properties owned by the same Application. ComputeDependencies and
 * ComputeDependents look up each related definition by qualified name in the Application. They
 * create missing properties through PropertyFactory, register them and link both sides, then
 * recurse into each newly created property. SetValue stores a value and settles its numeric or
 * date type, parsing strings when the type asks for it. DependencyHasChanged relinks dependencies
 * and evaluates once every dependency has a value, or always when the definition says so, then
 * pushes the change to each dependent in turn.
 */
namespace BrileRix.Wsm.Runtime {

using System;
using BrileRix.Xmlaccess;
using System.Xml;
using BrileRix.Framework;
using BrileRix.System_Mappings;
using Object = System.Object;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Wsm.Model;

public class ContextProperty
{

    
     /// <summary>
     /// Shared by every instance; the methods below test IsLoggable(FINER) first, so log strings
     /// are only built when that level is on.
     /// </summary>
     private static Logger Lgr = Logger.GetLogger("com.brilerix.wsm.runtime.ContextProperty");

     // Value types as ComputedContextProperty reads them; an XML value is passed on as an object.
     public const int TYPE_INTEGER = SdType.Integer;
     public const int TYPE_LONG = SdType.Long;
     public const int TYPE_DATETIME = SdType.DateTime;
     public const int TYPE_DOUBLE = SdType.Double;
     public const int TYPE_BOOLEAN = SdType.Boolean;
     public const int TYPE_STRING = SdType.StringType;
     public const int TYPE_OBJECT = SdType.Xml;

     public ContextProperty(Application _app, ContextPropertyDef _cpDef)
     {
        _AP_Init();       
        App  = _app;
        CpDef = _cpDef;             
        // The -1 set by _AP_Init is replaced here by the definition's type; when that is
        // SdType.AnyType, SetValue fixes the type from the first non-null value.
        MType = _cpDef.GetPropertyType();
     }

     public virtual ContextPropertyDef GetContextPropertyDef()
     {
         return CpDef;
     }

     public virtual bool IsEvaluatable()
     {
        return MEvaluatable;
     }

     public virtual string GetName()
     {
         // return Enclosed Complex Type + XPath
         return CpDef.GetFullName();
     }

     /// <summary>
     /// A string is parsed as a double. For example, "12.0" parses to 12.0, casts to 12 and
     /// compares equal, so it gives Long; "12.7" gives Double; "abc" throws FormatException and
     /// gives StringType. Any other object, including null, keeps the Long default.
     /// </summary>
     public virtual int DetermineType(object _value)
     {
        int retType =  SdType.Long;
        
        /////// Document Instance ?
        if((_value is DocumentInstance))        
            retType = SdType.Xml;
        else if((_value is XmlNode))        
            retType = SdType.Xml;            
        else if ((_value is JBoolean))
          retType = SdType.Boolean;                
        else if ((_value is JInteger))
           retType = SdType.Integer;
        else if ((_value is JLong))
           retType = SdType.Long;
        else    if ((_value is JDouble))
           retType = SdType.Double;
        else if((_value is string))
        {             
            try{
                double jdblValue = JDouble.ParseDouble((string)_value);
                long iValue = (long)jdblValue;
                                
                // is the string double a long ??
                if(jdblValue==iValue) 
                   retType = SdType.Long;
                else
                   retType = SdType.Double; 
                
            }
            catch(System.FormatException e)
            {    
              retType = SdType.StringType;
            }
        }               
        return retType;
     }

     public virtual int getType()
     {     
     return MType;
     }

     /// <summary>
     /// SetValue's string conversion reads MType, so a type set here before SetValue decides how
     /// later strings are parsed.
     /// </summary>
     protected internal virtual void SetType(int type)
     {
         MType = type;
     }

     public virtual string GetQualifiedName()
    {
        return CpDef.GetQualifiedName();
    }

     /// <summary>
     /// Clears the list and the found flag, so the next ComputeDependencies walks the definition
     /// again and relinks each dependency it finds.
     /// </summary>
     public virtual void ForceDependencySearch()
    {
        Dependencies.Clear();
        
        AllDependenciesFound = false;
    }

     /// <summary>
     /// Only resets the dependency search of each direct dependent; their values and evaluation are
     /// left as they are until ComputeDependencies or DependencyHasChanged runs on them.
     /// </summary>
     public virtual void InvalidateDependents()
    {        
        if(Dependents==null) return; // no dependents

        for(IJIterator it = Dependents.Iterator();it.HasNext();)
        {
            ContextProperty cp = (ContextProperty)it.Next();            
            cp.ForceDependencySearch();
        }
    }

     /// <summary>
     /// Returns false while the list was never created; ComputeDependents uses it so an existing
     /// dependent met again is not added twice.
     /// </summary>
     public virtual bool HasDependent(ContextProperty cp)
    {
      if(Dependents!=null)
      {
        if(Dependents.Contains(cp))
        {
            return true;
        }
      }
      return false;
    }

     /// <summary>
     /// Returns false while the list was never created; ComputeDependencies uses it so an existing
     /// dependency met again is not added twice.
     /// </summary>
     public virtual bool HasDependency(ContextProperty cp)
    {
      if(Dependencies!=null)
      {
        if(Dependencies.Contains(cp))
        {
            return true;
        }
      }
      return false;
    }

     /// <summary>
     /// Creates the list on first use and adds without a duplicate check; for properties that
     /// already exist, the Compute methods test HasDependency or HasDependent before calling.
     /// </summary>
     public virtual void AddDependency(ContextProperty cp)
    {
      if(Dependencies==null) Dependencies = new JArrayList();
      Dependencies.Add(cp);
    }

     public virtual void AddDependent(ContextProperty cp)
    {
            if(Dependents==null) Dependents = new JArrayList();
            Dependents.Add(cp);
    }

     public virtual void SetEvaluatable(bool evaluatable)
    {
        MEvaluatable = evaluatable;
    }

     public virtual object GetValue()
    {    
        // BHasValue decides, not Value itself; it is false before any SetValue and after
        // SetValue(null).
        if(BHasValue)
        {
            return Value;
        }
        return null;
    }

     public virtual bool HasValue()
    {
        return BHasValue;
    }

     /// <summary>
     /// Non-string values are stored as given; only a string is converted, and only while the type
     /// is not StringType.
     /// </summary>
     public virtual void SetValue(object _value)
         {                            
             Value = _value;
                         
             if(Value==null)
             {
                 BHasValue = false;
             }
             else
             {
                 BHasValue = true;                      

                 if(MType==SdType.AnyType) // property type undetermined ?
                 {
                    // The type is fixed by the first non-null value; only a later fraction widens
                    // a Long to a Double below.
                    MType = DetermineType(_value);
                 }
                
                 // for string values is necessary to determine correct type
                 if(_value is string && MType!=SdType.StringType) 
                 {
                     try{
                    
                       // Double parses directly, and Long may widen to Double. DateTime is stored
                       // as a JLong from TimestampMgr. Any other type, such as Integer, Boolean or
                       // Xml, turns the property into a string property and keeps the raw string.
                       switch(MType)
                        {                      
                        case SdType.Double:
                            Value = new JDouble((string)_value);  
                            break;
                        
                        case SdType.Long:                            
                            double jdblValue = JDouble.ParseDouble((string)_value);
                            long iValue = (long)jdblValue;
                            // A fraction, e.g. "12.7", turns the property into a Double.
                            if(jdblValue==iValue)
                                Value = new JLong(iValue);
                            else
                            {
                                MType = SdType.Double;
                                Value = new JDouble(jdblValue);
                            }
                            break;                        
                        case SdType.DateTime:
                          Value =  new JLong(TimestampMgr.ConvertToSystemTime((string)_value));                              
                        break;
                        default: MType = SdType.StringType;   
                            Lgr.Warning("Underlying string type undetermined, using string");                         
                        break;
                      }
                    }
                    catch (System.FormatException e)
                    {
                        // A parse failure leaves Value as the raw string assigned at the top and
                        // switches the type to StringType, so later strings are stored
                        // unconverted.
                        Lgr.Warning("unable to convert string (" + Support.ToString(_value) +  ") to number type, reverting to string");                   
                        MType = SdType.StringType;                                                   
                    }
                 }                        
             }                             
            
         }

     /// <summary>
     /// When the definition lists no dependents, the flag stays false and each call reads the
     /// definition again. Otherwise the flag is set before the loop so later calls do no repeat
     /// work.
     /// </summary>
     public virtual void ComputeDependents()
         {
             bool dbg = Lgr.IsLoggable(Level.FINER);
         
         if(!AllDependentsFound)
         {
             JArrayList cpDefDependents = CpDef.GetDependents();

             if(cpDefDependents!=null)  /////// there are dependents ?
             {
                     if(dbg)  { Lgr.Finer("Compute Dependents of " + Support.ToString(GetQualifiedName())); }

                     AllDependentsFound = true; ////// stop any subsequent call                     

                     for(int i=0,n=cpDefDependents.Size();i<n;++i)
                     {                                            
                          ContextPropertyDef propCpDef = (ContextPropertyDef)cpDefDependents.Get(i);                         
						  ContextProperty propCp = App.GetContextProperty(propCpDef.GetQualifiedName()); 
						  
						  
                             if(propCp==null)
                         {
                             // A dependent not yet registered in the Application is created and
                             // registered first, so later lookups by qualified name find it. It is
                             // then linked both ways and asked for its own dependents, which walks
                             // the definition graph depth first.
                             propCp = PropertyFactory.CreateProperty(App,propCpDef);
                             if(propCp!=null)
                             {
                                 App.AddContextProperty(propCp);

                                 // link propCp to this
                                 propCp.AddDependency(this);
                                 AddDependent(propCp);
                                 if(dbg) Lgr.Finer("  Property " + Support.ToString(propCp.GetQualifiedName()) + " has been added");

                                 propCp.ComputeDependents();
                             }
                             else
                             {
                                 // The factory gave no property for this definition; clearing the
                                 // flag makes the next call go over the whole list again, while
                                 // the rest of this loop still runs.
                                 AllDependentsFound = false; ////// allow next call = invoke directly super!                            
                             }
                         }
                         else
                         {
                             if(dbg) Lgr.Finer("  Property " + Support.ToString(propCp.GetQualifiedName()) + " already exists");
                             
                             // add the dependent if it has not yet been added
                             if(HasDependent(propCp)==false)
                             {
                                 propCp.AddDependency(this);
                                 AddDependent(propCp);                            
                                 if(dbg) Lgr.Finer("  Property " + Support.ToString(propCp.GetQualifiedName()) + " is now a dependent");                            
                             }                        
                         }                             
                     }
                 }
             else
                 if(dbg) Lgr.Finer("  No Dependents defined for " + Support.ToString(GetQualifiedName()));
         }
    }

     /// <summary>
     /// Mirrors ComputeDependents in the other direction and also decides evaluatability. A
     /// dependency that cannot be created, or that is itself not evaluatable, makes this property
     /// not evaluatable. When the search already ran or no dependencies are defined, the result
     /// stays true.
     /// </summary>
     public virtual void ComputeDependencies()
    {
        bool dbg = Lgr.IsLoggable(Level.FINER);

    // assume the dependency is evaluatable
    bool bAllEvaluatable = true;

    if(!AllDependenciesFound)
    {        
      JArrayList cpDefDependencies = CpDef.GetDependencies();
      
      if(cpDefDependencies!=null)
      {
          if(dbg) Lgr.Finer("Compute Dependencies for " + Support.ToString(GetQualifiedName()));
          
          // Set before the loop so a later call skips the search; a factory failure below clears
          // it again.
          AllDependenciesFound = true;
          for(int i=0,n=cpDefDependencies.Size();i<n;++i)
          {              
              ContextPropertyDef propCpDef = (ContextPropertyDef)cpDefDependencies.Get(i);              
              Object propCp = App.GetContextProperty(propCpDef.GetQualifiedName());              

              if(propCp==null)
              {                                   
                  propCp = PropertyFactory.CreateProperty(App,propCpDef);
                  if(propCp!=null)
                  {
                      App.AddContextProperty( (ContextProperty)propCp);

                      // link propCp to this
                      ((ContextProperty)propCp).AddDependent(this);
                      AddDependency((ContextProperty)propCp);            
                      if(dbg) Lgr.Finer("  Property " + Support.ToString(((ContextProperty)propCp).GetQualifiedName()) + " has been added");                            

                      ((ContextProperty)propCp).ComputeDependencies();                       
                  }
                  else
                  {
                      AllDependenciesFound = false; ///// allow for subsequent call !
                  }
              }
              else
              {
                  if(dbg) Lgr.Finer("  Property " + Support.ToString(propCpDef.GetQualifiedName()) + " already exists");

                   if(HasDependency((ContextProperty)propCp)==false)
                  {
                      ((ContextProperty)propCp).AddDependent(this);
                      AddDependency((ContextProperty)propCp);            
                      if(dbg) Lgr.Finer("  Property " + Support.ToString(((ContextProperty)propCp).GetQualifiedName()) + " is now a dependency");                      
                  }
              }
              
                 // check the dependency is XPath only or has Value is not evaluatable   
              bAllEvaluatable &= propCp!=null && ((ContextProperty)propCp).IsEvaluatable();                   
          } 
      }
      else      
          if(dbg) Lgr.Finer("No Dependencies defined for " + Support.ToString(GetQualifiedName()));
          
    }
    // Assigned on every call: once every dependency is found, a property that an earlier
    // evaluation marked not evaluatable becomes evaluatable again.
    MEvaluatable = bAllEvaluatable;
}

     /// <summary>
     /// Called when something this property depends on has changed, and recursively on each
     /// dependent once this one has been evaluated.
     /// </summary>
     public virtual void DependencyHasChanged()
    {
        bool dbg = Lgr.IsLoggable(Level.FINER);

        if(dbg) { Lgr.Finer("Dependency has changed for Property " + Support.ToString(GetQualifiedName())); }

        ///// redo dependency search
        ComputeDependencies();

        // Overwrites the flag that ComputeDependencies just set. Here only whether each linked
        // dependency holds a value counts, and a definition with AlwaysEvaluate skips even that
        // check.
        MEvaluatable = true; // begin optimist, just invalidate one dependency to the contrary

        if(!CpDef.AlwaysEvaluate())
        {        
            if(Dependencies!=null)
            {
              if(dbg) { Lgr.Finer("Check Existing Dependencies for " + Support.ToString(GetQualifiedName()));}

                // The first dependency without a value stops the loop; for example, with
                // dependency A holding a value and B holding none, this property is not evaluated
                // yet.
                for(int i=0,n=Dependencies.Size();i<n;++i)
                {              
                    ContextProperty prop = (ContextProperty)Dependencies.Get(i);        
                    if(!prop.HasValue())
                    {
                        MEvaluatable = false;                        
                        break;
                    }
                }              
            }
        }
        
    if(MEvaluatable)
    {
        if(dbg){ Lgr.Finer("Evaluating " + Support.ToString(GetQualifiedName())  + "...");}
            
        Evaluate();                
        
        // Runs after Evaluate, so dependents created from the definition are linked before they
        // are notified.
        ComputeDependents();

        // propagate changes if necessary
        if(Dependents!=null && !Notifying)
        {
            if(dbg) { Lgr.Finer("  Notify Dependents"); }

            // Cleared in finally, so an exception from a dependent does not leave this property
            // unable to notify again.
            Notifying = true;
            try {
            for(int i=0,n=Dependents.Size();i<n;++i)
            {
                ContextProperty prop = (ContextProperty)Dependents.Get(i);
                
                if(dbg) { Lgr.Finer("  Notify Property " + Support.ToString(prop.GetQualifiedName()) + " that dependency " + Support.ToString(GetQualifiedName())  + " has changed");}                                    
                // Propagation is recursive; a property already notifying its dependents does not
                // notify them again, so a cycle of evaluatable properties stops.
                prop.DependencyHasChanged();
            }                        
            } finally { Notifying = false; }
        }
    }
    else
    {        
        if(dbg){ Lgr.Finer("  Can't evaluate " + Support.ToString(GetQualifiedName()) + " yet");        }        
    }
    }

     /// <summary>
     /// Empty in the base class, so a property whose class does not override it keeps whatever
     /// value SetValue gave it.
     /// </summary>
     public virtual void Evaluate()
    {                
    }

     /// <summary>
     /// Writes only at FINER level, although the short class name is worked out either way.
     /// </summary>
     public virtual void Dump(string indent)
    {    
        bool dbg = Lgr.IsLoggable(Level.FINER);

        // Object.GetType, not getType above; for a type named A.B.Cls, the substring after the
        // last dot gives Cls.
        string s = GetType().FullName;
        string shortClassName = BrileRix.System_Mappings.String.substring(s, s.LastIndexOf('.')+1);

        if(dbg) Lgr.Finer(Support.ToString(indent) + "Name='" + Support.ToString(GetQualifiedName()) + "' " + Support.ToString(shortClassName) + " " + Support.ToString(BHasValue?"Value='" + Support.ToString(Value) + "'":"NOVALUE"));        

        string indentPlus = Support.ToString(indent) + "  ";
        
        if(Dependents!=null)
        {
            if(dbg) Lgr.Finer(Support.ToString(indentPlus) + "Dependents");

            for(int i=0,n=Dependents.Size();i<n;++i)
            {
                ContextProperty prop = (ContextProperty)Dependents.Get(i);

                if(dbg) Lgr.Finer(Support.ToString(indentPlus) + "  '" + Support.ToString(prop.GetQualifiedName()) + "'");                
            }                        
        }

        if(Dependencies!=null)
        {
             if(dbg) Lgr.Finer(Support.ToString(indentPlus) + "Dependencies");

            for(int i=0,n=Dependencies.Size();i<n;++i)
            {
                ContextProperty prop = (ContextProperty)Dependencies.Get(i);

                if(dbg) Lgr.Finer(Support.ToString(indentPlus) + "  '" + Support.ToString(prop.GetQualifiedName()) + "'");                
            }                        
        }
    }

     /// <summary>
     /// Precondition: Value is a JDouble, JLong or JInteger; anything else fails the final cast, so
     /// callers check the type first.
     /// </summary>
     public virtual double GetValueAsDouble()
    {
        if(Value is JDouble) return ((JDouble)Value).DoubleValue();
        if(Value is JLong) return ((JLong)Value).DoubleValue();        
        return ((JInteger)Value).DoubleValue();
    }

     /// <summary>
     /// Goes through LongValue of the boxed value and hands the result back as a double.
     /// </summary>
     public virtual double GetValueAsLong()
    {
        if(Value is JDouble) return ((JDouble)Value).LongValue();
        if(Value is JLong) return ((JLong)Value).LongValue();        
        return ((JInteger)Value).LongValue();
    }

     public virtual bool GetValueAsBoolean()
    {        
        return ((JBoolean)Value).BooleanValue();
    }

     /// <summary>
     /// After SetValue, DateTime values are held as a JLong, so they are turned back into text
     /// through TimestampMgr. Any other value uses its own ToString and needs HasValue to be true.
     /// </summary>
     public virtual string GetValueAsString()
    {
        /////// if date, format up
        if(MType==SdType.DateTime)
        {
          return TimestampMgr.GetFormattedCreateTime((long)GetValueAsLong());          
        }          
        return Value.ToString();       
     }

     /// <summary>
     /// -1 marks the type as unset until the constructor assigns the definition's type.
     /// </summary>
     private void _AP_Init(){
        MType = - 1;
     }
 protected internal BrileRix.Wsm.Model.ContextPropertyDef CpDef;
 protected internal Application App;
 /// <summary>
 /// Tracks whether a value is present apart from Value itself; GetValue, HasValue and Dump rely on
 /// it.
 /// </summary>
 private    bool BHasValue;

 /// <summary>
 /// Set by ComputeDependencies and DependencyHasChanged, or from outside through SetEvaluatable.
 /// </summary>
 private    bool MEvaluatable;

 /// <summary>
 /// True only while this property runs its dependents' notification loop in DependencyHasChanged.
 /// </summary>
 private    bool Notifying;

 private    Object Value;

 private    int MType;

 /// <summary>
 /// Guard flags for the searches. ForceDependencySearch resets the first; only a factory failure
 /// inside ComputeDependents resets the second.
 /// </summary>
 protected internal bool AllDependenciesFound;
 protected internal bool AllDependentsFound;

 /// <summary>
 /// Created lazily by AddDependent and AddDependency, so null means no links yet; the Compute
 /// methods store each link on both properties.
 /// </summary>
 protected internal JArrayList Dependents,Dependencies;


}

}
