/*
 * A serializable exception type that carries only a message string and adds no other state.
 */
namespace BrileRix.AgentNS
{
	using System;

	[Serializable]
	public class ContextDocumentBuilderException : Exception
	{
		public ContextDocumentBuilderException(String msg) : base(msg){}
	}

}
