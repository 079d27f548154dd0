/*
 * Serializable exception whose only content is the message string given to its constructor.
 */
using System;

namespace BrileRix.AgentNS
{
    [Serializable]
    public class OperationNotFoundException : Exception
    {
        public OperationNotFoundException(String s) : base(s) {}
    }
}
