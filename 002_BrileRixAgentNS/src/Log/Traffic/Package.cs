/*
 * Holds the traffic-logging package's name and its error text manager, built once from that name
 * with the agent package's Errors.
 */
using System;
using BrileRix.Util.Text;
using BrileRix.AgentNS;

namespace BrileRix.AgentNS.Log.Traffic
{
	public class Package
	{
		public const System.String NAME = "com.brilerix.agent.log.traffic";
		
		public static readonly BrileRix.Util.Text.TextManager Errors;
		static Package()
		{
			Errors = BrileRix.Util.Text.TextManager.GetTextManager(NAME, "Error", BrileRix.AgentNS.Package.Errors, typeof(Package));
		}
	}
}
