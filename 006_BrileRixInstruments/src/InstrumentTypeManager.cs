/*
 * Keeps a static registry of instrument types keyed by name. Prime builds one throwaway instance
 * of each of the seven listed instrument classes and asks it for its type, which makes that class
 * create and register its InstrumentType. Any failure during this is ignored. AddType replaces an
 * entry of the same name, and GetAllTypes hands out a copy of the map.
 */
namespace BrileRix.Instruments
{
using System;
using System.Reflection;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;

public class InstrumentTypeManager
{
    private InstrumentTypeManager() {}
    
    private static IJMap Types  = new JHashMap();
    private static Type[] AllTypes  = 
                    {typeof(Amount),
                     typeof(Average),
                     typeof(Computed),
                     typeof(Condition),
                     typeof(Counter),
                     typeof(TextInstrument),
                     typeof(Total)
                    };
    
    public static void Prime()
    {        
        for (int a = 0; a < AllTypes.Length; a++)
            try
            {
                Type type = AllTypes[a];     
                ConstructorInfo constructor = ReflectionSupport.GetConstructor(type, typeof(String), typeof(String));
                // The instance is built only so that GetInstrumentType runs. The name "dummy" and
                // the empty description are placeholders.
                Instrument instrument = (Instrument)constructor.Invoke(new Object[] {"dummy", ""});
                instrument.GetInstrumentType(); 
            }  
            catch (Exception e)
            {}
    }

    public static void
    AddType(InstrumentType type)
    {
        Types.Put(type.GetName(), type);
    }

    public static InstrumentType
    getType(String name)
    {
        return (InstrumentType) Types.Get(name);
    }

    public static IJMap
    GetAllTypes()
    {
        return new JHashMap(Types);
    }
}
}
