/*
 * Describes one named value of an instrument type. Values that are not live are read and written
 * through reflection. On first use, a public method named "get_" or "set_" plus the value name is
 * looked up on the defining class, with case ignored, and then cached. A live value cannot be read
 * or written this way. Lookup and invocation both run under a lock on this object, and every
 * failure comes back as a MethodCallException.
 */
namespace BrileRix.Instruments
{
using System;
using System.Reflection;
using System.Threading;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

public class InstrumentValue : InstrumentTypeMember
{
    /// <summary>The type of a value held as a double: an XPath number.</summary>
    public const int JAVA_TYPE_DOUBLE = BrileRix.Xmlaccess.Intrinsics.XPathObject.NUMBER;

    private String     M_name;
    private int        M_type;
    private bool       M_isLive;
    /// <summary>
    /// Stays null until the first GetValue call. After that the cached method is reused for every
    /// instrument.
    /// </summary>
    private MethodInfo M_getter;
    private MethodInfo M_setter;

    public
    InstrumentValue(String name, int type, bool isLive, Type defining) : base(defining, 0)
    {
        this.M_name = name;
        this.M_type = type;
        this.M_isLive = isLive;
    }

    public override String
    GetName()
    {
        return M_name;
    }

    public virtual int
    getType()
    {
        return M_type;
    }

    public virtual bool
    IsLive()
    {
        return M_isLive;
    }

    public virtual String
    GetValue(Instrument inst)
    {
        // Live values must be reached some other way; TextInstrument, for example, serves its live
        // "text" through a callback.
        if (M_isLive)
            throw new MethodCallException("Cannot get live value via getValue"); 

        lock (this)
        {
            if (M_getter == null){
                try {
                    // With case ignored, a value named "text" matches a property getter such as
                    // get_Text. Only methods with no parameters qualify.
                    M_getter = ReflectionSupport.GetMethod
                        (GetDefiningClass(), "get_" + M_name.ToString(),
                         BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public, 
                         null, CallingConventions.Any, new Type[0], null);
                } catch (Exception e) {
                    throw new MethodCallException("Cannot find method to get " + M_name.ToString() + 
                                                  " for " + GetDefiningClass().ToString());
                }                
            }
            
            try
            {
                // The getter's result is cast to String, so it must return a string.
                return (String) ReflectionSupport.Invoke(M_getter, inst, new Object[0]);
            }
            catch (TargetInvocationException e)
            {
                // The accessor's own exception is unwrapped so that its message, not the
                // reflection wrapper's, goes into the error.
                throw new MethodCallException("Exception getting " + M_name.ToString() + ":\n"
                    + e.InnerException.Message.ToString());
            }
            catch (ThreadAbortException e)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new MethodCallException("Exception getting " + M_name.ToString() + ":\n"
                    + e.Message.ToString());
            }
        }
    }

    public virtual void
    SetValue(Instrument inst, String val)
    {
        if (M_isLive)
            throw new MethodCallException("Cannot set live value via setValue"); 
        
        lock (this)
        {
            if (M_setter == null)
            {
                try
                {
                    // The setter must take exactly one String parameter. A failed lookup is
                    // ignored here and reported by the null check that follows.
                    M_setter = ReflectionSupport.GetMethod
                        (GetDefiningClass(), "set_" + M_name.ToString(), 
                         BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Static|BindingFlags.Public,
                         null, CallingConventions.Any, new Type[] { typeof(String) }, null);
                }
                catch (Exception e) {}
                if (M_setter == null)
                    throw new MethodCallException("Cannot find method to set " + M_name.ToString() + 
                                                  " for " + GetDefiningClass().ToString());
            }
            
            try
            {
                ReflectionSupport.Invoke(M_setter, inst, new Object[] {val});
            }
            catch (TargetInvocationException e)
            {
                throw new MethodCallException("Exception setting " + M_name.ToString() + ":\n"
                    + e.InnerException.Message.ToString());
            }
            catch (ThreadAbortException e)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new MethodCallException("Exception setting " + M_name.ToString() + ":\n"
                    + e.Message.ToString());
            }
        }
    }

    /// <summary>
    /// Sorts values by raw name using String.CompareTo rather than the base class's StringSorter.
    /// Only one shared instance exists.
    /// </summary>
    public class NameComparator : NamedEntityComparator
    {
        private static readonly NameComparator TheComparator = new NameComparator();

        private NameComparator() {}
        public static NamedEntityComparator GetInstance()
        {
            return TheComparator;
        }

        public override int
        Compare(Object o1, Object o2)
        {
            InstrumentValue v1 = (InstrumentValue) o1;
            InstrumentValue v2 = (InstrumentValue) o2;
            return v1.M_name.CompareTo(v2.M_name);
        }
    }
}
}
