/*
 * Asks BrileRix.Util.Resources for the services resources that match a stored name and type, and
 * wraps each returned URL as a URLResource in the caller's collection.
 */
using System;
using BrileRix.Modman.Resources;
using BrileRix.Framework.IO;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;

namespace BrileRix.Modman.Finders
{
	
	/// <summary> A module finder that looks in the services resources.
	/// 
	/// </summary>
	
	public class ServicesResourceModuleFinder : ModmanModuleFinder
	{
        private String M_resourceName;
		private Type M_resourceClass;
		
		public ServicesResourceModuleFinder(String resourceName, Type resourceClass)
		{
			M_resourceName = resourceName;
			M_resourceClass = resourceClass;
		}
		
		public virtual String GetSourceName()
		{
			return "services resources";
		}
		
		public virtual void FindModules(IJCollection found)
		{
			// Nothing is cached, so each call runs the lookup again and appends what it returns;
			// any element that is not a JUrl makes the cast throw.
			IJEnumerator urls = BrileRix.Util.Resources.GetServicesResources(M_resourceName, M_resourceClass);
			while (urls.HasMoreElements())
			{
				BrileRix.Framework.Net.JUrl url = (BrileRix.Framework.Net.JUrl) urls.NextElement();
				found.Add(new URLResource(url));
			}
		}
	}
}
