using System;
namespace  BrileRix.AgentNS
{
	
	/// <summary> A module that can be added to an agent to provide new instrumentation and/or management
	/// capabilities to an agent.
	/// 
	/// </summary>
	/// <version>  $Revision: #3 $  $Date: 2004/03/11 $
	/// </version>
	public abstract class Module:Extension
	{
		
		/// <summary> Create a new module with the specified name.
		/// 
		/// </summary>
		/// <param name="name">the name of the module.
		/// </param>
		protected internal Module(System.String name, System.String desc, System.String ver):base(name, desc, ver)
		{
		}
	}
}
