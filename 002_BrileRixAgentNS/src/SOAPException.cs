using BrileRix.Util;
using System;
namespace BrileRix.AgentNS
{
	/// <summary> A Soap Exception. That is what the agent should throw back
	/// to the client.
	///
	/// </summary>
	[Serializable()]

 public class SOAPException : System.Exception
 {
    /// <summary> Creates a SOAP exception with the specified message.</summary>
    /// <param name="s">the message
    /// </param>
    public SOAPException(String s)
      : base(s)
      {
      }
 }
}
