using BrileRix.Awpx.Framework.View;

namespace BrileRix.Awpx.Tags
{
	/// <summary>
	/// DumpTag outputs a representation of the Page runtime that encodes all
	/// the variables in scope.
	/// </summary>
	public class AwpxDumpTag : AwpxBaseTag
	{
		public override void Execute()
		{
		    PageContext.DumpHTML();
		}
	}
}
