/*
 * Mirrors the server JSON for a definition, with snake_case names mapped onto the same property
 * names that Definition uses.
 */
#nullable disable
using System.Collections.Generic;
using System.Text.Json.Serialization;
using PelleDex.Modules.LedCodes.Models;

namespace ZennoRa.Services.Common.Models
{
    /// <summary>
    /// Server shape of a definition, turned into Definition by ConvertNetworkDefinition.
    /// </summary>
    public class NetworkDefinition
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
        [JsonPropertyName("error_level_id")]
        public int ErrorId { get; set; }
        [JsonPropertyName("error_level_name")]
        public string ErrorName { get; set; }
        public string Content { get; set; } = string.Empty;
        public string Solution { get; set; } = string.Empty;
        public string Links { get; set; } = string.Empty;
        [JsonPropertyName("device_id")]
        public int DeviceId { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null when the JSON omits it, and
        /// ConvertNetworkDefinition then throws on its ForEach call.
        /// </summary>
        [JsonPropertyName("ledStates")]
        public List<LedState> LedStates { get; set; }
    }
}
