using System;
using System.Collections.Generic;
using System.Net;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Helper;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.Communication.Interfaces;
using Torritix.Client.Framework.Plugin.Communication.Rest;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using RestSharp;
using File = System.IO.File;
using Torritix.Genoa.Agent.Plugin.Common.Interfaces;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;

namespace Torritix.Genoa.Agent.Plugin.DeviceManager
{
    /// <summary>
    /// Version defaults to "1.0", the only version LookUpSchema accepts; any other value makes
    /// Register return null.
    /// </summary>
    public class DeviceRegistrationRequest
    {
        /// <summary>
        /// Specifies the CSR of the SA agent that is associated with the account's TenantId
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "csr", Required = Newtonsoft.Json.Required.Always)]
        public string Csr { get; set; }

        /// <summary>
        /// Specifies the device identifier of the SA agent that is associated with the account's TenantId.
        ///  Typically, this field is populated by the agent once it has been registered.
        /// For initial device registration, this attribute should be omitted.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "agentId", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        public string AgentId { get; set; }

        /// <summary>
        /// Specifies the current version (major.minor.patch) of the SA agent runtime.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "agentVersion", Required = Newtonsoft.Json.Required.Always)]
        public string AgentVersion { get; set; }

        /// <summary>
        /// Specifies the properties of the SA agent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "deviceProperties", Required = Newtonsoft.Json.Required.Always)]
        public DeviceProperties DeviceProperties { get; set; }

        /// <summary>
        /// Specifies version of the API to use.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "version", Required = Newtonsoft.Json.Required.Always)]
        public string Version = "1.0";
    }

    public class DeviceProperties
    {
        /// <summary>
        /// Specifies the value of the MAC address associated with network interface associated with
        /// the most recent registration. The HardwareId value of the most recent registration is
        /// used as unique identifier of the agent associated with a device. If a registered device
        /// has multiple active network interfaces, registration from each that interface must
        /// specify its unique HardwareId value.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "hardwareId", Required = Newtonsoft.Json.Required.Always)]
        public string HardwareId { get; set; }

        /// <summary>
        /// Specifies the FQDN used by the agent to communicate with the backend server. It is expected
        /// that a collection of managed devices includes devices that are not based on the Windows
        /// operating system or do not have a fully qualified domain name (FQDN), hence the attribute
        /// is optional.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "fqdn")]
        public string Fqdn { get; set; }

        /// <summary>
        /// Specifies the type of operating system running on the managed device.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "os")]
        public string OperatingSystem{ get; set; }

        /// <summary>
        /// Specifies the version of the operating system running on the managed device.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "osVersion")]
        public string OperatingSystemVersion { get; set; }

        /// <summary>
        /// Specifies the Torritix service tag that is unique to a given hardware platform.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "serviceTag")]
        public string ServiceTag { get; set; }
    }

    public class DeviceRegistrationResponse
    {
        /// <summary>
        /// Specifies the tenant this device is associated with.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "tenantId", Required = Newtonsoft.Json.Required.Always)]
        public string TenantId { get; set; }

        /// <summary>
        /// Specifies the unique identifier assigned to the SA agent by the backend.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "agentId", Required = Newtonsoft.Json.Required.Always)]
        public string AgentId { get; set; }

        /// <summary>
        /// Specifies the hardwareID used by the backend to associate the agent with the device.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "hardwareId", Required = Newtonsoft.Json.Required.Default)]
        public string HardwareId { get; set; }

        /// <summary>
        /// Specifies the identity certificate for the agent to offer to the messaging service to
        /// establish a connection.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "identityCert", Required = Newtonsoft.Json.Required.Always)]
        public string IdentityCert { get; set; }
    }

    public interface IRegistrationRestProvider
    {
        DeviceRegistrationResponse Register(string baseUri, string serviceUri, DeviceRegistrationRequest deviceRegistrationRequest, string authHeader);
        
        ResignCsrResponse ResignCsr(string baseUri, string serviceUri, ResignCsrRequest resignCsrRequest, string authHeader);
        
    }

    public class RegistrationRestProvider : RestServiceProvider, IRegistrationRestProvider
    {
        private readonly IRestSAProxyUpdater restSAProxyUpdater;

        public RegistrationRestProvider(IAgent agent, ILog log) : base(agent, log)
        {
            this.restSAProxyUpdater = new RestSAProxyUpdater(agent, () => Logger, this.RestClient);
            // A failed license registration is only logged.
            try
            {
                Newtonsoft.Json.Schema.License.RegisterLicense("<JSON_SCHEMA_LICENSE_KEY>");
            }
            catch (Exception ex)
            {
                Logger?.Error("RegistrationRestProvider failed to register the license key for Newtonsoft.Json.Schema. {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Posts a registration request and returns the issued identity; returns null on schema,
        /// HTTP or transport failure and throws only for null or empty arguments.
        /// </summary>
        public DeviceRegistrationResponse Register(string baseUri, string serviceUri, DeviceRegistrationRequest deviceRegistrationRequest, string authHeader)
        {
            ValidationUtils.ThrowIfNullOrEmptyString(baseUri, nameof(baseUri));
            ValidationUtils.ThrowIfNullOrEmptyString(serviceUri, nameof(serviceUri));
            ValidationUtils.ThrowIfArgumentNull(deviceRegistrationRequest, nameof(deviceRegistrationRequest));
            ValidationUtils.ThrowIfNullOrEmptyString(authHeader, nameof(authHeader));

            try
            {
                // BaseUri is shared state on the provider, so concurrent calls with different base
                // URIs can interfere with each other.
                this.BaseUri = new Uri(baseUri);
                var request = new RestRequest(serviceUri, Method.POST);


                // Validate input deviceRegistrationRequest
                LookUpSchema(deviceRegistrationRequest.Version, out JSchema requestSchema, out JSchema responseSchema);
                // The request is converted to JSON the same way it will be serialized, so schema
                // validation checks the payload that is actually sent, including the "version"
                // field and omitted optional fields.
                JObject deviceRegistrationRequestJsonObject = JObject.FromObject(deviceRegistrationRequest);
                if (!ValidateSchema(deviceRegistrationRequestJsonObject, requestSchema))
                {
                    Logger?.Error($"Register - Invalid Registration Request Object");
                    return null;
                }

                // The proxy is reconfigured before every post, only after the request has passed
                // validation, so a rejected request never touches proxy settings.
                restSAProxyUpdater.ReConfigureSAProxy();

                ExecuteResult<DeviceRegistrationResponse, Dictionary<string, object>> executeResult =
                    ExecutePostWithDefaultErrorData<DeviceRegistrationResponse, DeviceRegistrationRequest>(request, deviceRegistrationRequest, authHeader, true);

                Logger?.Info("Response status {0}", ResponseError.StatusCode);
                Logger?.Trace($"API ExecuteRequest request URL:{this.BaseUri}{request.Resource} Response status: {this.ResponseError.StatusCode}");

                // A non-200 status or a missing body both count as failure; callers get null
                // rather than an exception and must check for it.
                if (ResponseError.StatusCode != HttpStatusCode.OK || executeResult?.Response == null)
                {
                    Logger?.Info("Register - Failed (HTTP status code = {0}) response data null = {1}", ResponseError.StatusCode, executeResult == null);
                    return null;
                }

                // Validate response result
                JObject deviceRegistrationResponseJsonObject = JObject.FromObject(executeResult.Response);
                // The reply is checked against the response schema as well, so a 200 whose body
                // lacks required fields such as identityCert is treated as a failure.
                if (!ValidateSchema(deviceRegistrationResponseJsonObject, responseSchema))
                {
                    Logger?.Error("Register - Invalid Registration Response Object");
                    return null;
                }

                return executeResult.Response;
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Only the inner message is logged when one exists, since wrappers around
                // transport errors tend to carry the useful detail there.
                Logger?.Error("RegistrationRestProvider-Register: Exception: " + (e.InnerException != null ? e.InnerException.Message : e.Message));
                Logger?.Trace($"{nameof(RegistrationRestProvider)}-{nameof(Register)}: Stack Trace: {e.StackTrace}");
            }

            return null;
        }

        /// <summary>
        /// Same flow as Register but with no schema check on either side; any 200 with a non-null
        /// body is accepted.
        /// </summary>
        public ResignCsrResponse ResignCsr(string baseUri, string serviceUri, ResignCsrRequest resignCsrRequest, string authHeader)
        {
            ValidationUtils.ThrowIfNullOrEmptyString(baseUri, nameof(baseUri));
            ValidationUtils.ThrowIfNullOrEmptyString(serviceUri, nameof(serviceUri));
            ValidationUtils.ThrowIfArgumentNull(resignCsrRequest, nameof(resignCsrRequest));
            ValidationUtils.ThrowIfNullOrEmptyString(authHeader, nameof(authHeader));
            try
            {
                this.BaseUri = new Uri(baseUri);
                var request = new RestRequest(serviceUri, Method.POST);

                restSAProxyUpdater.ReConfigureSAProxy();

                ExecuteResult<ResignCsrResponse, Dictionary<string, object>> executeResult =
                    ExecutePostWithDefaultErrorData<ResignCsrResponse, ResignCsrRequest>(request, resignCsrRequest, authHeader, true);
                
                Logger?.Trace($"ResignCsr - ExecuteRequest request URL:{this.BaseUri}{request.Resource} Response status: {this.ResponseError.StatusCode}");
                Logger?.Info("Response status {0}", ResponseError.StatusCode);

                if (ResponseError.StatusCode != HttpStatusCode.OK || executeResult?.Response == null)
                {
                    Logger?.Info("ResignCsr - Failed (HTTP status code = {0}) response data null = {1}", ResponseError.StatusCode, executeResult == null);
                    return null;
                }

                return executeResult.Response;
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger?.Error("RegistrationRestProvider-ResignCsr: Exception: " + (e.InnerException != null ? e.InnerException.Message : e.Message));
                Logger?.Trace($"{nameof(RegistrationRestProvider)}-{nameof(ResignCsr)}: Stack Trace: {e.StackTrace}");
            }

            return null;
        }

        /// <summary>
        /// Every schema error is traced, not just the first, so a failing payload can be diagnosed
        /// from the trace log.
        /// </summary>
        private bool ValidateSchema(JObject payload, JSchema schema)
        {
            ValidationUtils.ThrowIfArgumentNull(payload, nameof(payload));
            ValidationUtils.ThrowIfArgumentNull(schema, nameof(schema));

            // IsValid reports all violations through errorMessages; the list is empty when the
            // payload is valid.
            bool isValid = payload.IsValid(schema, out IList<string> errorMessages);
            foreach (string message in errorMessages)
            {
                Logger?.Trace("ValidateSchema - {0}", message);
            }

            return isValid;
        }

        /// <summary>
        /// Both schemas come from embedded resources and are parsed on every call, with no caching
        /// between calls.
        /// </summary>
        private void LookUpSchema(string version, out JSchema requestSchema, out JSchema responseSchema)
        {
            ValidationUtils.ThrowIfNullOrEmptyString(version, nameof(version));

            requestSchema = null;
            responseSchema = null;

            if (version == "1.0")
            {
                string requestSchemaString = System.Text.Encoding.UTF8.GetString(Resources.register_device_request_schema_v1);
                requestSchema = JSchema.Parse(requestSchemaString);
                string responseSchemaString = System.Text.Encoding.UTF8.GetString(Resources.register_device_response_schema_v1);
                responseSchema = JSchema.Parse(responseSchemaString);
            }
            else
            {
                throw new Exception($"Invalid version type {version}");
            }
        }
    }
}
