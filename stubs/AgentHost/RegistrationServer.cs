// Stand-in for the registration backend that enrols devices: an HttpListener on a loopback address.
// It answers from each request, signing the CSR with a throwaway CA that it makes when it starts.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AgentHost
{
    public sealed class RegistrationServer : IDisposable
    {
        public const string RegisterPath = "devices/register";
        public const string ResignPath = "devices/resign";

        private readonly HttpListener listener = new HttpListener();
        private readonly string tenantId;
        private readonly X509Certificate2 certificateAuthority;

        public RegistrationServer(string prefix, string tenantId)
        {
            this.tenantId = tenantId ?? "stand-in-tenant";
            listener.Prefixes.Add(prefix);
            var request = new CertificateRequest("CN=Stand-in Registration CA", ECDsa.Create(), HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            certificateAuthority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        }

        public void Start()
        {
            listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            HttpStatusCode status = HttpStatusCode.OK;
            JObject body;
            if (string.IsNullOrEmpty(context.Request.Headers["Authorization"]))
            {
                status = HttpStatusCode.Unauthorized;
                body = new JObject { ["error"] = "Authorization header required" };
            }
            else if (context.Request.HttpMethod != "POST" || (path != RegisterPath && path != ResignPath))
            {
                status = HttpStatusCode.NotFound;
                body = new JObject { ["error"] = "No such resource: " + path };
            }
            else
            {
                try
                {
                    JObject request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    body = new JObject { ["identityCert"] = Sign((string)request["csr"]) };
                    if (path == RegisterPath)
                    {
                        body["tenantId"] = tenantId;
                        body["agentId"] = (string)request["agentId"] ?? Guid.NewGuid().ToString();
                        body["hardwareId"] = request["deviceProperties"]?["hardwareId"];
                    }
                }
                catch (Exception e)
                {
                    status = HttpStatusCode.BadRequest;
                    body = new JObject { ["error"] = e.Message };
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Sign(string csrPem)
        {
            CertificateRequest request = CertificateRequest.LoadSigningRequestPem(csrPem, HashAlgorithmName.SHA256);
            byte[] serialNumber = RandomNumberGenerator.GetBytes(16);
            serialNumber[0] &= 0x7F;
            using (X509Certificate2 certificate = request.Create(certificateAuthority, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(30), serialNumber))
            {
                return certificate.ExportCertificatePem();
            }
        }
    }
}
