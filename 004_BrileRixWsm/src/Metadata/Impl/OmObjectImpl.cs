using System;
using BrileRix.Logging;

namespace BrileRix.Metadata.Impl
{
    /// <summary>
    /// Base of the metadata objects: a name, an id that defaults to the name, ordering by name, and
    /// a flag that hides the object from the user.
    /// </summary>
    [Serializable]
    public abstract class OmObjectImpl : OmObject, IComparable
    {
        private static Logger Lgr = Logger.GetLogger("com.brilerix.metadata.impl.OmObjectImpl");

        private string MName;

        private bool MInvisibleToUser;

        protected OmObjectImpl()
        {
        }

        protected OmObjectImpl(string name)
        {
            MName = name;
        }

        public virtual string GetFullName()
        {
            return MName;
        }

        protected virtual void SetFullName(string name)
        {
            MName = name;
        }

        public virtual string GetId()
        {
            return GetFullName();
        }

        public virtual string GetDisplayName()
        {
            return GetFullName();
        }

        protected bool IsHiddenFromUser()
        {
            return MInvisibleToUser;
        }

        public virtual void SetInvisibleToUser(bool invisible)
        {
            MInvisibleToUser = invisible;
        }

        public virtual void Dump(string indent)
        {
            Lgr.Info(indent + GetType().Name + " '" + GetFullName() + "' id=" + GetId());
        }

        /// <summary>
        /// Orders by full name, a null name first.
        /// </summary>
        public virtual int CompareTo(object o)
        {
            return string.CompareOrdinal(GetFullName(), ((OmObject) o).GetFullName());
        }
    }
}
