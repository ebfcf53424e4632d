using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Torritix.Genoa.Agent.Plugin.DeviceManager
{
    /// <summary>
    /// Body for the re-sign call; Version defaults to "1.0" and is not checked against any schema.
    /// </summary>
    public class ResignCsrRequest
    {
        /// <summary>
        /// Specifies the CSR of the SA agent that is associated with the account's TenantId
        /// </summary>
        [JsonProperty(PropertyName = "csr", Required = Required.Always)]
        [Required]
        public string Csr { get; set; }

        /// <summary>
        /// Specifies version of the API to use.
        /// </summary>
        [JsonProperty(PropertyName = "version", Required = Required.Always)]
        public string Version  = "1.0";
    }
}
