/*
 * Holds only the version string that UpdateInfo compares with the stored update.
 */
using System.Text.Json.Serialization;

namespace ZennoRa.Services.Api.Models;

public class VersionResponse
{
    [JsonPropertyName("api_version")] public string ApiVersion { get; set; } = string.Empty;
}
