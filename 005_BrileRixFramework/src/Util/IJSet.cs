namespace BrileRix.Framework.Util {
	/// <summary>
	/// A collection that holds each element at most once. It adds no members; equality of sets
	/// ignores order (see BaseSet).
	/// </summary>
	public interface IJSet : IJCollection {
	}
}
