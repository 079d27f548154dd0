using System;
using System.IO;

using BrileRix.Protocol;

namespace BrileRix.Products.Deved.Model.Impl.Cassini
{
	/// <summary>
	/// The deployment a Cassini server runs: its web services are the .asmx files under its
	/// physical path (plus wsdlUrls.config), each read from "&lt;url&gt;/&lt;file&gt;?wsdl". The
	/// agent runs inside the application itself, so activating it only installs the agent
	/// libraries (when the console ships them) and records the state for the next discovery.
	/// </summary>
	[Serializable]
	public class CassiniDeployment : KomDeploymentBase
	{
		/// <param name="agent">the agent to talk to; null for the one at the deployment url</param>
		/// <param name="credentials">credentials for reading the WSDLs; null for none</param>
		public CassiniDeployment(String name, String url, String path, KomAgentImpl agent,
			UserPasswordCredentials credentials, bool isActive)
			: base(name, url, path, isActive)
		{
			if (agent != null)
			{
				SetAgent(agent);
			}
			if (path != null && Directory.Exists(path))
			{
				foreach (string file in Directory.GetFiles(path, "*.asmx", SearchOption.AllDirectories))
				{
					string rel = file.Substring(path.TrimEnd('/', '\\').Length + 1).Replace('\\', '/');
					string dir = rel.IndexOf('/') < 0 ? null : rel.Substring(0, rel.LastIndexOf('/'));
					LoadWSDL(dir, System.IO.Path.GetFileNameWithoutExtension(file), url.TrimEnd('/') + "/" + rel + "?wsdl", credentials);
				}
			}
			LoadCustomWSDLs(credentials);
		}

		protected internal override bool DoSetActive(bool active)
		{
			if (active)
			{
				InstallAgentRuntimeLibs(true);
			}
			CassiniContainer.SetDeploymentActive(GetFullName(), active);
			return active;
		}
	}
}
