/*
 * Row that pairs a time with a version; LastUpdate picks the row with the latest Time.
 */
namespace ZennoRa.Services.Database.Models;

public class Update
{
    public DateTime Time { get; set; }
    public string? Version { get; set; }
}
