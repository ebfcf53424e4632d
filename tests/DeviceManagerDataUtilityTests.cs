/*
 * Checks that DeviceManagerDataUtility round-trips its state through the agent's plugin cache. An
 * empty agent loads default state, and after a save a fresh utility reads the same flag and byte
 * lists back from the XML stored under "Device Manager Plugin".
 */
using System.Collections.Generic;
using AgentHost;
using Torritix.Genoa.Agent.Plugin.DeviceManager;
using Xunit;

public class DeviceManagerDataUtilityTests
{
    [Fact]
    public void SavedStateLoadsBackFromTheAgentsPluginCache()
    {
        var agent = new StubAgent();
        // With nothing cached, Load returns a new DeviceManagerData, so IsRegistered is false.
        Assert.False(new DeviceManagerDataUtility(agent, new ConsoleLog()).Load().IsRegistered);

        new DeviceManagerDataUtility(agent, new ConsoleLog()).Save(new DeviceManagerData
        {
            IsRegistered = true,
            CsrResultBytes = new List<byte> { 1, 2, 255 },
            HostNameSalt = new List<byte> { 7, 0 }
        });

        Assert.Contains("<DeviceManagerData", agent.PluginCache["Device Manager Plugin"]);
        DeviceManagerData loaded = new DeviceManagerDataUtility(agent, new ConsoleLog()).Load();
        Assert.True(loaded.IsRegistered);
        // The values 255 and 0 check that bytes at both ends of the range survive the XML round
        // trip.
        Assert.Equal(new byte[] { 1, 2, 255 }, loaded.CsrResultBytes);
        Assert.Equal(new byte[] { 7, 0 }, loaded.HostNameSalt);
    }
}
