using System.Collections.Generic;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent that hosts the plug-in and hands itself in.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Address of the proxy the agent currently uses; null or empty means a direct connection.
        /// </summary>
        string ProxyAddress { get; }

        /// <summary>
        /// The cache shared by the agent's plug-ins: saved text by key.
        /// </summary>
        IDictionary<string, string> PluginCache { get; }
    }
}
