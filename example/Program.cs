// The caller's part against the stand-in registration server:
// dotnet run --project example -- http://127.0.0.1:5080/ HW-0001
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AgentHost;
using Torritix.Genoa.Agent.Plugin.DeviceManager;

// Both arguments are required, the base URI first and the hardware id second, as in the run line
// above; with fewer arguments, indexing args throws.
string baseUri = args[0];
string hardwareId = args[1];
const string authHeader = "Bearer example-token";
var agent = new StubAgent();
var log = new ConsoleLog();
var provider = new RegistrationRestProvider(agent, log);

DeviceRegistrationResponse registration = provider.Register(baseUri, RegistrationServer.RegisterPath, new DeviceRegistrationRequest
{
    Csr = NewCsr(hardwareId),
    AgentVersion = "1.0.0",
    DeviceProperties = new DeviceProperties { HardwareId = hardwareId, OperatingSystem = Environment.OSVersion.Platform.ToString() }
}, authHeader);
// Register gives null rather than throwing when the post fails, so the exit code 1 covers any
// failed answer.
if (registration == null)
{
    Console.WriteLine("Register returned null");
    return 1;
}

// IdentityCert is PEM text, and the certificate is loaded without a private key.
X509Certificate2 certificate = X509Certificate2.CreateFromPem(registration.IdentityCert);
Console.WriteLine($"agentId: {registration.AgentId}\ntenantId: {registration.TenantId}\nhardwareId: {registration.HardwareId}\ncertificate subject: {certificate.Subject}");
// CsrResultBytes holds the DER bytes of the issued certificate, and StubAgent keeps the plugin
// cache only in memory, so this state lasts only while the program runs.
new DeviceManagerDataUtility(agent, log).Save(new DeviceManagerData { IsRegistered = true, CsrResultBytes = certificate.RawData.ToList() });

// NewCsr makes a new key on each call, so the re-signed certificate carries a different public key
// from the first one.
ResignCsrResponse resigned = provider.ResignCsr(baseUri, RegistrationServer.ResignPath, new ResignCsrRequest { Csr = NewCsr(hardwareId) }, authHeader);
if (resigned == null)
{
    Console.WriteLine("ResignCsr returned null");
    return 1;
}

X509Certificate2 newCertificate = X509Certificate2.CreateFromPem(resigned.IdentityCert);
Console.WriteLine($"re-signed certificate subject: {newCertificate.Subject}, serial: {newCertificate.SerialNumber}");

// A new utility instance can load what the earlier one saved, because the state lives in
// agent.PluginCache and not in the utility.
DeviceManagerData saved = new DeviceManagerDataUtility(agent, log).Load();
Console.WriteLine($"saved state: IsRegistered={saved.IsRegistered}, CsrResultBytes={saved.CsrResultBytes.Count} bytes");
return 0;

static string NewCsr(string hardwareId)
{
    using (ECDsa key = ECDsa.Create())
    {
        // The subject is CN=<hardwareId>, and the key is disposed once the PEM request is made.
        return new CertificateRequest($"CN={hardwareId}", key, HashAlgorithmName.SHA256).CreateSigningRequestPem();
    }
}
