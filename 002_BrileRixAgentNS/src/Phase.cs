using System;
using BrileRix.Framework;

namespace BrileRix.AgentNS
{
    ///<summary>
    ///  Represent the phase of processing that an Action is performed.
    ///  In WS-AROMA agents, it's a fixed number of triggering events 
    ///  that an Action can be associated with. These events occur when a
    ///  web-service fault condition is detected, when the input or output
    ///  of the target webservice is being processed, or when processing
    ///  has completed on the context.
    ///</summary>
    public class Phase : IComparable
    {
        /// <summary>
        /// Constant that indicates that the action should happen on input.
        /// </summary>
        public static readonly Phase INPUT = new Phase("input", 0);
        /// <summary>
        /// Constant that indicates that the action should happen on output.
        /// </summary>
        public static readonly Phase OUTPUT = new Phase("output", 1);
        /// <summary>
        /// Constant that indicates that the action should happen on fault.
        /// </summary>
        public static readonly Phase FAULT = new Phase("fault", 2);
        /// Constant that indicates that the action should happen after processing.
        public static readonly Phase FINISH = new Phase("finish", 3);
        
        /// <summary> Ordered list of all of the phases </summary>
        public static readonly Phase[] PHASE_LIST = { INPUT, OUTPUT, FAULT, FINISH };
        
        /// <summary>
        /// Internal fields: other classes in this assembly can read them, so the name must stay
        /// unique among the phases for Get(String) to find the right one.
        /// </summary>
        internal String M_name;
        internal int    M_index;

        /// <summary>
        /// Private, so the four static instances are the only phases and comparing by reference is
        /// enough.
        /// </summary>
        private Phase(String name, int index)
        {
            this.M_name = name;
            this.M_index = index;
        }

        /// <summary>
        /// Get a Phase object by a clear text name (e.g. input, output, fault or finish) 
        /// </summary>
        public static Phase Get(String kind)
        {
            // Linear scan in PHASE_LIST order; the match is case-sensitive, so "Input" finds
            // nothing.
            for (int nIndex = 0; nIndex < PHASE_LIST.Length; ++nIndex)
            {
                if (PHASE_LIST[nIndex].ToString().Equals(kind))
                {
                    return PHASE_LIST[nIndex];
                }
            }
            // An unknown or null name gives null rather than an exception; callers must check.
            return null;
        }

        /// <summary>
        /// Get a Phase object by index 
        /// </summary>
        public static Phase Get(int index)
        {
            // Valid indexes are 0 to 3; e.g. Get(4) throws with the message "Index 4 is out of
            // bounds of phase size : 4".
            if (index < 0 || index >= PHASE_LIST.Length)
            {
                throw new IndexOutOfRangeException("Index "+index   +" is out of bounds of phase size : "+ PHASE_LIST.Length);
            }
            return PHASE_LIST[index];
        }

        public override String ToString()
        {
            return M_name;
        }

        /// <summary> Get the index of the phase with 0 as the first in sequence in which
        /// phases can occur.</summary>
        /// <since>  3.2.3
        /// </since>
        public virtual int GetIndex()
        {
            return M_index;
        }

        /// <summary>
        /// Orders by name, not by index: fault &lt; finish &lt; input &lt; output, which differs
        /// from the processing sequence given by GetIndex. A non-Phase argument throws
        /// InvalidCastException.
        /// </summary>
        public virtual int CompareTo(Object obj)
        {
            Phase phase = (Phase)obj;
            return this.M_name.CompareTo(phase.M_name);
        }
    }
}
