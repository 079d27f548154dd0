using System;
using System.Reflection;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Instruments;

using Boolean = System.Boolean;
using Exception = System.Exception;
using Throwable = System.Exception;

/**
 * This class represents a method that an instrument implements.  Each
 * subclass of an instrumentation class must create {@link
 * com.brilerix.instruments.InstrumentMethod} instances to represent
 * instrumentation methods and must call the {@link
 * com.brilerix.instruments.Instrument#requiresMethods($ant.Object[])} method to
 * register each of them.
 * <p>
 * This class also contains a bit mask, and instruments may set various
 * bits to indicate limitations on interaction with writers.
 */
namespace BrileRix.Instruments
{
    /// <summary>
    /// Describes one callable operation by name, argument count and XPath argument types; the
    /// matching method on the defining class is looked up by reflection on first invoke and kept.
    /// </summary>
    public class InstrumentMethod : InstrumentTypeMember
    {
        /// <summary>
        /// Flag values are distinct bits above FLAG_ADMINISTRATIVE (1), so they can be combined
        /// with | and tested one at a time by IsFlagSet.
        /// </summary>
        public const int FLAG_NO_INDEX_REQUIRED = 2;
        public const int FLAG_NO_INDEX_ALLOWED = 4;
        public const int FLAG_DYNAMIC_INSTRUMENT_ONLY = 8;

        /// <summary>The argument types, as the XPath value type codes.</summary>
        public const int ARG_TYPE_NUMBER = XPathObject.NUMBER;

        private string M_name;
        private int M_numArgs;
        internal MethodInfo M_method;
        internal int[] M_argTypes;

        /**
         * Constructs an argument handler with a name without an index.  The
         * number of desired arguments is passed and the types for the
         * arguments that will be passed using the XPath value constants
         * {@link com.brilerix.xmlaccess.XPathObject#OBJECT},
         * {@link com.brilerix.xmlaccess.XPathObject#NUMBER},
         * {@link com.brilerix.xmlaccess.XPathObject#STRING}, or
         * {@link com.brilerix.xmlaccess.XPathObject#BOOLEAN} must be specified in the
         * {@param argTypes} array.
         */
        public InstrumentMethod(string name, int numArgs, int[] argTypes, Type defining):
            this (name, numArgs, argTypes, defining, 0)
        {

        }

        /**
         * Constructs an argument handler with a name without an index.  The
         * number of desired arguments is passed and the types for the
         * arguments that will be passed using the XPath value constants
         * {@link com.brilerix.xmlaccess.XPathObject#OBJECT},
         * {@link com.brilerix.xmlaccess.XPathObject#NUMBER},
         * {@link com.brilerix.xmlaccess.XPathObject#STRING}, or
         * {@link com.brilerix.xmlaccess.XPathObject#BOOLEAN} must be used.
         * Flag constants specified in this class allow the instrument method to
         * specify restrictions that an instrument has on how it.
         */
        public InstrumentMethod(string name, int numArgs, int[] argTypes, Type
                                defining, int flags) : base(defining, flags)
        {
            M_name = name;
            M_numArgs = numArgs;

            // Only the first numArgs entries of argTypes are copied, so argTypes must hold at
            // least that many; with numArgs 0 the array may be empty and is never read.
            M_argTypes = new int[numArgs];
            if (numArgs > 0)
                JSystem.Arraycopy(argTypes, 0, M_argTypes, 0, numArgs);
        }

        /**
         * {@inheritDoc}
         */
        public override string GetName()
        {
            return M_name;
        }

        public virtual int GetNumArgs()
        {
            return M_numArgs;
        }
        /// <summary>
        /// Returns a copy so callers cannot change the stored argument types.
        /// </summary>
        public virtual int[] GetArgTypes()
        {
            int[] result = new int[M_argTypes.Length];
            JSystem.Arraycopy (M_argTypes, 0, result, 0, M_argTypes.Length);
            return result;
        }

        public virtual void Invoke(Instrument inst, XPathObject[] @params)
        {

            if (M_method == null)
            {
                // A method with no arguments is looked up under its name with "0" appended, e.g.
                // "reset" becomes "reset0"; methods with arguments keep the plain name.
                string realName = M_numArgs > 0
                    ? M_name
                    : Framework.Support.ToString(M_name) + 0;

                // Every parameter of the looked-up method must be typed XPathObject, one per
                // declared argument.
                Type[] types = new Type[M_numArgs];
                BrileRix.Framework.Util.Arrays.Fill(types,
                                                      typeof(BrileRix.Xmlaccess.Intrinsics.XPathObject));
                try
                {
                    // The lookup ignores case and accepts static or instance public methods; the
                    // result is cached in M_method, so later calls skip the lookup.
                    M_method = ReflectionSupport.GetMethod(GetDefiningClass(), realName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, CallingConventions.Any, types, null);
                }
			    catch (Throwable e)
			    {
				    // Any lookup failure is replaced by a MethodCallException naming the member
				    // and defining class.
				    Exception ee =
					    new MethodCallException("Cannot find method to get "
					    + M_name
					    + " for "
					    + GetDefiningClass());
				    if (ee == e)
					throw;
				    throw ee;
			    }
            }

            try
            {
                // The caller must pass exactly as many parameters as the found method takes.
                ReflectionSupport.Invoke(M_method, inst, @params);
            }
			catch (TargetInvocationException e)
			{
				// A failure thrown inside the called method arrives wrapped, so the inner
				// exception's message is reported instead of the wrapper's.
				Exception ee =
					new MethodCallException("Exception calling method "
					+ M_name
					+ ":\n"
					+ e.InnerException.Message);
				if (ee == e)
					throw;
				throw ee;
			}
			catch (Throwable e)
			{
				Exception ee =
					new MethodCallException("Exception calling method "
					+ M_name
					+ ":\n"
					+ e.Message);
				if (ee == e)
					throw;
				throw ee;
			}
        }
    }
}
