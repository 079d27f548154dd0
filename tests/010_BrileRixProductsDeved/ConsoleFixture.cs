using System;
using System.IO;
using System.Runtime.CompilerServices;
using BrileRix.Awpx.Page;
using BrileRix.Framework.IO;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Model.Impl;
using BrileRix.Tests.AgentNS;

namespace BrileRix.Tests.Deved
{
    /// <summary>
    /// An agent web application (with the test service Echo.asmx) and the console's model on it:
    /// the Cassini container, its deployment set to the agent's application as manager.awpx's
    /// setDeployment sets it, then discovered.
    /// </summary>
    public class ConsoleFixture : IDisposable
    {
        public readonly AgentHost Agent = new AgentHost("inServer", "8110", "9110");
        public readonly string AppRoot;
        public readonly string DeploymentPath;

        public ConsoleFixture()
        {
            AppRoot = Path.GetFullPath(Path.Combine(SourceDirectory(), "../../010_BrileRixProductsDeved/webapp/app"));
            DeploymentPath = Path.Combine(Path.GetTempPath(), "brilerix-agent-test-8110", "webapp");
        }

        /// <summary>A new model: the container the server software names, on the agent's application.</summary>
        public KomContainer Discover(string serverSoftware)
        {
            KomContainerFactory.ResetContainer();
            KomContainer container = KomContainerFactory.Create(new KomContainerInfo(AppRoot, "http", "localhost", 8110,
                new TestDriverContext(AppRoot, serverSoftware)));
            container.SetDeployment("agent", Agent.BaseUrl, DeploymentPath);
            container.Discover();
            return container;
        }

        private static string SourceDirectory([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        public void Dispose()
        {
            KomContainerFactory.ResetContainer();
            Agent.Dispose();
        }
    }

    /// <summary>The servlet side the console's model asks for files and the server software.</summary>
    public class TestDriverContext : AwpxRequestDriverContext
    {
        private readonly string Root;
        private readonly string ServerSoftware;

        public TestDriverContext(string root, string serverSoftware)
        {
            Root = root;
            ServerSoftware = serverSoftware;
        }

        public string GetInitParameter(string paramName) { return null; }
        public string[] GetInitParameterNames() { return new string[0]; }
        public string GetRealPath(string virtualPath) { return Path.Combine(Root, virtualPath.TrimStart('/')); }

        public JInputStream GetResourceAsStream(string name)
        {
            string file = GetRealPath(name);
            return File.Exists(file) ? new JFileInputStream(file) : null;
        }

        public string GetTempDir() { return Path.GetTempPath(); }
        public AwpxContainerInfo GetContainerInfo() { return new AwpxContainerInfo(ServerSoftware); }
        public bool IsDevelopmentMode() { return true; }
    }
}
