/*
 * Defines one kind of instrument: the class that implements it, its named values and methods, and
 * its states and alarm states. A child type starts with copies of its parent's collections and
 * then adds its own entries, so it can extend or replace them without changing the parent. Every
 * type is registered with Instrument against its class, but only non-abstract types go into
 * InstrumentTypeManager's name lookup. The CreateInstrument overloads find a constructor on the
 * implementing class by reflection and call it. If that fails for any reason other than a thread
 * abort, they return null.
 */
namespace BrileRix.Instruments
{
using System;
using System.Reflection;
using System.Threading;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

public class InstrumentType : NamedEntity
{
    /// <summary>
    /// The implementing class. Every CreateInstrument overload looks up its constructors here, so
    /// that class must declare the exact signatures each overload asks for.
    /// </summary>
    private Type           M_class;
    private String         M_name;
    private IJMap       M_values;
    private InstrumentValue M_primaryValue;
    private IJMap       M_methods;
    private IJSet       M_states;
    private IJSet       M_alarmStates;
    private InstrumentType M_parent;

    public
    InstrumentType(
        Type             clz,
        String           name,
        InstrumentValue[] values,
        String           primaryValue,
        InstrumentMethod[] methods,
        String           []states,
        String           []alarmStates,
        InstrumentType   parent,
        bool             isAbstract
    )
    {
        this.M_class = clz;
        this.M_name = name;
        this.M_parent = parent;
        // The parent's GetValues returns a new map, so the entries added below never alter the
        // parent's map. Because they are added after the copy, a value named like a parent value
        // replaces it in this type only.
        this.M_values = (parent == null)
                            ? new JHashMap()
                            : parent.GetValues();
        AddToMap(values, this.M_values);
        // The primary value is looked up after the merge, so it may name a value inherited from
        // the parent.
        if (primaryValue != null)
            this.M_primaryValue = (InstrumentValue) (M_values.Get(primaryValue));
        this.M_methods = (parent == null)
                            ? new JHashMap()
                            : parent.GetMethods();
        AddToMap(methods, this.M_methods);

        this.M_states = (parent == null)
                            ? new JHashSet()
                            : parent.GetStates();
        // Both state collections are sets, so a state that is also listed by the parent is held
        // once.
        if (states != null)
            M_states.AddAll(Arrays.AsList(states));
        this.M_alarmStates = (parent == null)
                            ? new JHashSet()
                            : parent.GetAlarmStates();
        if (alarmStates != null)
            M_alarmStates.AddAll(Arrays.AsList(alarmStates));
        
        // Abstract types are kept out of the name lookup but are still registered with Instrument
        // on the next statement.
        if (!isAbstract)
            InstrumentTypeManager.AddType(this);
        
        Instrument.RegisterInstrumentType(this, clz);
    }

    public virtual Type
    GetJavaClass()
    {
        return M_class;
    }

    public virtual String
    GetName()
    {
        return M_name;
    }

    /// <summary>
    /// Returns a copy, so callers, including child type constructors, cannot change this type's
    /// map. The same holds for the three getters below.
    /// </summary>
    public virtual IJMap
    GetValues()
    {
        return new JHashMap(M_values);
    }

    public virtual InstrumentValue
    GetPrimaryValue()
    {
        return M_primaryValue;
    }

    public virtual IJMap
    GetMethods()
    {
        return new JHashMap(M_methods);
    }

    public virtual IJSet
    GetStates()
    {
        return new JHashSet(M_states);
    }

    public virtual IJSet
    GetAlarmStates()
    {
        return new JHashSet(M_alarmStates);
    }

    /// <summary>
    /// Keys each entity by its GetName. A later entry with the same name replaces an earlier one. A
    /// null array leaves the map as it is, and the same map object is returned.
    /// </summary>
    public static IJMap
    AddToMap(NamedEntity []array, IJMap map)
    {
        if (array != null)
            for (int a = 0; a < array.Length; a++)
                map.Put(array[a].GetName(), array[a]);
        return map;
    }

    /// <summary>
    /// Reads the merged map directly, so methods inherited from the parent are found as well.
    /// </summary>
    public virtual InstrumentMethod
    FindMethod(String name)
    {
	return (InstrumentMethod) M_methods.Get(name);
    }

    public virtual InstrumentValue
    FindValue(String name)
    {
	return (InstrumentValue) M_values.Get(name);
    }

    /// <summary>
    /// Needs a (String, String) constructor. Any failure here returns null without logging
    /// anything, unlike the overloads below.
    /// </summary>
    public virtual Instrument
    CreateInstrument(String name, String description)
    {        
        try 
        {
            ConstructorInfo constructor = 
                ReflectionSupport.GetConstructor(this.M_class, 
                                                 typeof(String), 
                                                 typeof(String));
            return (Instrument)constructor.Invoke(new Object[] {name, description});
        }
        catch (ThreadAbortException e)
        {
            throw;
        }
        catch (Exception e) 
        {
            return null;
        }
    }

    public virtual Instrument
    CreateInstrument(String name, String description, Instrument existing)
    {        
        try 
        {
            // Needs a constructor taking (String, String, int, this class). Zero is passed for the
            // int, and existing is passed as the argument typed as the implementing class.
            ConstructorInfo constructor = 
                ReflectionSupport.GetConstructor(this.M_class, 
                                                 typeof(String), 
                                                 typeof(String), 
                                                 typeof(int), 
                                                 this.M_class);
            return (Instrument)constructor.Invoke(new Object[] { name, 
                                                                 description,
                                                                 0,
                                                                 existing
                                                                }
                                                 );
            
        }
        catch (ThreadAbortException e)
        {
            throw;
        }
        catch (Exception e) 
        {
            // Logs the failure. When the constructor itself threw, the exception arrives wrapped
            // in a TargetInvocationException, so its inner exception is logged too before null is
            // returned.
            ThrowableSupport.printStackTraceToConsole(e);
            if (e is TargetInvocationException)
                ThrowableSupport.printStackTraceToConsole(((TargetInvocationException)e).InnerException);
            return null;
        }
    }

    public virtual Instrument
    CreateInstrument(String name, String description, Instrument existing, String[] indexNames)
    {
        // Turns the plain index names into an InstrumentIndices and uses the single-indices
        // overload.
        return CreateInstrument(name, description, existing, 
                                new InstrumentIndices(indexNames));
    }

    public virtual Instrument
    CreateInstrument(String name, String description, Instrument existing, InstrumentIndices indices)
    { 
        try 
        {
            // Same as the existing-instrument overload, with one more InstrumentIndices argument
            // at the end.
            ConstructorInfo ctor = 
                ReflectionSupport.GetConstructor(
                    this.M_class, typeof(String), typeof(String), typeof(int),
                    this.M_class, typeof(InstrumentIndices));
            return (Instrument)ctor.Invoke(new Object[] { name, description, 0, 
                                                          existing, indices});
        }
        catch (ThreadAbortException e)
        {
            throw;
        }
        catch (Exception e) 
        {
            ThrowableSupport.printStackTraceToConsole(e);
            if (e is TargetInvocationException)
                ThrowableSupport.printStackTraceToConsole(((TargetInvocationException)e).InnerException);

            return null;
        }
    }

    public virtual Instrument
    CreateInstrument(String name, String description, Instrument existing, InstrumentIndices[] indexValueSet)
    {
        try 
        {
            // This variant passes an array of index sets, so the class needs a constructor that
            // takes InstrumentIndices[].
            ConstructorInfo ctor = 
                ReflectionSupport.GetConstructor(
                                             this.M_class, 
                                             typeof(String), 
                                             typeof(String), 
                                             typeof(int),
                                             this.M_class, 
                                             typeof(InstrumentIndices[]));
            return (Instrument)ctor.Invoke(new Object[] 
                                                { name, description, 0, 
                                                  existing, indexValueSet
                                                }
                                          );
        }
        catch (ThreadAbortException e)
        {
            throw;
        }
        catch (Exception e) 
        {
            ThrowableSupport.printStackTraceToConsole(e);
            if (e is TargetInvocationException)
                ThrowableSupport.printStackTraceToConsole(((TargetInvocationException)e).InnerException);
            return null;
        }
    }
}
}
