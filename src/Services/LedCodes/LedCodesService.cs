/*
 * Empty service class; its constructor does nothing.
 */
namespace ZennoRa.Services.LedCodes
{
	public class LedCodesService
	{
		public LedCodesService()
		{
		}
	}
}
