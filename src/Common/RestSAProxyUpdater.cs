/*
 * Applies the agent's current proxy setting to a REST client whenever ReConfigureSAProxy is
 * called. It reads agent.ProxyAddress afresh on each call, so a changed setting takes effect for
 * the client's next request.
 */
using System;
using System.Net;
using RestSharp;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Genoa.Agent.Plugin.Common.Interfaces;

namespace Torritix.Genoa.Agent.Plugin.Common.Interfaces
{
    public interface IRestSAProxyUpdater
    {
        void ReConfigureSAProxy();
    }
}

namespace Torritix.Genoa.Agent.Plugin.Common.Utilities
{
    /// <summary>
    /// Points a REST client at the agent's current proxy, or at none for a direct connection.
    /// </summary>
    public class RestSAProxyUpdater : IRestSAProxyUpdater
    {
        private readonly IAgent agent;
        private readonly Func<ILog> getLogger;
        private readonly IRestClient restClient;

        public RestSAProxyUpdater(IAgent agent, Func<ILog> getLogger, IRestClient restClient)
        {
            this.agent = agent;
            this.getLogger = getLogger;
            this.restClient = restClient;
        }

        public void ReConfigureSAProxy()
        {
            string proxyAddress = agent.ProxyAddress;
            bool direct = string.IsNullOrEmpty(proxyAddress);
            // A WebProxy built with no address sends requests straight to the server, so an empty
            // setting means a direct connection rather than the system's default proxy.
            restClient.Proxy = direct ? new WebProxy() : new WebProxy(proxyAddress);
            // The logger is fetched through the delegate at the moment of logging, and a null
            // logger just skips the message.
            getLogger()?.Info("ReConfigureSAProxy - proxy: {0}", direct ? "none (direct)" : proxyAddress);
        }
    }
}
