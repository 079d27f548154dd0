/*
 * Serializable exception that carries only a message string and adds no fields or behavior.
 */
using System;
using System.Diagnostics;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;

namespace BrileRix.Wsutility.Trace
{
	[Serializable()]
	public class TraceClientException : System.Exception
	{
		public TraceClientException(System.String message) : base(message)
		{
		}
	}
}
