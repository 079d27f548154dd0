namespace BrileRix.XmlSchema
{
	/// <summary>
	/// The values XSGroup.GetGroupType returns.
	/// </summary>
	public abstract class XSGroup_Constants
	{
		public const int ALL = 0;
		public const int CHOICE = 1;
		public const int SEQUENCE = 2;
	}
}
