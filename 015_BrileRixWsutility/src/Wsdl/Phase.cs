using System;
using System.Xml;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Wsutility.Wsdl
{
    /**
     * Represents either the input, output, or fault element of an operation. Note that we use a single class for all these element 'phases' because they're quite
     * similar, and if we had different classes, we'd need an abstact base class and that class would have 0 behavior -- could not legally create an instance, all
     * the implementation would be in the subclasses. So here I've gone with using instances of this one class to represent any of the phases of an operation.
     */
    public class Phase : NamedWSDLElement
    {
        private Type PhaseType;
        private Message Message;
        private Operation OwningOp;
        private String OriginalMessageName;

        internal Phase(WSDLReader reader, Operation op, XmlElement opElement) : base(reader, opElement)
        {
            // An empty name is turned into null, so callers only need to test for null.
            if (Name != null && Name.Equals(""))
            {
                Name = null;
            }

            OwningOp = op;
            // An unknown element name is reported and construction goes on, leaving PhaseType
            // null, so getType() can return null.
            if ((PhaseType = Phase.Type.Create(opElement.LocalName)) == null)
            {
                reader.ReportErrorWithID(ErrorList.ERROR, opElement, null, "unknown-phase",
                    new object[] { opElement.LocalName, op.GetName(), op.GetPortType().GetName() });
            }

            OriginalMessageName = XMLUtil.GetTextAttr(opElement, "message");
            QName messageName = reader.CreateQName(OriginalMessageName, opElement);
            // A missing message is reported but not fatal: a placeholder carrying the same
            // qualified name replaces it, so GetMessage never returns null once construction
            // finishes.
            if ((Message = reader.GetMessage(messageName)) == null)
            {
                reader.ReportErrorWithID(ErrorList.ERROR, opElement, null, "message-not-found",
                    new object[] { OriginalMessageName, opElement.LocalName, op.GetName(), op.GetPortType().GetName() });
                // add a fake message so subsequent code will have something to look at.
                Message = new Message(messageName);
            }
        }

        public virtual Message GetMessage()
        {
            return Message;
        }

        /**
         * part of the name of the message as it appeared in the WSDL file (ex: "foo:MyInputMessage").
         */
        public virtual String GetOriginalMessageName()
        {
            return OriginalMessageName;
        }

        public virtual Type getType()
        {
            return PhaseType;
        }

        /**
         * return the operation that contains this phase.
         */
        public virtual Operation GetOperation()
        {
            return OwningOp;
        }

        /// <summary>
        /// The name must not be null.
        /// </summary>
        public static bool IsPhaseName(String name)
        {
            return (name.Equals("input") || name.Equals("output") || name.Equals("fault"));
        }

        /**
         * Java's enumerations were a little more powerful than C#'s. But by using a class I can get generally the same behavior.
         */
        public class Type
        {
            public static readonly Type INPUT = new Type("input");
            public static readonly Type OUTPUT = new Type("output");
            public static readonly Type FAULT = new Type("fault");

            private string Name;

            /// <summary>
            /// The constructor is private, so only the three instances above exist and they can be
            /// compared by reference.
            /// </summary>
            private Type(String name)
            {
                Name = name;
            }

            /// <summary>
            /// Matching is exact and case-sensitive. It returns one of the three shared instances,
            /// or null for any other name, including null.
            /// </summary>
            public static Type Create(String name)
            {
                if (INPUT.Name.Equals(name))
                {
                    return INPUT;
                }

                if (OUTPUT.Name.Equals(name))
                {
                    return OUTPUT;
                }

                if (FAULT.Name.Equals(name))
                {
                    return FAULT;
                }

                return null;
            }

            public virtual String GetName()
            {
                return Name;
            }

            public override String ToString()
            {
                return Name;
            }
        }
    }
}
