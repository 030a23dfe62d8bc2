/*
 * Row shape for the BlinkState table, read whole during content preload.
 */
using SQLite;

namespace ZennoRa.Services.Common.Models;

public class BlinkState
{
    public int Id { get; set; }
    public string? Sequence { get; set; }
}
