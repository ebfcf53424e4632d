namespace Torritix.Genoa.Agent.Plugin.DeviceManager
{
    /// <summary>
    /// Loads and saves the device manager plug-in's state.
    /// </summary>
    public interface IDeviceManagerDataUtility
    {
        DeviceManagerData Load();

        void Save(DeviceManagerData data);
    }
}
