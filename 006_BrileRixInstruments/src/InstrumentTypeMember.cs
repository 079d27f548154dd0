using System;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Instruments;

using Boolean = System.Boolean;
using Exception = System.Exception;
using String = System.String;
using Throwable = System.Exception;

/**
 * This class represents a summary of the information necessary to describe
 * the interface for all instances of a particular
 * {@link com.brilerix.instruments.Instrument} subclass.
 * Specifically it contains a "name" and a base class that defines it.
 */
namespace BrileRix.Instruments
{
    /// <summary>
    /// Shared base for members describing the interface of one instrument class: a defining type
    /// plus a bit mask of flags.
    /// </summary>
    public abstract class InstrumentTypeMember : NamedEntity
    {

        public const int FLAG_ADMINISTRATIVE = 1;
        private Type M_defining;
        internal int M_flags;

        public abstract string GetName ();

        public InstrumentTypeMember(Type defining, int flags)
        {
            M_defining = defining;
            M_flags = flags;
        }
        /// <summary>
        /// True when any bit of flag is also set in the member's flags; passing several bits at
        /// once tests for at least one.
        /// </summary>
        public virtual bool IsFlagSet(int flag)
        {
            return (flag & M_flags) != 0;
        }

        /**
         * Gets the defining property: The class that defines this member in which
         * it may be inherited.
         *
         * @return the base class for this member
         */
        public virtual Type GetDefiningClass()
        {
            return M_defining;
        }
    }
}
