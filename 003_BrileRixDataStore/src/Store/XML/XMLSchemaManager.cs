using System;
using BrileRix.Framework.Util;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Store.XML;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Store.XML
{
    /// <summary> Description of XML schema saved in store's definition file.
    /// These classes are used to store Store model as a set of
    /// descriptive objects.
    /// <P>
    /// This file is (very much like SchemaManager).
    /// </summary>
    /// <seealso cref="SchemaManager">
    /// </seealso>
    
    public class XMLSchemaManager
    {
        /// <summary> Definition of a schema (model) used, contains an
        /// entry for each element stored. This class is used to store the
        /// XML Store definition (commonly known as a model) as a
        /// set of classes. 
        /// </summary>
        
        [Serializable]
        public class XMLSchema : JArrayList
        {
            /// <summary> Gets the element at the specified index.</summary>
            
            public virtual Element GetElement(int index)
            {
                return (Element) this.Get(index);
            }
            
            /// <summary> Gets the name of the element at the specified index.</summary>
            
            public virtual System.String GetElementName(int index)
            {
                return GetElement(index).GetName();
            }
            
            /// <summary> Gets the lower cased name of the elements at the specified index.</summary>
            
            public virtual System.String GetElementNameLowerCase(int index)
            {
                return GetElement(index).GetNameLowerCase();
            }
            
            /// <summary> Returns <code> true </code> is an element with the given name exists.</summary>
            
            public virtual bool ContainsElement(System.String name)
            {
                return (GetElement(name) != null);
            }
            
            /// <summary> Returns the element with the given name.</summary>
            
            public virtual Element GetElement(System.String name)
            {
                // Lookups are case-insensitive: the argument is lower-cased and compared with each
                // element's stored lower-case name; a null name throws.
                name = name.ToLower();
                // Linear scan in list order; with duplicate names differing only in case, the
                // first one added wins.
                for (int i = 0; i < Size(); i++)
                {
                    if (GetElementNameLowerCase(i).Equals(name))
                        return GetElement(i);
                }
                return null;
            }
        }
        
        
        /// <summary> Definition of an element used in the store.</summary>
        
        [Serializable]
        public class Element : JArrayList
        {
            /// <summary> Returns the name of the element.</summary>
            public virtual System.String GetName()
            {
                return _name;
            }
            
            /// <summary> Returns the lower cased of the element.</summary>
            
            public virtual System.String GetNameLowerCase()
            {
                return _lcName;
            }
            
            /// <summary> Returns the property of the element.</summary>
            
            public virtual Property GetProperty(System.String name)
            {
                // Property lookup is also case-insensitive and returns the first match, or null
                // when nothing matches.
                name = name.ToLower();
                for (int i = 0; i < Size(); i++)
                {
                    Property pty = (Property) this.Get(i);
                    if (pty.GetNameLowerCase().Equals(name))
                        return pty;
                }
                return null;
            }

            /// <summary> Constructs an element with the given name in the default domain.</summary>
            public Element(System.String n):this(n, null)
            {
            }
            
            /// <summary> Constructs an element with the given name and domain.
            /// </summary>
            
            public Element(System.String n, System.String domain)
            {
                _name = n;
                // The lower-case name is cached at construction, so a null name throws here rather
                // than at lookup time.
                _lcName = n.ToLower();
                // Both null and an empty domain fall back to "default", so GetDomain never returns
                // null or an empty string.
                if (domain == null || "".Equals(domain))
                    _domain = "default";
                else
                    _domain = domain;
            }
            
            /* Convenience methods */
            public override System.String ToString()
            {
                return GetName();
            }
            
            /// <summary> Returns the domain of the element.</summary>
            
            public virtual System.String GetDomain()
            {
                return _domain;
            }
            
            /// <summary> Set the {@link com.brilerix.DataStore.Data.DataHolderClass} reference</summary>
            public virtual void  SetHolderReference(DataHolderClass dhc)
            {
                _dataHolderClass = dhc;
            }
            /// <summary> Returns the {@link com.brilerix.DataStore.Data.DataHolderClass} reference</summary>
            
            public virtual DataHolderClass GetHolderReference()
            {
                return _dataHolderClass;
            }
            
            /// <summary> Sets the name of the element.</summary>
            
            public virtual void  SetName(System.String eltName)
            {
                _name = eltName;
                // Name and lower-case name are set together so case-insensitive lookups keep
                // matching after a rename.
                _lcName = eltName.ToLower();
            }
            
            internal const System.String DEFAULT_DOMAIN = "default";
            
            /// <summary> Name of the element </summary>
            private System.String _name;
            /// <summary> Normalized (lower case) name of the element </summary>
            private System.String _lcName;
            /// <summary> Domain of the element </summary>
            private System.String _domain;
            /// <summary> The {@link com.brilerix.DataStore.Data.DataHolderClass} </summary>
            private DataHolderClass _dataHolderClass;
        }

        /// <summary> Definition of a property within a schema element.</summary>
        
        public class Property
        {
            
            /// <summary> Construct a Property.  A Property is a name and an "is an attribute" value
            /// for a data element.
            /// </summary>
            /// <param name="name">The name of the property
            /// </param>
            /// <param name="isAttribute">A boolean value indicating whether or not this property
            /// is stored as an XML Attribute.
            /// </param>
            
            public Property(System.String name, bool isAttribute)
            {
                _name = name;
                // The cached lower-case name requires a non-null name; a null name throws here.
                _lcName = _name.ToLower();
                _isAttribute = isAttribute;
            }
            /* Properties */
            
            /// <summary> Get the lower cased name.</summary>
            
            public virtual System.String GetNameLowerCase()
            {
                return _lcName;
            }
            
            /// <summary> Get the regular name</summary>
            
            public virtual System.String GetName()
            {
                return _name;
            }

            /// <summary> Get the _isAttribute flag, used by the XML Store to determine if this
            /// string appears as an XML element or is stored inline.
            /// </summary>
            /// <returns>the value of the _isAttribute flag
            /// </returns>
            
            public virtual bool IsAttribute()
            {
                return _isAttribute;
            }
            
            /// <summary> Set the {@link com.brilerix.DataStore.Data.DataHolderProperty} reference</summary>
            public virtual void  SetHolderReference(DataHolderProperty dhp)
            {
                _dataHolderProperty = dhp;
            }
            /// <summary> Returns the {@link com.brilerix.DataStore.Data.DataHolderProperty} reference</summary>
            
            public virtual DataHolderProperty GetHolderReference()
            {
                return _dataHolderProperty;
            }
            
            /// <summary> Sets the name.</summary>
            
            public virtual void  SetName(System.String name)
            {
                _name = name;
                // Keeps the cached lower-case name in step with the new name, as GetProperty
                // compares only the lower-case form.
                _lcName = name.ToLower();
            }
            
            /// <summary> Sets the attribute.</summary>
            
            public virtual void  SetAttribute(bool attribute)
            {
                _isAttribute = attribute;
            }

            private System.String _name;
            private System.String _lcName;
            private bool _isAttribute = false;
            /// <summary> The {@link com.brilerix.DataStore.Data.DataHolderProperty} </summary>
            private DataHolderProperty _dataHolderProperty;
        }
    }
}
