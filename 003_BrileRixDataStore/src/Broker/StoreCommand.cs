using BrileRix.DataStore.Data;
using BrileRix.Framework.Util;
using System.Text;

namespace BrileRix.DataStore.Broker
{
	/// <summary>
	/// Defines the basic commands that can be applied to an object for
	/// storing the object using the data holder format.
	/// </summary>
	public interface StoreCommand
	{
		/// <summary>
		/// Fills the command from the data holder before ListCommands or Trace is used.
		/// </summary>
		void Generate(DataHolder dh);

		/// <summary>
		/// Failed and Succeeded report how execution went, so the command can react to the outcome.
		/// </summary>
		void Failed();

		void Succeeded();

		IJList ListCommands();
		StringBuilder Trace(DataHolder dh);
	}
}
