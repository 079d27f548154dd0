using System;
using System.Collections;
using System.Reflection;

using BrileRix.Framework;


namespace BrileRix.Awpx.Utils
{
    /**
    * A utility class to carry out common reflection tasks for manipulating 
    * Module/Method property values using setter/getter calls.  This class
    * is used by the AWPX framework to help configuring the objects.
    */
    public class AwpxReflectionPropertyUtil
    {
        private AwpxReflectionPropertyUtil()
        {
        }

        /// <summary>
        /// Two-level cache from type to property name to PropertyInfo. Both levels are synchronized
        /// tables, since every request reads and fills them.
        /// </summary>
        private static System.Collections.Hashtable propertyClassMap = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());

        /**
        * Get the reflection property for the specified class and property name.
        *
        * @param type the reflection class represention
        * @param propertyName the name of the property
        */
        private static PropertyInfo GetProperty(Type type, String propertyName)
        {
            // Uses Hashtable's indexer, which returns null for a missing key instead of throwing.
            Hashtable propertyMap = (Hashtable)propertyClassMap[type];
            if (propertyMap == null)
            {
                propertyMap = Hashtable.Synchronized(new Hashtable());
                propertyClassMap[type] = propertyMap;
            }
            PropertyInfo property = (PropertyInfo)propertyMap[propertyName];
            // A lookup that found nothing stores null, so a missing property is looked up again
            // with reflection on every call.
            if (property == null)
            {
                property = FindProperty(type, propertyName);
                // Entries are keyed by the name exactly as given, while the reflection lookup
                // ignores case, so "Name" and "name" take separate cache entries.
                propertyMap[propertyName] = property;
            }
            return property;
        }

        private static PropertyInfo FindProperty(Type type, String propertyName)
        {
            // Matches public instance or static properties, ignoring case and including static
            // members of base classes.
            BindingFlags flags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            PropertyInfo property = type.GetProperty(propertyName, flags);
            return property;
        }

        /**
        * Check if the specified class has the property
        *
        * @param type the reflection class representation
        * @param propertyName the name of the property
        * @return true if class has the property, else false
        */
        public static bool HasProperty(Type type, String propertyName)
        {
            return GetProperty(type, propertyName) != null;
        }

        /**
        * Get the property type for the specified Module class and property name.
        *
        * @type the reflection class representation
        * @propertyName the name of the property
        * @return the property type, or null if class does not have the specified property
        */
        public static Type GetPropertyType(Type type, String propertyName)
        {
            PropertyInfo property = GetProperty(type, propertyName);
            if (property != null)
            {
                return property.PropertyType;
            }
            return null;
        }

        /**
        * Returns the property value
        *
        * @param type the reflection class representation
        * @param propertyName the name of the property
        * @return the value of the property, or null if not set
        */
        public static Object GetPropertyValue(Type type, String propertyName, Object obj)
        {
            // Returns null both when the property is missing and when its value is null, so the
            // two cases cannot be told apart here.
            PropertyInfo property = GetProperty(type, propertyName);
            if (property != null)
            {
                return property.GetValue(obj, null);
            }
            return null;
        }

        /**
        * Sets the property value
        *
        * @param type the reflection class representation
        * @param propertyName the name of the property
        * @param value the value to set to
        */
        public static void SetPropertyValue(Type type, String propertyName, Object obj, Object value)
        {
            // Does nothing when the property does not exist, so a misspelled name is skipped
            // without any error.
            PropertyInfo property = GetProperty(type, propertyName);
            if (property != null)
            {
                property.SetValue(obj, value, null);
            }
        }
    }
}
