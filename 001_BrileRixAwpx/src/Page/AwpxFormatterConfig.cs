using BrileRix.Awpx.Framework.Config;


namespace BrileRix.Awpx.Page
{
	/// <summary> Console formatter configuraiton information, for use with the Web Console.
	/// </summary>
	public class AwpxFormatterConfig:FormatterConfig
	{
		/// <summary>
		/// Takes no property settings; the two-argument base constructor is used.
		/// </summary>
		public AwpxFormatterConfig(string id, System.Type formatterClass):base(id, formatterClass)
		{
		}
		
		/// <summary>
		/// Property configs are typed as AwpxPropertyConfig so only console property settings are
		/// passed.
		/// </summary>
		public AwpxFormatterConfig(string id, System.Type formatterClass, AwpxPropertyConfig[] propConfigs):base(id, formatterClass, propConfigs)
		{
		}
	}
}
