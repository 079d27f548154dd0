using BrileRix.Framework.Util;

namespace BrileRix.Metadata.Impl
{
    /// <summary>
    /// Look-ups of metadata objects in a collection by full name or by id.
    /// </summary>
    public class OmUtil
    {
        /// <summary>
        /// The first object whose full name equals the name, or null.
        /// </summary>
        public static OmObject GetNamedMetadata(string name, IJCollection objects)
        {
            IJIterator it = objects.Iterator();
            while (it.HasNext())
            {
                OmObject o = (OmObject) it.Next();
                if (name != null && name.Equals(o.GetFullName()))
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// The first object whose id equals the id, or null.
        /// </summary>
        public static OmObject GetIdMetadata(string id, IJCollection objects)
        {
            IJIterator it = objects.Iterator();
            while (it.HasNext())
            {
                OmObject o = (OmObject) it.Next();
                if (id != null && id.Equals(o.GetId()))
                {
                    return o;
                }
            }
            return null;
        }

        public static bool IsNameInList(string name, IJCollection objects)
        {
            return GetNamedMetadata(name, objects) != null;
        }
    }
}
