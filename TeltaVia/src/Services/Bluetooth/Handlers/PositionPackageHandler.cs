/*
 * Recognises BLE packages whose first byte is 0x23, so the state provider can route them here.
 */
using System.Linq;
using TeltaVia.Models.DeviceStates;

namespace TeltaVia.Services.Bluetooth.Handlers
{
    public class PositionPackageHandler : IBlePackageHandler
    {
        private const int PACKAGE_NUMBER_INDEX = 0;
        private const int PACKAGE_NUMBER = 0x23;
        
        public void Handle(byte[] data, DeviceState state)
        {
            
        }

        public bool IsApropriate(byte[] data)
        {
            // An empty package returns false before the first byte is read.
            return data.Any() && data[PACKAGE_NUMBER_INDEX] == PACKAGE_NUMBER;
        }
    }
}
