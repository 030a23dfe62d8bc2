/*
 * Event arguments carrying the tapped Device, which the constructor sets once and which is
 * read-only after that.
 */
using ZennoRa.Services.Common.Models;
using Device = ZennoRa.Services.Common.Models.Device;

namespace ZennoRa.Services.LedCodes.Events
{
    public class ProductItemTappedEventArgs : EventArgs
    {
		public ProductItemTappedEventArgs(Device device)
		{
            Device = device;
        }
        public Device Device { get; }
    }
}
