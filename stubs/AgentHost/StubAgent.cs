// Stand-in for the agent that hosts the plug-in: its proxy setting can be set, and its shared
// plugin cache is kept in memory.
using System.Collections.Generic;
using Torritix.Client.Framework.Interfaces;

namespace AgentHost
{
    public class StubAgent : IAgent
    {
        public string ProxyAddress { get; set; }

        public IDictionary<string, string> PluginCache { get; } = new Dictionary<string, string>();
    }
}
