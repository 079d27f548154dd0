namespace BrileRix.Xmlaccess.Digester
{
	/// <summary>
	/// A digester with its own error list over the rules of another keeper: a name without a
	/// rule here is looked up there.
	/// </summary>
	public class LinkedDigester : StandardDigester
	{
		private RuleKeeper M_linked;

		public LinkedDigester(RuleKeeper linked)
		{
			M_linked = linked;
		}

		public override Tag FindTag(string uri, string name)
		{
			Tag tag = base.FindTag(uri, name);
			return (tag == null && M_linked != null) ? M_linked.FindTag(uri, name) : tag;
		}
	}
}
