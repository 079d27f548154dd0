using System;

namespace BrileRix.Awpx.Page
{
    /// <summary>
    /// The web server the application runs in, from its server software string, e.g.
    /// "Microsoft-IIS/6.0" or "nginx/1.22.1": the name before the '/', the version after it.
    /// </summary>
    public class AwpxContainerInfo
    {
        private String ServerInfo;
        private String Name;
        private String Version;

        public AwpxContainerInfo(String serverInfo)
        {
            ServerInfo = (serverInfo == null) ? "" : serverInfo;
            int slash = ServerInfo.IndexOf('/');
            Name = (slash < 0) ? ServerInfo : ServerInfo.Substring(0, slash);
            Version = (slash < 0) ? "" : ServerInfo.Substring(slash + 1);
        }

        public static AwpxContainerInfo GetContainerInfo(String serverInfo)
        {
            return new AwpxContainerInfo(serverInfo);
        }

        public virtual String GetServerInfo()
        {
            return ServerInfo;
        }

        public virtual String GetName()
        {
            return Name;
        }

        public virtual String GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// True when the server software names the type, ignoring case ("IIS" matches
        /// "Microsoft-IIS/6.0").
        /// </summary>
        public virtual bool IsContainerType(String type)
        {
            return ServerInfo.ToLowerInvariant().IndexOf(type.ToLowerInvariant()) >= 0;
        }

        public override String ToString()
        {
            return "container {name=[" + Name + "] version=[" + Version + "]}";
        }
    }
}
