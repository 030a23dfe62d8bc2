/*
 * Empty model class with a constructor that does nothing.
 */
using ZennoRa.Services.Common.Models;

namespace ZennoRa.Services.LedCodes.Models
{
	public class LedCode
	{
		public LedCode()
		{
		}
	}
}
