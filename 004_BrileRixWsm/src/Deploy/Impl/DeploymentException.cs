/*
 * Unchecked error carrying a message; Deployer throws it on failures.
 */
using System;

namespace BrileRix.Wsm.Deploy.Impl
{
	
	
	
	[Serializable()]
	public class DeploymentException : System.SystemException
	{
		public DeploymentException(System.String errorString) : base(errorString)
		{
		}
	}
}
