using Torritix.Genoa.Agent.Plugin.Common;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Genoa.Agent.Plugin.DeviceManager
{
    /// <summary>
    /// Loads and stores DeviceManagerData in the agent's shared plugin cache; the base class does
    /// the work using the key below.
    /// </summary>
    public sealed class DeviceManagerDataUtility : BasePluginDataUtility<DeviceManagerData>, IDeviceManagerDataUtility
    {
        /// <summary>
        /// Create an instance of DeviceManagerDataUtility
        /// </summary>
        public DeviceManagerDataUtility(IAgent p_agent, ILog p_log)
            : base(p_agent, p_log)
        {
        }

        /// <summary>
        /// Get the device manager plugin identifier for cache
        /// </summary>
        protected override string PluginCacheIdentifier
        {
            // Fixed cache key for this plugin's saved state; changing it orphans data stored under
            // the old key.
            get { return "Device Manager Plugin"; }
        }
    }
}
