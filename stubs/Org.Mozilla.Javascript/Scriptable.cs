// Stand-in for Mozilla Rhino's org.mozilla.javascript.Scriptable (Rhino is served by no registry;
// the scripts run in Jint, see Context). An object that scripts can read, write and call through.
using System;

namespace Org.Mozilla.Javascript
{
    public interface Scriptable
    {
        string GetClassName();

        /// <summary>True when the object itself has the property; prototypes are not searched.</summary>
        bool Has(string name, Scriptable start);

        bool Has(int index, Scriptable start);

        /// <summary>The object's own property, or Scriptable_Constants.NOT_FOUND.</summary>
        object Get(string name, Scriptable start);

        object Get(int index, Scriptable start);

        void Put(string name, Scriptable start, object value);

        void Put(int index, Scriptable start, object value);

        void Delete(string name);

        void Delete(int index);

        short GetAttributes(string name, Scriptable start);

        short GetAttributes(int index, Scriptable start);

        void SetAttributes(string name, Scriptable start, short attributes);

        void SetAttributes(int index, Scriptable start, short attributes);

        Scriptable GetPrototype();

        void SetPrototype(Scriptable prototype);

        Scriptable GetParentScope();

        void SetParentScope(Scriptable parent);

        object[] GetIds();

        /// <summary>The primitive value of the object; hint is ScriptRuntime.StringClass, NumberClass, BooleanClass or null.</summary>
        object GetDefaultValue(Type hint);

        /// <summary>True when value has this object in its prototype chain (instanceof).</summary>
        bool HasInstance(Scriptable value);
    }
}
