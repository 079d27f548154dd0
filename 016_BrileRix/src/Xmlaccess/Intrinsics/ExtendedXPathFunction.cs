namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// An installed extension function: its descriptor and the executor that runs it. Exec is a
	/// field because the XSLT extension types emitted at run time load it directly.
	/// </summary>
	public class ExtendedXPathFunction
	{
		public FunctionDescriptor Desc;
		public FunctionExecutor Exec;

		public ExtendedXPathFunction(FunctionDescriptor desc, FunctionExecutor exec)
		{
			Desc = desc;
			Exec = exec;
		}
	}
}
