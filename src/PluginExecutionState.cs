namespace Torritix.Genoa.Agent.Plugin.DeviceManager
{
    public enum PluginExecutionState
    {
        /// <summary>
        /// First member, so an unset state reads as Stopped.
        /// </summary>
        Stopped,       // Default value
        Running,       // Indicates plugin is running
        Stopping       // Indicates plugin is in a process to stop
    }
}
