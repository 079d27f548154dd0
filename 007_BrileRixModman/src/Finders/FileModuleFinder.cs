using System;
using BrileRix.Modman.Resources;
using BrileRix.Framework.IO;

namespace BrileRix.Modman.Finders
{
	
	/// <summary>A module finder that looks at a set of file names passed to it.
	/// 
	/// </summary>
	
	public class FileModuleFinder : AbstractModmanModuleFinder
	{
		public FileModuleFinder() : base("local files")
		{
		}
		
		virtual public void  AddModuleFile(System.String filename)
		{
			// The file is not opened here; the resource is only recorded for a later FindModules
			// call.
			M_resources.Add(new FileResource(new JFile(filename)));
        }
		
		virtual public void  AddModuleFile(JFile file)
		{
			// Adding the same file twice stores two resources.
			M_resources.Add(new FileResource(file));
		}

	}
}
