/*
 * Describes the hasSnapshotBufferChanged XPath function in the amf namespace: it takes exactly two
 * arguments, does not use the current node as a default argument, and returns a boolean.
 */
using System;
using BrileRix.Xmlaccess.Intrinsics;

namespace BrileRix.Monitoring
{
    public class HasBufferChangedDesc : FunctionDescriptor
    {
        private const String FUNCTION_NAME = "hasSnapshotBufferChanged";
        private const String FUNCTION_DESC = "Returns a boolean to indicate if the content of the buffer has changed since last check.";

        public virtual String GetName()
        {
            return FUNCTION_NAME;
        }

        public virtual String GetDescription()
        {
            return FUNCTION_DESC;
        }

        public virtual int GetMinArgs()
        {
            // HasBufferChangedExec reads these two arguments as the buffer's instrument name,
            // objects[0], and a caller id, objects[1].
            return 2;
        }

        public virtual int GetMaxArgs()
        {
            return 2;
        }

        public virtual bool CurrentNodeIsDefaultArg()
        {
            return false;
        }

        public virtual String GetURI()
        {
            return "http://namespace.brilerix.com/amf";
        }

        public virtual int GetReturnType()
        {
            return XPathObject.BOOLEAN;
        }
    }
}
