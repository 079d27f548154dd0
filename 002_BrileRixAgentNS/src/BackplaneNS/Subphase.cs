/*
 * Named, ordered step within a phase, identified by a namespace and a local name. Subphases sort
 * by their order number through CompareTo, which compares only subphases of the same phase and
 * throws for any other pair. FORWARD sits in the input phase with the largest possible order, so
 * it sorts after every input subphase with a smaller order.
 */
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS
{	
    internal class Subphase : System.IComparable
    {
        private static readonly System.String CLASS_NAME = "com.brilerix.agent.backplane" + ".Subphase";
        private static readonly BrileRix.Util.Text.TextManager TxtMgr = Package.Errors;
        private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
        private Phase				OwningPhase;
        private int					Order;
        private string Nspace;
        private string Name;

        internal static readonly Subphase FORWARD = new Subphase(Phase.INPUT, "http://namespace.brilerix.com/amf", "IMPLICIT_FORWARD", System.Int32.MaxValue);
		
        internal Subphase(Phase owningPhase, string @namespace, string name, int order)
        {	
            this.Nspace = @namespace;
            this.Name = name;
            this.Order = order;
            this.OwningPhase = owningPhase;
        }
		
        /// <summary>
        /// The order stays at its default of zero here until SetOrder assigns one.
        /// </summary>
        internal Subphase(Phase owningPhase, QName qname)
        {	
            this.Nspace = qname.GetNamespace();
            this.Name = qname.GetLocalname();
            this.OwningPhase = owningPhase;
        }
		
        public virtual string GetActionHistoryName()
        {	
            // Subphases in the amf namespace appear in the action history under their bare local
            // name. All others use the "namespace:name" form from ToString.
            if ("http://namespace.brilerix.com/amf".Equals(Nspace))
            {	
                return Name;
            }
            else
            {	
                return ToString();
            }
        }
		
        internal virtual void  SetOrder(int order)
        {	
            Order = order;
        }

        public virtual int GetOrder()
        {	
            return Order;
        }

        public virtual int CompareTo(System.Object o)
        {	
            Subphase other = (Subphase) o;
            // Phases are compared by reference. Subphases from different phases throw
            // InvalidOperationException rather than getting an arbitrary order.
            if (OwningPhase != other.OwningPhase)
            {
                throw new System.InvalidOperationException("Attempt to compare the subphase " +
                    this + " to the subphase " + Support.ToString(other) + ". These two subphases are from different phases.");
            }
            else
            {
                // The result is negative when this subphase comes first. For example, orders 3 and
                // 7 give -4.
                return Order - other.Order;
            }
        }
		
        public override string ToString()
        {
            return Support.ToString(Nspace) + ":" + Support.ToString(Name);
        }
		
        public virtual bool IsNamed(string ns, string nm)
        {	
            // Namespaces must match exactly, and a null namespace matches only a null argument.
            // Only then does the name comparison decide.
            if (Nspace != null)
            {	
                if (!Nspace.Equals(ns))
                {	
                    return false;
                }
            }
            else
            {	
                if (ns != null)
                {	
                    return false;
                }
            }
            return Name.Equals(nm);
        }

        public virtual string GetNamespace()
        {	
            return Nspace;
        }
		
        public virtual string GetLocalname()
        {	
            return Name;
        }
    }
}
