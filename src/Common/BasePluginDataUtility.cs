using System.IO;
using System.Xml.Serialization;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;

namespace Torritix.Genoa.Agent.Plugin.Common.Utilities
{
    /// <summary>
    /// Marks the data that a plug-in saves in the agent's plugin cache.
    /// </summary>
    public interface IPluginData
    {
    }
}

namespace Torritix.Genoa.Agent.Plugin.Common
{
    /// <summary>
    /// Keeps a plug-in's data as XML in the agent's shared plugin cache under PluginCacheIdentifier.
    /// </summary>
    public abstract class BasePluginDataUtility<T> where T : IPluginData, new()
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        private readonly IAgent agent;

        protected BasePluginDataUtility(IAgent p_agent, ILog p_log)
        {
            agent = p_agent;
            Logger = p_log;
        }

        protected ILog Logger { get; }

        protected abstract string PluginCacheIdentifier { get; }

        /// <summary>
        /// Reads the saved data; a new T when nothing is saved.
        /// </summary>
        public T Load()
        {
            if (!agent.PluginCache.TryGetValue(PluginCacheIdentifier, out string xml) || string.IsNullOrEmpty(xml))
            {
                return new T();
            }

            using (var reader = new StringReader(xml))
            {
                return (T)Serializer.Deserialize(reader);
            }
        }

        public void Save(T data)
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, data);
                agent.PluginCache[PluginCacheIdentifier] = writer.ToString();
                Logger?.Trace("Saved plugin data under {0}", PluginCacheIdentifier);
            }
        }
    }
}
