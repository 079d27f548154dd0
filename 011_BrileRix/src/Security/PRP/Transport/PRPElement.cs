using System;
using BrileRix.Framework.Util;

namespace BrileRix.Security.PRP.Transport
{
    /* 
     * Suppose : We get the key using url and the group name
     *
     * Returns:
     *      a key - which is a string the is used to identify an element.
     *
     * Requirement: method calls applies to all PRPElement classes PRPPolicy, PRPTarget, and PRPRule
     */
    public interface PRPElement
    {
        /// <summary>
        /// Key that names the element, built from URL and group name.
        /// </summary>
        String GetKey();
        void SetKey(String key);
        String GetGroupName();
        void SetGroupName(String groupName);
        String GetUniqueId();
        void SetUniqueId(String id);
        /// <summary>
        /// The convert fields carry a converted form with its type and version next to the data.
        /// </summary>
        String GetConvertVersion();
        void SetConvertVersion(String version);
        String GetConvertType(); 
        void SetConvertType(String type);
        String GetConvert();
        void SetConvert(String convert);
        String GetVersion();
        void SetVersion(String version);
    }
}
