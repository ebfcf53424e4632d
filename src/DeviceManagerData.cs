/*
 * Holds the device manager plugin's persisted state, serialized to XML with the registration flag
 * as a root attribute and the byte lists as child elements.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;

namespace Torritix.Genoa.Agent.Plugin.DeviceManager
{
    [XmlRoot("DeviceManagerData")]
    public sealed class DeviceManagerData : IPluginData
    {
        /// <summary>
        /// Written as an attribute on the root element, not as a child element.
        /// </summary>
        [XmlAttribute]
        public bool IsRegistered { get; set; }

        [XmlElement]
        public List<byte> CsrResultBytes { get; set; }

		/// <summary>
		/// salt value used for the host name
		/// </summary>
		public List<byte> HostNameSalt { get; set; }
	}
}
