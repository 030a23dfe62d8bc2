/*
 * Stores one boolean flag per unique string key in SQLite.
 */
using System.ComponentModel.DataAnnotations;
using SQLite;

namespace ZennoRa.Services.Database.Models;

public class AppFlag
{
    [PrimaryKey, Unique]
    public string? Key { get; set; }
    public bool Value { get; set; }
}
