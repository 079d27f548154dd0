/*
 * Keeps a source name and a list of resources that subclasses fill, and hands the whole list to
 * callers on request.
 */
using System;
using BrileRix.Framework.Util;

namespace BrileRix.Modman.Finders
{
	/// <summary>A module finder that stores its found resources in a JArrayList.
	/// 
	/// </summary>

    abstract public class AbstractModmanModuleFinder : ModmanModuleFinder
    {
		public virtual String GetSourceName()
		{
			return M_name;
		}
		
		public virtual void FindModules(IJCollection found)
		{
			// Appends to the caller's collection without clearing it, so results from several
			// finders can build up in one collection.
			found.AddAll(M_resources);
		}
		
		protected internal AbstractModmanModuleFinder(String name)
		{
			_AP_Init();
			M_name = name;
		}
		
		protected internal String M_name;
		
		protected internal JArrayList M_resources;

		private void _AP_Init()
		{
			M_resources = new JArrayList();
		}

	}
}
