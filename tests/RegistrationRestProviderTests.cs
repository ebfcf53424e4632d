using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AgentHost;
using Torritix.Genoa.Agent.Plugin.DeviceManager;
using Xunit;

public sealed class RegistrationRestProviderTests : IDisposable
{
    private const string AuthHeader = "Bearer test-token";
    private readonly string baseUri = $"http://127.0.0.1:{FreeLoopbackPort()}/";
    private readonly RegistrationServer server;
    private readonly StubAgent agent = new StubAgent();
    private readonly RegistrationRestProvider provider;

    public RegistrationRestProviderTests()
    {
        // The server returns this tenant as TenantId, which the first test checks.
        server = new RegistrationServer(baseUri, "tenant-test");
        server.Start();
        provider = new RegistrationRestProvider(agent, new ConsoleLog());
    }

    public void Dispose()
    {
        server.Dispose();
    }

    [Fact]
    public void RegisterReturnsTheIdentityTheServerIssuedForTheRequest()
    {
        DeviceRegistrationResponse response = provider.Register(baseUri, RegistrationServer.RegisterPath, NewRequest(NewCsr("CN=HW-TEST", ECDsa.Create())), AuthHeader);

        Assert.Equal("tenant-test", response.TenantId);
        Assert.False(string.IsNullOrEmpty(response.AgentId));
        // HardwareId is echoed from DeviceProperties, which NewRequest fixes at "HW-TEST", not
        // taken from the CSR subject.
        Assert.Equal("HW-TEST", response.HardwareId);
        Assert.Equal("CN=HW-TEST", X509Certificate2.CreateFromPem(response.IdentityCert).Subject);
    }

    [Fact]
    public void ResignCsrReturnsACertificateSignedFromTheNewCsr()
    {
        using (ECDsa key = ECDsa.Create())
        {
            ResignCsrResponse response = provider.ResignCsr(baseUri, RegistrationServer.ResignPath, new ResignCsrRequest { Csr = NewCsr("CN=HW-NEW", key) }, AuthHeader);

            X509Certificate2 certificate = X509Certificate2.CreateFromPem(response.IdentityCert);
            Assert.Equal("CN=HW-NEW", certificate.Subject);
            // Comparing the exported public keys shows that the certificate was issued for the key
            // inside the new CSR.
            Assert.Equal(key.ExportSubjectPublicKeyInfo(), certificate.GetECDsaPublicKey().ExportSubjectPublicKeyInfo());
        }
    }

    [Fact]
    public void RegisterGivesNullOnAFailureAndThrowsOnAnEmptyArgument()
    {
        DeviceRegistrationRequest otherVersion = NewRequest(NewCsr("CN=HW-TEST", ECDsa.Create()));
        otherVersion.Version = "2.0";
        // A request with Version "2.0" and one whose CSR cannot be parsed both yield null instead
        // of an exception; the server answers 400 when loading the CSR fails.
        Assert.Null(provider.Register(baseUri, RegistrationServer.RegisterPath, otherVersion, AuthHeader));
        Assert.Null(provider.Register(baseUri, RegistrationServer.RegisterPath, NewRequest("not a CSR"), AuthHeader));

        // An empty base URI, path or auth header throws ArgumentException instead of returning
        // null.
        Assert.Throws<ArgumentException>(() => provider.Register("", RegistrationServer.RegisterPath, NewRequest("csr"), AuthHeader));
        Assert.Throws<ArgumentException>(() => provider.Register(baseUri, "", NewRequest("csr"), AuthHeader));
        Assert.Throws<ArgumentException>(() => provider.Register(baseUri, RegistrationServer.RegisterPath, NewRequest("csr"), ""));
    }

    [Fact]
    public void RegisterTakesTheAgentsProxySettingBeforeEachPost()
    {
        DeviceRegistrationRequest request = NewRequest(NewCsr("CN=HW-TEST", ECDsa.Create()));

        // The proxy points at a port that was just freed and has no listener, so the post fails
        // and Register gives null.
        agent.ProxyAddress = $"http://127.0.0.1:{FreeLoopbackPort()}/";
        Assert.Null(provider.Register(baseUri, RegistrationServer.RegisterPath, request, AuthHeader));

        agent.ProxyAddress = null;
        // The same provider succeeds once the setting is cleared, which shows that the proxy is
        // read before each post rather than once at construction.
        Assert.NotNull(provider.Register(baseUri, RegistrationServer.RegisterPath, request, AuthHeader));
    }

    private static DeviceRegistrationRequest NewRequest(string csr)
    {
        return new DeviceRegistrationRequest { Csr = csr, AgentVersion = "1.0.0", DeviceProperties = new DeviceProperties { HardwareId = "HW-TEST" } };
    }

    private static string NewCsr(string subject, ECDsa key)
    {
        return new CertificateRequest(subject, key, HashAlgorithmName.SHA256).CreateSigningRequestPem();
    }

    private static int FreeLoopbackPort()
    {
        // Port 0 lets the system choose a free port, and Stop releases it so the server can bind
        // to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
