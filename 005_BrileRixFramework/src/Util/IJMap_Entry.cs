using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// One key and its value, as EntrySet of a map hands them out.
	/// </summary>
	public interface IJMap_Entry {
		Object GetKey();

		Object GetValue();

		Object SetValue(Object val);
	}
}
