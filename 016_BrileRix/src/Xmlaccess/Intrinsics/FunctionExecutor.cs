namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// Runs an XPath extension function on its evaluated arguments.
	/// </summary>
	public interface FunctionExecutor
	{
		XPathObject Execute(XPathObject[] args, DocumentFinder finder);
	}
}
