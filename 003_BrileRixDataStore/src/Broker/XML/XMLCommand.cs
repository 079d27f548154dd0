/*
 * Wraps a single StringBuilder as the only entry of a command list; ListCommands returns that
 * list, while Generate and Trace throw NotSupportedException.
 */
using System;
using System.Text;

using BrileRix.DataStore.Data;

using BrileRix.Framework.Util;

namespace BrileRix.DataStore.Broker.XML
{
	public class XMLCommand : StoreCommand
	{		
		private JArrayList _commands;	
		
		public XMLCommand( StringBuilder sb ) {
			//command can be a single databasecommand or list of commands
			_commands = new JArrayList();
			_commands.Add( sb );
		}

		public virtual void Generate( DataHolder dh ) {
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Failed and Succeeded have empty bodies, so calling them has no effect.
		/// </summary>
		public virtual void Failed() { }
		public virtual void Succeeded() { }

		public virtual IJList ListCommands() {
			return _commands;
		}

		public virtual StringBuilder Trace( DataHolder dh ) {
			throw new System.NotSupportedException();
		}
	}
}
