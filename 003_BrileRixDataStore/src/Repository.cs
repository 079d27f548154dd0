using BrileRix.DataStore;
using BrileRix.Framework.Util;
using BrileRix.Util;

namespace BrileRix.DataStore {
	/// <summary>
	/// Empty class. It is distinct from BrileRix.DataStore.Domains.Repository.
	/// </summary>
	public class Repository {
	}
}
