namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Describes an XPath extension function: its qualified name, arity and result type (an
	/// XPathObjectFactory.XP_* code). A negative maximum means any number of arguments.
	/// </summary>
	public interface FunctionDescriptor
	{
		string GetName();

		string GetURI();

		string GetDescription();

		int GetMinArgs();

		int GetMaxArgs();

		bool CurrentNodeIsDefaultArg();

		int GetReturnType();
	}
}
