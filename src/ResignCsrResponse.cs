using Newtonsoft.Json;

namespace Torritix.Genoa.Agent.Plugin.DeviceManager
{
    /// <summary>
    /// Identity certificate returned by the re-sign call.
    /// </summary>
    public class ResignCsrResponse
    {
        /// <summary>
        /// Specifies the identity certificate for when resigning csr.
        /// </summary>
        [JsonProperty(PropertyName = "identityCert", Required = Required.Always)]
        public string IdentityCert { get; set; }
    }
}
