/*
 * A serializable exception type that carries only a message string and adds no other state.
 */
namespace BrileRix.AgentNS
{
	using System;

	[Serializable]
	public class DuplicateDocumentException : Exception
	{
		public DuplicateDocumentException(String msg) : base(msg){}
	}

}
