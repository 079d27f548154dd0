/*
 * Collects named input streams added by the caller and, through the base class, reports them as
 * stream resources under the source name "open streams".
 */
using System;
using BrileRix.Modman.Resources;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;

namespace BrileRix.Modman.Finders
{
	
	/// <summary>A module finder that looks at InputStreams.
	/// 
	/// </summary>
	
	public class StreamModuleFinder : AbstractModmanModuleFinder
	{
		public StreamModuleFinder() : base("open streams")
		{
		}
		
		virtual public void  AddModuleStream(System.String name, JInputStream stream)
		{
			M_resources.Add(new StreamResource(name, stream));
		}
	}
}
