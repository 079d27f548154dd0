using System;

namespace BrileRix.Products.Deved.Model.Impl.Cassini
{
	/// <summary>
	/// Name, url, physical path and active state of the one deployment a Cassini server runs, as
	/// read from the model file or set by manager.awpx?setDeployment.
	/// </summary>
	[Serializable]
	public class CassiniDeploymentDescriptor
	{
		private String Name;
		private String Url;
		private String Path;
		private bool Active;

		public CassiniDeploymentDescriptor(String name, String url, String path, bool active)
		{
			Name = name;
			Url = url;
			Path = path;
			Active = active;
		}

		public virtual String GetName()
		{
			return Name;
		}

		public virtual String GetUrl()
		{
			return Url;
		}

		public virtual String GetPath()
		{
			return Path;
		}

		public virtual bool GetActive()
		{
			return Active;
		}
	}
}
