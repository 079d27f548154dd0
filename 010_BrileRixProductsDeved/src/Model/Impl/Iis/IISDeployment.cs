using System;
using System.DirectoryServices;
using System.IO;
using System.Xml;

using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Model.Impl.Iis
{
	/// <summary>
	/// An IIS application (a metabase entry with its own AppRoot and a writable Web.config). Its
	/// name is the path relative to the metabase root, its web services are the .asmx files of its
	/// physical directory, and it is active while its Web.config hands requests to the BrileRix
	/// agent module.
	/// </summary>
	[Serializable]
	public class IISDeployment : KomDeploymentBase
	{
		internal const string AGENT_MODULE_NAME = "BrileRixAgent";
		internal const string AGENT_MODULE_TYPE = "BrileRix.AgentNS.BackplaneNS.Servlet.AgentHttpModule, BrileRix";

		private IISContainer Container;

		public IISDeployment(IISContainer container, DirectoryEntry entry)
			: this(container, IISContainer.GetRelativePath(entry), IISContainer.GetPhysicalPath(entry))
		{
		}

		private IISDeployment(IISContainer container, String relpath, String path)
			: base(relpath, container.GetContainerInfo().GetRootUrl() + relpath.TrimStart('/'), path, HasAgentModule(path))
		{
			Container = container;
			foreach (string file in Directory.GetFiles(path, "*.asmx"))
			{
				string svcName = System.IO.Path.GetFileNameWithoutExtension(file);
				LoadWSDL(null, svcName, GetUrl().TrimEnd('/') + "/" + System.IO.Path.GetFileName(file) + "?wsdl", null);
			}
			LoadCustomWSDLs(null);
		}

		/// <summary>
		/// True when another deployment of the container lies under this one.
		/// </summary>
		public virtual bool HasChildDeployments()
		{
			string prefix = GetFullName().ToLower() + "/";
			for (IJIterator i = Container.GetDeployments().Iterator(); i.HasNext(); )
			{
				if (((KomDeployment) i.Next()).GetFullName().ToLower().StartsWith(prefix))
				{
					return true;
				}
			}
			return false;
		}

		private static string WebConfig(string path)
		{
			return path + @"\Web.config";
		}

		private static bool HasAgentModule(string path)
		{
			return File.Exists(WebConfig(path)) && File.ReadAllText(WebConfig(path)).IndexOf(AGENT_MODULE_TYPE) >= 0;
		}

		/// <summary>
		/// Adds the agent module to the application's Web.config (and the agent libraries to the
		/// application), or takes them out.
		/// </summary>
		protected internal override bool DoSetActive(bool active)
		{
			XmlDocument config = new XmlDocument();
			config.PreserveWhitespace = true;
			config.Load(WebConfig(GetPath()));
			XmlElement systemWeb = (XmlElement) config.DocumentElement.SelectSingleNode("system.web");
			if (systemWeb == null)
			{
				systemWeb = (XmlElement) config.DocumentElement.AppendChild(config.CreateElement("system.web"));
			}
			XmlElement modules = (XmlElement) systemWeb.SelectSingleNode("httpModules");
			if (modules == null)
			{
				modules = (XmlElement) systemWeb.AppendChild(config.CreateElement("httpModules"));
			}
			XmlNode module = modules.SelectSingleNode("add[@name='" + AGENT_MODULE_NAME + "']");
			if (active)
			{
				InstallAgentRuntimeLibs(false);
				if (module == null)
				{
					XmlElement add = config.CreateElement("add");
					add.SetAttribute("name", AGENT_MODULE_NAME);
					add.SetAttribute("type", AGENT_MODULE_TYPE);
					modules.AppendChild(add);
				}
			}
			else
			{
				if (module != null)
				{
					modules.RemoveChild(module);
				}
				UninstallAgentRuntimeLibs();
			}
			config.Save(WebConfig(GetPath()));
			return active;
		}
	}
}
