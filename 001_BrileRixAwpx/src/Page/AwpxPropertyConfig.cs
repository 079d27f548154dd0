/*
 * Holds a property path and value, passing both unchanged to the PropertyConfig base constructor.
 */
using BrileRix.Awpx.Framework.Config;

namespace BrileRix.Awpx.Page
{
	
	/// <summary> Property cofiguration information.
	/// 
	/// </summary>
	public class AwpxPropertyConfig:PropertyConfig
	{
		public AwpxPropertyConfig(System.String path, System.Object value):base(path, value)
		{
		}
	}
}
