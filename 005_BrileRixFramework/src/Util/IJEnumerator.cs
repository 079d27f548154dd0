using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// The older read-only way to walk elements (keys and elements of JHashtable and JVector,
	/// tokens of JStringTokenizer).
	/// </summary>
	public interface IJEnumerator {
		bool HasMoreElements();

		Object NextElement();
	}
}
