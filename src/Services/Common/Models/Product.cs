/*
 * Plain product record with an id, a name and an active flag.
 */
#nullable disable
namespace ZennoRa.Services.Common.Models
{
	public class Product
	{
		public int Id { get; set; }
		public string Name { get; set; } = string.Empty;
		public bool Active { get; set; }
	}
}
