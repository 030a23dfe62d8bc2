/*
 * Mirrors the server JSON for a device, with its LED layout as a list that ConvertNetworkDevice
 * flattens into text.
 */
#nullable disable
using System.Collections.Generic;
using System.Text.Json.Serialization;
using PelleDex.Modules.LedCodes.Models;

namespace ZennoRa.Services.Common.Models
{
	public class NetworkDevice
    {
        public string Name { get; set; } = string.Empty;
        [JsonPropertyName("led_structure")]
        public List<LedStructure> LedStructures { get; set; } = new List<LedStructure>();
        public int Id { get; set; }
        [JsonPropertyName("subtitle")]
        public string SubTitle { get; set; }
        public bool Active { get; set; }
        [JsonPropertyName("device_image")]
        public string DeviceImage { get; set; }
        [JsonPropertyName("device_type_id")]
        public int DeviceTypeId { get; set; }
        [JsonPropertyName("device_type_name")]
        public string DeviceTypeName { get; set; }
    }
}
